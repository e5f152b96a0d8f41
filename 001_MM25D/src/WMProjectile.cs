/*
 * A sphere-bodied projectile that deals 4 damage, pierces and falls under gravity. Shoot records
 * the origin and direction that Update later uses. In phase 1 its velocity is the direction times
 * 150, but its Y is overwritten each frame to follow a sine wave around the origin. Other phases
 * move straight at 200. Lifetime is counted in milliseconds, and the projectile is removed after
 * 3500 or once terminated.
 */
namespace MM25D
{
    using Microsoft.Xna.Framework;
    using System;

    public class WMProjectile : Projectile
    {
        private Vector3 startpos;
        private Vector3 origin;
        private Vector3 direction;
        private Vector3 endpos = Vector3.Zero;
        private int _phase = 1;
        /// <summary>
        /// Static, so every instance shares it: when true the phase-1 wave starts rising, otherwise
        /// falling.
        /// </summary>
        public static bool STARTWAVEUP = true;

        public WMProjectile(Vector3 position, bool ZAxis, Robot owner, int phase) : base(new BEPUphysics.Entities.Prefabs.Sphere(position, 5f), damageID.SNIPERARMOR, ZAxis, owner)
        {
            this._phase = phase;
            // Both branches set the same damage.
            if (phase == 1)
            {
                base.Damage = 4f;
            }
            else
            {
                base.Damage = 4f;
            }
            base.pierces = true;
            base._body.IsAffectedByGravity = true;
            base._maxLifeTime = 3500f;
            this.startpos = position;
            base.Body.Position = position;
            base.TextureResizeFactor = 0.3f;
            base.AnimationSet = Globals.AnimationSets["WilyMachine"];
            base.setAnimationSequence("Projectile", false, 0, 0f, -1, true);
            base.CenterOffsetY = -7.5f;
            ((BEPUphysics.BroadPhaseEntries.BroadPhaseEntry) base.Body.CollisionInformation).CollisionRules.Group = CollisionDefinitions.CollisionGroups.EWeapons;
            base._lifeTime = 0f;
        }

        public override void Shoot(Vector3 Position, Vector3 dir)
        {
            this.origin = Position;
            // Until this is called, direction is zero, so Update sets a zero velocity.
            this.direction = dir;
        }

        public override void Update(GameTime gameTime)
        {
            if (base.isActive)
            {
                if (this._phase == 1)
                {
                    base._body.LinearVelocity = this.direction * 150f;
                    if (STARTWAVEUP)
                    {
                        // The angle grows 0.75 degrees per millisecond, giving a 480 ms period. At
                        // 120 ms the angle is 90°, so Y = origin.Y + 20.
                        float num = this.origin.Y + (((float) Math.Sin((double) MathHelper.ToRadians((float) (0f + (base._lifeTime * 0.75f))))) * 20f);
                        base.Body.Position = new Vector3(base.Body.Position.X, num, base.Body.Position.Z);
                    }
                    else
                    {
                        // The 180° offset mirrors the wave: at 120 ms, Y = origin.Y − 20.
                        float num2 = this.origin.Y + (((float) Math.Sin((double) MathHelper.ToRadians((float) (180f + (base._lifeTime * 0.75f))))) * 20f);
                        base.Body.Position = new Vector3(base.Body.Position.X, num2, base.Body.Position.Z);
                    }
                }
                else
                {
                    base._body.LinearVelocity = this.direction * 200f;
                }
            }
            // Lifetime advances even while inactive.
            base._lifeTime += gameTime.ElapsedGameTime.Milliseconds;
            if ((base._lifeTime >= base._maxLifeTime) || base._terminate)
            {
                base.Remove();
            }
            base.Update(gameTime);
        }
    }
}
