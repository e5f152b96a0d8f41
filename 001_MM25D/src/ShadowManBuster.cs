/*
 * Provides a simple enemy weapon that fires ShadowManProjectile stars, with up to three shots and
 * no icon or overlay. Input is ignored. UpdateByOwner sets the owner and a spawn offset beside it,
 * and Shoot spawns the star from that offset. The energy bar textures are recoloured blue.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using BEPUphysics;

namespace MM25D
{
    class ShadowManBuster : Weapon
    {
        public static void Init()
        {
        }

        /// <summary>
        /// Both timers start at 0 and are not lowered here, so the extra CanShoot check passes and
        /// the base rules alone decide.
        /// </summary>
        private float timeToReload = 0.0f;
        private float timeNeededToShootAgain = 0.0f;

        public override EnemyStates SolveInput(PlayerInput pinput)
        {
            return EnemyStates.Nothing;
        }
        public override Texture2D GetIcon()
        {
            return null;
        }

        public override Texture2D GetOverlay()
        {
            return null;
        }

        public ShadowManBuster()
        {
            _maxShots = 3;

            _energyElement = MM25DGame.Instance.Content.Load<Texture2D>("Content/Overlays/EnergyBarElement");
            _energyElementQM = MM25DGame.Instance.Content.Load<Texture2D>("Content/Overlays/EnergyBar_QuickMenu");

            Dictionary<Color, Color> replace = new Dictionary<Color, Color>
                {
                    { new Color(255, 0, 0), new Color(0, 115, 247) }
                };
            _energyElement = SpriteObject.PalleteSwap(_energyElement, replace);
            _energyElementQM = SpriteObject.PalleteSwap(_energyElementQM, replace);
        }

        /// <summary>
        /// The star is placed at Position plus the offset, and only Direction affects its flight.
        /// </summary>
        public override bool Shoot(Vector3 Position, Vector3 Direction)
        {
            ShadowManProjectile bullet = new ShadowManProjectile(Position + _posToAdd, _parent.Sprite.RotateZ, _parent);
            bullet.Shoot(Position, Direction);
            timeNeededToShootAgain = timeToReload;
            _projectiles.Add(bullet);
            return true;
        }

        public override bool CanShoot()
        {
            return base.CanShoot() && timeNeededToShootAgain <= 0.0f;
        }

        /// <summary>
        /// Must run before Shoot, since it sets _parent and the offset. The star spawns 2.5 units
        /// along the camera's right axis, on the side opposite the sprite's mirroring, and higher
        /// in the air (0.3) than on the ground (0.09, ProtoMan only).
        /// </summary>
        public override void UpdateByOwner(Robot parent, GameTime gameTime)
        {
            _parent = parent;

            _posToAdd = new Vector3(0.0f, 0.0f, 0.0f);
            if (!parent.Sprite.MirrorHz)
            {
                _posToAdd += (-MM25DGame.Instance.Camera.Right(_parent)) * 2.5f;
            }
            else
            {
                _posToAdd += MM25DGame.Instance.Camera.Right(_parent) * 2.5f;
            }
            if (parent is ProtoMan && (parent as ProtoMan).NewBody.isTouchingGround())
            {
                _posToAdd.Y += 0.09f;
            }
            else
            {
                _posToAdd.Y += 0.3f;
            }
        }
    }
}
