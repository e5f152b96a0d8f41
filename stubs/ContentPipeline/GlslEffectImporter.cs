// Stands in for MonoGame's EffectImporter (.fx, compiled by mgfxc, which needs Wine here): reads a .glfx
// effect description (parameters, GLSL shader files, techniques) for GlslEffectProcessor.
using System.IO;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Graphics;

namespace MM25D.ContentPipeline
{
    [ContentImporter(".glfx", DisplayName = "GLSL Effect Importer - MM25D", DefaultProcessor = nameof(GlslEffectProcessor))]
    public class GlslEffectImporter : ContentImporter<EffectContent>
    {
        public override EffectContent Import(string filename, ContentImporterContext context)
        {
            return new EffectContent
            {
                EffectCode = File.ReadAllText(filename),
                Identity = new ContentIdentity(filename, nameof(GlslEffectImporter))
            };
        }
    }
}
