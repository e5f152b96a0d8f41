/*
 * Creates and flies an enemy beam. The constructor sizes a thin box, chooses sprite offsets, and
 * turns both the box and the sprite by AngleToRotate degrees around X or Z. Shoot sets the heading
 * and the starting velocity. Update ages the beam in scaled seconds and holds it at a fixed speed
 * along that first heading. It removes the beam once it has aged out while off screen, or once it
 * is terminated.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.Constraints.TwoEntity.Joints;
using BEPUphysics.Entities;
using static MM25D.CollisionDefinitions;

namespace MM25D
{
    public class DachoneProjectile : Projectile
    {
        bool player;
        Vector3 endpos = Vector3.Zero, startpos;
        Vector3 InitialDir;
        
        public DachoneProjectile(Vector3 position, float init, bool player, bool ZAxis, Robot owner, float AngleToRotate) :
            base(new Box(position, 6, 1, 6), damageID.NEWSHOTMAN, ZAxis, owner)
        {
            // Lifetime in seconds, counted in Update; it only ends the beam once the beam is also
            // off screen.
            _maxLifeTime = 1.5f;
            startpos = position;
            this.player = player;
            Damage = 6;
            CenterOffsetY = -30f;
            pierces = true;

            // Any angled beam (above 0.1 degrees) uses a smaller Y offset and shifts 5 along X.
            if (AngleToRotate > 0.1)
            {
                CenterOffsetY = -25f;
                CenterOffsetX = 5;
                
            }

            TextureResizeFactor = 0.3f;
            this.AnimationSet = Globals.AnimationSets["Dachone"];
            setAnimationSequence("Laser", false, 0, 0, -1, true);

            // When ZAxis is true, the box and sprite tilt about X, in the Y-Z plane; otherwise
            // they tilt about Z, in the X-Y plane.
            if (ZAxis)
            {
                this.Rotations.X = MathHelper.ToRadians(AngleToRotate);
                (this.Body as Box).OrientationMatrix = BEPUphysics.MathExtensions.Matrix3X3.CreateFromAxisAngle(Vector3.UnitX, MathHelper.ToRadians(AngleToRotate));
                if (AngleToRotate != 0 )
                {
                    CenterOffsetZ = -5;
                }
            }
            else
            {
                this.Rotations.Z = MathHelper.ToRadians(AngleToRotate);
                (this.Body as Box).OrientationMatrix = BEPUphysics.MathExtensions.Matrix3X3.CreateFromAxisAngle(new Vector3(0, 0, 1), MathHelper.ToRadians(AngleToRotate));
                if (AngleToRotate != 0)
                {
                    CenterOffsetX = 5;
                }
            }

            Body.CollisionInformation.CollisionRules.Group = CollisionGroups.EWeapons;

            if (this.Onscreen)
            {
                AudioPlayer.PlaySfx("dachone_shoot");
            }

            // RotateZ is set only when ZAxis is true; otherwise it keeps the value the base left.
            if (ZAxis)
            {
                RotateZ = ZAxis;
            }
        }

        /// <summary>
        /// The speed given here lasts only until the first Update while isActive, which sets the
        /// velocity back to InitialDir times 100.
        /// </summary>
        public void Shoot(Vector3 Position, Vector3 Direction, float Speed = 100)
        {
            _flyDirection = Direction;
            InitialDir = Direction;
            _body.LinearVelocity = Direction * Speed;
        }

        public override void Shoot(Vector3 Position, Vector3 Direction)
        {
            _flyDirection = Direction;
            InitialDir = Direction;
            _body.LinearVelocity = Direction * 100;
        }

        public override void Update(GameTime gameTime)
        {
            // While physics is paused the beam neither ages nor runs base.Update.
            if (!MM25DGame.Instance.UpdatePhysics)
            {
                return;
            }
            _lifeTime += (float)gameTime.ElapsedGameTime.TotalSeconds * Globals.speedPlayer;
            if (isActive)
            {
                _body.LinearVelocity = InitialDir * 100;
            }
            // Reads as (aged out and off screen) or terminated, so a beam still on screen outlives
            // _maxLifeTime.
            if (_lifeTime >= _maxLifeTime && !Onscreen || _terminate)
            {
                Remove();
            }
            base.Update(gameTime);
        }
    }
}
