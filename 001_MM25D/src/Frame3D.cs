/*
 * Draws a flat textured quad in the XY plane at a fixed world position, using the game's shared
 * effect. The constructor builds the vertices and indices once; Draw only sets effect parameters
 * and submits the two triangles each frame.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MM25D
{
    public class Frame3D : DrawableGameComponent
    {
        private VertexPositionNormalTexture[] _vertices;
        private int[] _indices;
        private Vector2 _size;
        private Vector3 _pos;
        private VertexDeclaration _vertexDeclaration = new VertexDeclaration(VertexPositionNormalTexture.VertexDeclaration.GetVertexElements());

        public static void Init()
        {

        }

        /// <summary>
        /// The size is in unscaled units and pos is in world units; the quad is built once here and
        /// never rebuilt.
        /// </summary>
        public Frame3D(Vector2 size, Vector3 pos)
            : base(MM25DGame.Instance)
        {

            _size = size;
            _pos = pos;
            CalcVertices();
        }

        private void CalcVertices()
        {
            _vertices = new VertexPositionNormalTexture[4];
            // The quad is centered on X with its bottom edge at Y 0, then scaled by 0.025. For a
            // size of (40, 80), X spans -20 to 20 and Y spans 0 to 80, which become -0.5 to 0.5
            // and 0 to 2.
            _vertices[0].Position = new Vector3(-0.5f * _size.X, -0.5f * _size.Y + _size.Y / 2, 0);
            _vertices[1].Position = new Vector3(-0.5f * _size.X, 0.5f * _size.Y + _size.Y / 2, 0);
            _vertices[2].Position = new Vector3(0.5f * _size.X, 0.5f * _size.Y + _size.Y / 2, 0);
            _vertices[3].Position = new Vector3(0.5f * _size.X, -0.5f * _size.Y + _size.Y / 2, 0);

            _indices = new int[6];
            // Triangles 0-1-3 and 3-1-2 cover the quad and share the 1-3 diagonal.
            _indices[0] = 0;
            _indices[1] = 1;
            _indices[2] = 3;
            _indices[3] = 3;
            _indices[4] = 1;
            _indices[5] = 2;

            for (int i = 0; i < _vertices.Length; i++)
            {
                _vertices[i].Position *= 0.025f;
            }

            // V is 1 at the bottom and 0 at the top, so the texture appears upright.
            _vertices[0].TextureCoordinate = new Vector2(0, 1);
            _vertices[1].TextureCoordinate = new Vector2(0, 0);
            _vertices[2].TextureCoordinate = new Vector2(1, 0);
            _vertices[3].TextureCoordinate = new Vector2(1, 1);
        }

        public override void Draw(GameTime gameTime)
        {
            Camera camera = ((MM25DGame)Game).Camera;
            Matrix worldMatrix = Matrix.Identity;
            worldMatrix = worldMatrix * Matrix.CreateTranslation(_pos);
           
            // No texture is set here, so the quad uses whatever texture the shared effect already
            // holds; an animation offset of 0 shows it unshifted.
            MM25DGame.Instance._defaultEffect.CurrentTechnique = MM25DGame.Instance._defaultEffect.Techniques["Textured"];
            MM25DGame.Instance._defaultEffect.Parameters["xView"].SetValue(camera.View);
            MM25DGame.Instance._defaultEffect.Parameters["xProjection"].SetValue(camera.Projection);
            MM25DGame.Instance._defaultEffect.Parameters["xWorld"].SetValue(worldMatrix);
            MM25DGame.Instance._defaultEffect.Parameters["xTextureAnimationOffset"].SetValue(0);
            foreach (EffectPass pass in MM25DGame.Instance._defaultEffect.CurrentTechnique.Passes)
            {
                pass.Apply();
                GraphicsDevice.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, _vertices, 0, _vertices.Length, _indices, 0, _indices.Length / 3);
            }
            base.Draw(gameTime);
        }
    }
}
