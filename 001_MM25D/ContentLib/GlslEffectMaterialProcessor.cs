using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Graphics;
using Microsoft.Xna.Framework.Content.Pipeline.Processors;

namespace MM25DContentLib
{
    /// <summary>
    /// A MaterialProcessor whose effects are .glfx descriptions, built by stubs/ContentPipeline's
    /// GlslEffectImporter and GlslEffectProcessor instead of mgfxc.
    /// </summary>
    [ContentProcessor(DisplayName = "Material (GLSL effect) - MM25D")]
    public class GlslEffectMaterialProcessor : MaterialProcessor
    {
        protected override ExternalReference<CompiledEffectContent> BuildEffect(ExternalReference<EffectContent> effect, ContentProcessorContext context)
        {
            return context.BuildAsset<EffectContent, CompiledEffectContent>(effect, "GlslEffectProcessor", null, "GlslEffectImporter", null);
        }
    }
}
