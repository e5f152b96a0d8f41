/*
 * Builds models for the game. Before the base processor runs, every mesh with positions is moved
 * so that its bounding-box centre is at its origin, and the offset is put into the mesh's
 * transform. The world-space box of each mesh is kept in a dictionary and later copied onto the
 * matching ModelMeshContent's Tag. Each material becomes a Default2 effect material that is built
 * through GlslEffectMaterialProcessor.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Graphics;
using Microsoft.Xna.Framework.Content.Pipeline.Processors;

namespace MM25DContentLib
{
    /// <summary>
    /// Builds the game's models: each mesh is centred on its bounding box (its bone carries the centre)
    /// and tagged with that box in model space; each part is tagged with its texture name (the
    /// material's name) and drawn by its own instance of the Default2 effect, its xTexture set.
    /// </summary>
    [ContentProcessor(DisplayName = "Model - MM25D")]
    public class MM25DModelProcessor : ModelProcessor
    {
        /// <summary>
        /// Keyed by source mesh. CentreMeshes fills it and Process reads it after base.Process.
        /// </summary>
        private readonly Dictionary<MeshContent, BoundingBox> _boxes = new Dictionary<MeshContent, BoundingBox>();

        public MM25DModelProcessor()
        {
            // The game reads texture pixels back, so textures stay uncompressed.
            TextureFormat = TextureProcessorOutputFormat.Color;
        }

        /// <summary>
        /// DefaultValue matches the value the constructor sets, so the pipeline tool treats Color
        /// as the default.
        /// </summary>
        [DefaultValue(TextureProcessorOutputFormat.Color)]
        public override TextureProcessorOutputFormat TextureFormat
        {
            get { return base.TextureFormat; }
            set { base.TextureFormat = value; }
        }

        /// <summary>
        /// The effect description, relative to the model's source file.
        /// </summary>
        [DefaultValue("../../Effects/Default2.glfx")]
        public string EffectFile { get; set; } = "../../Effects/Default2.glfx";

        public override ModelContent Process(NodeContent input, ContentProcessorContext context)
        {
            // Centring must come first, so that base.Process builds vertex buffers from the
            // shifted positions.
            CentreMeshes(input);
            ModelContent model = base.Process(input, context);
            foreach (ModelMeshContent mesh in model.Meshes)
            {
                mesh.Tag = _boxes[mesh.SourceMesh];
                foreach (ModelMeshPartContent part in mesh.MeshParts)
                {
                    // A material with no name gives an empty tag, never null.
                    part.Tag = part.Material.Name ?? "";
                }
            }
            return model;
        }

        protected override MaterialContent ConvertMaterial(MaterialContent material, ContentProcessorContext context)
        {
            // The effect path is resolved against the model's own source file.
            EffectMaterialContent effect = new EffectMaterialContent
            {
                Name = material.Name,
                Identity = material.Identity,
                Effect = new ExternalReference<EffectContent>(EffectFile, context.SourceIdentity)
            };
            ExternalReference<TextureContent> texture;
            if (material.Textures.TryGetValue("Texture", out texture))
            {
                // The source's "Texture" slot is renamed to the effect parameter xTexture. A
                // material without that slot gets no texture.
                effect.Textures.Add("xTexture", texture);
            }
            // These are the texture settings of this processor. They are passed to the material
            // processor so that its textures are built with the same format, resizing and colour
            // keying.
            OpaqueDataDictionary parameters = new OpaqueDataDictionary
            {
                { nameof(ColorKeyColor), ColorKeyColor },
                { nameof(ColorKeyEnabled), ColorKeyEnabled },
                { nameof(GenerateMipmaps), GenerateMipmaps },
                { nameof(PremultiplyTextureAlpha), PremultiplyTextureAlpha },
                { nameof(ResizeTexturesToPowerOfTwo), ResizeTexturesToPowerOfTwo },
                { nameof(TextureFormat), TextureFormat }
            };
            MaterialContent result = context.Convert<MaterialContent, MaterialContent>(effect, nameof(GlslEffectMaterialProcessor), parameters);
            // Process later reads Material.Name as the part's tag, so the name is set again on the
            // converted material.
            result.Name = material.Name;
            return result;
        }

        private void CentreMeshes(NodeContent node)
        {
            MeshContent mesh = node as MeshContent;
            if (mesh != null && mesh.Positions.Count > 0)
            {
                BoundingBox local = BoundingBox.CreateFromPoints(mesh.Positions);
                // Example: positions spanning X from 2 to 6 give a centre X of 4, so they become
                // -2 to 2.
                Vector3 centre = (local.Min + local.Max) / 2f;
                for (int i = 0; i < mesh.Positions.Count; i++)
                {
                    mesh.Positions[i] -= centre;
                }
                // The absolute transform is read before Transform changes below. The local box is
                // still in the old frame, so the world box comes out right.
                Matrix absolute = mesh.AbsoluteTransform;
                Vector3[] corners = local.GetCorners();
                // The eight corners are transformed and then re-boxed. This keeps the world box
                // enclosing the mesh even under rotation.
                Vector3.Transform(corners, ref absolute, corners);
                _boxes[mesh] = BoundingBox.CreateFromPoints(corners);
                // With XNA's row vectors, the centre is added back before the old transform, so
                // every vertex keeps its world position.
                mesh.Transform = Matrix.CreateTranslation(centre) * mesh.Transform;
            }
            foreach (NodeContent child in node.Children)
            {
                CentreMeshes(child);
            }
        }
    }
}
