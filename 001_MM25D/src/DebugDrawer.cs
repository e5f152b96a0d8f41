/*
 * Collects line shapes submitted during a frame into one vertex list, then renders them in a
 * single call per Draw as one line strip through the game camera's view and projection. After
 * drawing, it empties the list. Each DrawShape overload appends its points. When earlier points
 * are already stored, it first adds two black zero-alpha vertices that carry the strip from the
 * previous last point to the new first point, so separate shapes share one draw call. Shapes must
 * be submitted again every frame to stay visible.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace MM25D
{
    public class DebugDrawer : DrawableGameComponent
    {
        BasicEffect basicEffect;
        /// <summary>
        /// Pending vertices in strip order; DrawShape appends to it and Draw clears it after
        /// rendering.
        /// </summary>
        List<VertexPositionColor> vertexData;

        public DebugDrawer(Game game) : base(game)
        {
            // Components are drawn in ascending DrawOrder, so this large value places the debug
            // lines after components with lower orders.
            this.DrawOrder = 2000000;

            this.vertexData = new List<VertexPositionColor>();
        }

        protected override void LoadContent()
        {
            base.LoadContent();
        }

        public override void Initialize()
        {
            base.Initialize();

            // The effect exists only after Initialize has run, so Draw depends on Initialize
            // having run first.
            this.basicEffect = new BasicEffect(this.GraphicsDevice);
        }

        public override void Draw(GameTime gameTime)
        {
            if (this.vertexData.Count == 0)
                return;

            // The cast assumes the host is an MM25DGame; otherwise game is null and reading Camera
            // throws. World is never set, so BasicEffect's default identity world applies and the
            // points act as world-space positions.
            MM25DGame game = this.Game as MM25DGame;
            this.basicEffect.AmbientLightColor = Vector3.One;
            this.basicEffect.View = game.Camera.View;
            this.basicEffect.Projection = game.Camera.Projection;
            this.basicEffect.VertexColorEnabled = true;

            foreach (EffectPass pass in this.basicEffect.CurrentTechnique.Passes)
            {
                pass.Apply();
                // A strip of N vertices has N-1 segments. For example, a 4-point shape followed by
                // a 3-point shape stores 4 + 2 bridge + 3 = 9 vertices and draws 8 segments.
                base.GraphicsDevice.DrawUserPrimitives(PrimitiveType.LineStrip, this.vertexData.ToArray(), 0, this.vertexData.Count - 1);
            }

            this.vertexData.Clear();
        }

        public void DrawShape(List<Vector3> shape, Color color)
        {
            // With an empty shape, shape[0] throws here when earlier vertices exist; otherwise the
            // call adds nothing.
            if (this.vertexData.Count > 0)
            {
                Vector3 v = this.vertexData[this.vertexData.Count - 1].Position;
                this.vertexData.Add(new VertexPositionColor(v, new Color(0, 0, 0, 0)));
                this.vertexData.Add(new VertexPositionColor(shape[0], new Color(0, 0, 0, 0)));
            }

            foreach (Vector3 v in shape)
            {
                this.vertexData.Add(new VertexPositionColor(v, color));
            }
        }

        public void DrawShape(List<Vector3> shape, Color color, bool closed)
        {
            this.DrawShape(shape, color);

            // Repeating the first point adds a closing segment from the last point back to the
            // start. An empty shape throws at this index.
            Vector3 v = shape[0];
            this.vertexData.Add(new VertexPositionColor(v, color));
        }

        public void DrawShape(List<VertexPositionColor> shape)
        {
            if (this.vertexData.Count > 0)
            {
                Vector3 v = this.vertexData[this.vertexData.Count - 1].Position;
                this.vertexData.Add(new VertexPositionColor(v, new Color(0, 0, 0, 0)));
                this.vertexData.Add(new VertexPositionColor(shape[0].Position, new Color(0, 0, 0, 0)));
            }

            foreach (VertexPositionColor pos in shape)
            {
                this.vertexData.Add(pos);
            }
        }

        public void DrawShape(VertexPositionColor[] shape)
        {
            if (this.vertexData.Count > 0)
            {
                Vector3 v = this.vertexData[this.vertexData.Count - 1].Position;
                this.vertexData.Add(new VertexPositionColor(v, new Color(0, 0, 0, 0)));
                this.vertexData.Add(new VertexPositionColor(shape[0].Position, new Color(0, 0, 0, 0)));
            }

            foreach (VertexPositionColor pos in shape)
            {
                this.vertexData.Add(pos);
            }
        }

        public void DrawShape(List<VertexPositionColor> shape, bool closed)
        {
            this.DrawShape(shape);

            VertexPositionColor v = shape[0];
            this.vertexData.Add(v);
        }
    }
}
