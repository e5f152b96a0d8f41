/*
 * Unlocks achievements in the saved config and shows each newly unlocked one as a fading image
 * near the bottom of the screen, one at a time. ShowNotification saves the unlock and adds the
 * index to a shared static queue. It creates a component only when the queue is empty, so a new
 * unlock waits while another is showing. Each component stays for just over two seconds. It then
 * removes its own index, unregisters itself and starts the next queued index.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MM25D
{
    public class AchievementNotification : DrawableGameComponent
    {
        private float _totalElapsed = 0;
        private int _index;
        private Texture2D image;
        private Vector2 _screenPos = Vector2.Zero;
        /// <summary>
        /// Static queue shared by all instances; its first entry is the one on screen. It stays
        /// null until the first unlock.
        /// </summary>
        private static List<int> _pendingNotifications;

        /// <summary>
        /// Achievement indices: all eight grid bosses beaten with busters only, and in one sitting.
        /// </summary>
        public enum Achievements { BUSTERONLY = 11, ONESHOTMAN = 17 }

        public Vector2 ScreenPos { get { return _screenPos; } }

        /// <summary>
        /// Does nothing if the achievement is already unlocked or IsTimeAttack is nonzero.
        /// Otherwise it marks the unlock, adds a point and saves before anything is shown.
        /// </summary>
        public static void ShowNotification(int i)
        {
            if(Configuration.Data.Save.Achievements[i] || Globals._TimeAttackSettings.IsTimeAttack != 0) {
                return;
            }
            Configuration.Data.Save.Achievements[i] = true;
            Configuration.Data.Save.points++;
            Configuration.Save();
            if(_pendingNotifications == null) {
                _pendingNotifications = new List<int>();
                new AchievementNotification(i);
                _pendingNotifications.Add(i);
            } else {
                if(_pendingNotifications.Count == 0) {
                    new AchievementNotification(i);
                    _pendingNotifications.Add(i);
                } else {
                    _pendingNotifications.Add(i);
                }
            }
        }

        /// <summary>
        /// The texture name is the index added to a fixed path. The large DrawOrder draws it after
        /// components with lower order.
        /// </summary>
        public AchievementNotification(int achievement)
            : base(MM25DGame.Instance)
        {
            AudioPlayer.PlaySfx("achievement");
            image = MM25DGame.Instance.BaseContent.Load<Texture2D>("Content/Achievements/Achievement" + achievement);
            MM25DGame.Instance.Components.Add(this);
            DrawOrder = 2000000;
            _index = achievement;
        }

        public void Remove()
        {
            MM25DGame.Instance.Components.Remove(this);
        }

        public override void Update(GameTime gameTime)
        {
            float elapsedTime = (float)gameTime.ElapsedGameTime.TotalSeconds;
            _totalElapsed += elapsedTime;
            if (_totalElapsed > 2)
            {
                // List.Remove drops the first entry equal to the index, which is the front entry
                // this instance is showing.
                _pendingNotifications.Remove(_index);
                Remove();
                if (_pendingNotifications.Count > 0)
                {
                    new AchievementNotification(_pendingNotifications[0]);
                }
            }
        }

        public override void Draw(GameTime gameTime)
        {
            // Alpha works out to 2 − elapsed seconds, and Color clamps float parts to 0–1. It is
            // fully opaque for the first second, 0.5 at 1.5 s and 0 at 2 s.
            float totalFade = _totalElapsed - 1f;
            if (_totalElapsed < 0f)
            {
                _totalElapsed = 0f;
            }
            else
            {
                totalFade = 1 - totalFade;
            }
            // Centred horizontally and placed at 90% of the viewport height. The sizes are divided
            // by the overlay scale because the draw goes through OverlayTransform. Example: width
            // 1280 at scale 2 gives x = 320 − half the image width.
            int x = (int)(MM25DGame.Instance.Viewport.Width / 2 / MM25DGame.Instance.OverlayScale.X - image.Width / 2);
            int y = (int)(MM25DGame.Instance.Viewport.Height * .9f / MM25DGame.Instance.OverlayScale.Y - image.Height / 2);
            MM25DGame.SpriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.NonPremultiplied, null, null, null, null, MM25DGame.Instance.OverlayTransform);
            MM25DGame.SpriteBatch.Draw(image, new Vector2(x, y), null, new Color(1, 1, 1, totalFade), 0f, Vector2.Zero, Vector2.One, SpriteEffects.None, 0f);
            MM25DGame.SpriteBatch.End();
            base.Draw(gameTime);
        }
    }
}
