/*
 * Moves a boomerang projectile along a closed elliptical loop around the point where it was
 * created. Its position is computed each frame from an angle rather than from a physics velocity.
 * The constructor fixes the anchor point and the animation, Shoot picks the loop direction and the
 * start angle, and Update does nothing until Shoot has set the shot flag. Each Update advances the
 * angle and turns it into a horizontal and a vertical offset from the anchor. The projectile is
 * removed after one full turn or when it is flagged to terminate; once inactive, it is removed
 * after its lifetime runs out.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.Entities;

namespace MM25D
{
    public class QuickBoomerang : Projectile
    {
        float _elapsedtime = 0;

        //Start angle and velocities (meters/sec) in the x and y directions:
        float angle = 180, a = 20, b = 7;
        Vector3 dir;
        Vector3 pos;
        /// <summary>
        /// shot gates all movement in Update; right selects whether the angle counts down from 180
        /// or up from 0.
        /// </summary>
        bool shot, right;
        bool ZAxis;

        public QuickBoomerang(Vector3 position, float init, bool player, bool ZAxis, Robot owner)
            : base(new Sphere(position, 3), damageID.QUICKBOOMERANG, ZAxis, owner)
        {
            CenterOffsetY = -20;
            EntityTag tag = new EntityTag();
            tag.Type = EntityTag.EntityType.WeaponProjectile;
            tag.Owner = this;
            base.Body.Tag = tag;
            pos = position;
            _player = player;
            this.owner = owner;
            this.ZAxis = ZAxis;
            FullRotateZ = owner.Sprite.FullRotateZ;
            base.TextureResizeFactor = .3f;

            AnimationSet = Globals.AnimationSets["Quick Boomerang"];
            if (owner is BadBoxArtMegaMan)
                setAnimationSequence("BBAMQuick", false, 0, 0, -1, true);
            else
            setAnimationSequence("Quick", false, 0, 0, -1, true);
        }
        public override void Shoot(Vector3 Position, Vector3 Direction)
        {
            shot = true;
            _flyDirection = Direction;
            dir = Direction;
            angle = 0;
            // Any positive X or Z component counts as rightward, so the loop heads that way first.
            if (dir.X > 0 || dir.Z > 0)
            {
                right = true;
                angle = 180;
            }
            else
            {
                right = false;
            }
            // This owner gets random radii (a from 15 to 29, b from 3 to 9) and a start angle from
            // 100 to 259 degrees, so its loop no longer begins exactly at the anchor.
            if (owner is BadBoxArtMegaMan)
            {
                Random rand = new Random();
                a = rand.Next(15, 30);
                b = rand.Next(3, 10);
                angle = rand.Next(100, 260);
            }
        }
        public override void Update(GameTime gameTime)
        {
            if (!MM25DGame.Instance.UpdatePhysics)
                return;

            if (shot)
            {
                _elapsedtime = ((gameTime.ElapsedGameTime.Milliseconds) * Globals.speedEnemy) + _elapsedtime;

                //Offset from the start position
                Vector3 trajectory = Vector3.Zero;

                // At Globals.speedEnemy 1 the angle moves 19 degrees per update, so a full
                // 360-degree turn takes about 19 updates.
                if (right)
                {
                    angle = angle - (19 * Globals.speedEnemy); //rate at which angle decreases
                }
                else
                {
                    angle = angle + (19 * Globals.speedEnemy); //rate at which angle increases
                }

                //converts angle to radians
                float angleRadians = MathHelper.ToRadians(angle);
                //gets the y value of vector
                float sin = (float)System.Math.Sin(angleRadians);
                //gets the x value of vector
                float cos = (float)System.Math.Cos(angleRadians);

                //gets boomerang to follow proper trejectory
                if (!ZAxis)
                    trajectory.X = trajectory.X + (a * cos);
                else
                    trajectory.Z = trajectory.Z + (a * cos);

                // The fixed 20 cancels a*cos at the start angle when a has its default of 20.
                // Rightward at 180 degrees gives 20*-1+20 = 0, at 0 degrees it gives 40, the
                // farthest point, and at -180 it is back to 0; leftward mirrors this out to -40.
                if (right)
                {
                    if (!ZAxis)
                        trajectory.X = trajectory.X + 20;
                    else
                        trajectory.Z = trajectory.Z + 20;
                }
                else
                {
                    if(!ZAxis)
                        trajectory.X = trajectory.X - 20;
                    else
                        trajectory.Z = trajectory.Z - 20;
                }

                trajectory.Y = trajectory.Y + (b * sin);

                if (isActive)
                    _body.Position = pos + trajectory;

                if (isActive)
                {
                    // The end angles lie exactly 360 degrees past the default start angles, so the
                    // boomerang is removed after one loop.
                    if ((angle <= -180 && right) || (angle >= 360 && !right) || _terminate)
                    {
                        //remove projectile once it gets to max range
                        Remove();
                    }
                }
                else
                {
                    // While inactive the position is no longer set; this timer, in seconds scaled
                    // by player speed, removes the projectile once it reaches _maxLifeTime.
                    _lifeTime += ((float)gameTime.ElapsedGameTime.TotalSeconds) * Globals.speedPlayer;

                    if (_lifeTime >= _maxLifeTime)
                    {
                        Remove();
                    }
                }
                base.Update(gameTime);
            }
        }
    }
}
