using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MM25D
{
    /// <summary>
    /// The blinking READY shown at every stage start and restart; it adds itself to the game's
    /// components and, when its time is up, beams the players in and removes itself.
    /// </summary>
    public class ReadyText : DrawableGameComponent
    {
        /// <summary>
        /// Milliseconds the caption stays, and milliseconds of each blink.
        /// </summary>
        const float DURATION = 2000, BLINK = 200;
        private float _elapsed;
        private TextDrawer _text = new TextDrawer();

        public ReadyText()
            : base(MM25DGame.Instance)
        {
            _text.Text = "READY";
            _text.MaxCharacterToDraw = _text.Text.Length;
            _text.Rect = new Rectangle(0, 0, 1280, 720);
            DrawOrder = int.MaxValue;
            MM25DGame.Instance.Components.Add(this);
        }

        public override void Update(GameTime gameTime)
        {
            _elapsed += (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            if (_elapsed < DURATION)
                return;
            // The players' robots wait hidden in PreTeleport until READY has gone.
            foreach (Player player in MM25DGame.Instance.Players)
            {
                ProtoMan robot = player.Robot as ProtoMan;
                if (player.PlayerIndex < 2 && robot != null && robot.State == EnemyStates.PreTeleport)
                {
                    robot.State = EnemyStates.Teleport;
                    robot.Sprite.toDraw = true;
                }
            }
            MM25DGame.Instance.Components.Remove(this);
        }

        public override void Draw(GameTime gameTime)
        {
            if ((int)(_elapsed / BLINK) % 2 == 1)
                return;
            MM25DGame.SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied,
                      SamplerState.LinearClamp, DepthStencilState.None,
                      null, null, MM25DGame.Instance.OverlayTransform);
            _text.Draw(gameTime);
            MM25DGame.SpriteBatch.End();
        }
    }
}
