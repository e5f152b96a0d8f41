/*
 * Defines an enemy shot that flies straight, slows to a stop and then bursts into six smaller
 * shots. Shoot fixes the heading. Each Update adds to an age counted in milliseconds scaled by
 * Globals.speedPlayer, lowers the speed in a middle phase and holds it at zero near the end.
 * Update calls Explode when the age runs out, when the shot is terminated or when it touches a
 * body in the Weapons group. Explode spawns the fragments at the current position and removes the
 * large shot. The fragments count their age in seconds and fly at a constant speed for half a
 * second.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using BEPUphysics.NarrowPhaseSystems.Pairs;
using BEPUphysics.Entities.Prefabs;


#endregion

namespace MM25D
{
    public class SakretProjectile : Projectile
    {
        /// <summary>
        /// Total age in scaled milliseconds; also copied into _maxLifeTime, so it is the age at
        /// which Explode fires.
        /// </summary>
        float TIMEPROJECTILE = 600f;
        /// <summary>
        /// With the value below, the slowdown window runs from 600 - 500 - 50 = 50 ms to 600 - 50 =
        /// 550 ms, and the last 50 ms hold the shot still.
        /// </summary>
        float TIMESLOWINGDOWN = 500f;
        float TIMEBEFOREDESTROYING = 50;

        float INITIALSPEED = 120f;

        Vector3 startpos;
        Vector3 origin;
        Vector3 direction;
        Vector3 endpos = Vector3.Zero;

        public SakretProjectile(Vector3 position, bool ZAxis, Robot owner)
            : base(new Sphere(position, 4f), damageID.SAKRETS, ZAxis, owner)
        {
            Damage = 2f;
            _body.IsAffectedByGravity = false;
            _maxLifeTime = TIMEPROJECTILE;

            startpos = position;

            TextureResizeFactor = 0.3f;
            AnimationSet = Globals.AnimationSets["EnemyProjectile"];
            setAnimationSequence("Sakret_Projectile_Big", false, 0, 0f, -1, true);

            Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.EWeapons;
        }
        /// <summary>
        /// The target argument is used as a direction, not a point, because it is normalized as
        /// given. Callers must therefore pass an offset. This launch speed is not scaled by
        /// Globals.speedPlayer.
        /// </summary>
        public override void Shoot(Vector3 Position, Vector3 target)
        {
            origin = Position;
            direction = target;
            direction.Normalize();

            _body.LinearVelocity = direction * INITIALSPEED;
        }

        public override void Update(GameTime gameTime)
        {
            _lifeTime += (gameTime.ElapsedGameTime.Milliseconds * Globals.speedPlayer);


            // Before 50 ms the velocity set by Shoot is left unchanged.
            if (_lifeTime >= TIMEPROJECTILE - TIMESLOWINGDOWN - TIMEBEFOREDESTROYING && _lifeTime < TIMEPROJECTILE - TIMEBEFOREDESTROYING)
            {
                // The fraction is (age - 50) / 550. At 300 ms it is about 0.45, which gives a
                // speed of about 65.5. Just before 550 ms the speed is still about 10.9, and the
                // next branch then sets it to zero.
                float tmpSpeed = MathHelper.Lerp(INITIALSPEED, 0f, ( _lifeTime - (TIMEPROJECTILE - TIMESLOWINGDOWN - TIMEBEFOREDESTROYING))/(TIMEPROJECTILE - TIMEBEFOREDESTROYING));
                if (tmpSpeed < 0)
                {
                    tmpSpeed = 0;
                }

                if (isActive)
                {
                    _body.LinearVelocity = direction * tmpSpeed * Globals.speedPlayer;
                }

            }
            else if (_lifeTime >= TIMEPROJECTILE - TIMEBEFOREDESTROYING)
            {
                // Clears the base speed field as well as the velocity, so the shot stays still
                // until its age reaches 600.
                speed = 0;

                if(isActive)
                {
                    _body.LinearVelocity = direction * speed * Globals.speedPlayer;
                    
                }

            }


            // Contact with a Weapons-group body, in either slot of a pair, bursts the shot early.
            foreach (CollidablePairHandler pair in Body.CollisionInformation.Pairs)
            {
                if (pair.BroadPhaseOverlap.EntryA.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.Weapons) ||
                   pair.BroadPhaseOverlap.EntryB.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.Weapons))
                {
                    Explode();


                }
            }

            if (this._lifeTime >= this._maxLifeTime || this._terminate)
            {

                Explode();
            }

            base.Update(gameTime);
        }

        /// <summary>
        /// Fires six fragments from the current position: straight down, straight up, and four
        /// diagonals. The diagonals are the camera's right vector for the owner, or its negation,
        /// plus or minus 0.5 on Y. Shoot normalizes each of them.
        /// </summary>
        void Explode()
        {
            new SakretPetitProjectile(Body.Position, this.RotateZ, this.owner).Shoot(Body.Position, Vector3.Down);
            new SakretPetitProjectile(Body.Position, this.RotateZ, this.owner).Shoot(Body.Position, Vector3.Up);

            Vector3 fwdrightup = MM25DGame.Instance.Camera.Right(owner) + new Vector3(0, 0.5f, 0f);
            Vector3 fwdrightdown = MM25DGame.Instance.Camera.Right(owner) - new Vector3(0, 0.5f, 0f);

            Vector3 fwdleftup = -MM25DGame.Instance.Camera.Right(owner) + new Vector3(0, 0.5f, 0f);
            Vector3 fwdleftdown = -MM25DGame.Instance.Camera.Right(owner) - new Vector3(0, 0.5f, 0f);

            new SakretPetitProjectile(Body.Position, this.RotateZ, this.owner).Shoot(Body.Position, fwdrightup);
            new SakretPetitProjectile(Body.Position, this.RotateZ, this.owner).Shoot(Body.Position, fwdrightdown);

            new SakretPetitProjectile(Body.Position, this.RotateZ, this.owner).Shoot(Body.Position, fwdleftup);
            new SakretPetitProjectile(Body.Position, this.RotateZ, this.owner).Shoot(Body.Position, fwdleftdown);

            Remove();
        }

    }

    /// <summary>
    /// A fragment launched by Explode above. It moves at 135 times Globals.speedPlayer along its
    /// normalized direction and removes itself after 0.5 seconds of scaled time.
    /// </summary>
    public class SakretPetitProjectile : Projectile
    {
  

        Vector3 startpos;
        Vector3 origin;
        Vector3 direction;
        Vector3 endpos = Vector3.Zero;

        public SakretPetitProjectile(Vector3 position, bool ZAxis, Robot owner)
            : base(new Sphere(position, 2f), damageID.SAKRETS, ZAxis, owner)
        {
            Damage = 2f;
            _body.IsAffectedByGravity = false;
            // This value is in seconds, because Update adds TotalSeconds instead of the
            // milliseconds used by the larger shot.
            _maxLifeTime = 0.5f;

            startpos = position;

            TextureResizeFactor = 0.3f;
            AnimationSet = Globals.AnimationSets["EnemyProjectile"];
            setAnimationSequence("Sakret_Projectile_Petit", false, 0, 0f, -1, true);

            Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.EWeapons;

            this.RotateZ = ZAxis;
        }
        /// <summary>
        /// Stores only the direction, so the body gets no velocity until the next Update sets it.
        /// </summary>
        public override void Shoot(Vector3 Position, Vector3 target)
        {
            origin = Position;
            direction = target;
            direction.Normalize();
        }

        public override void Update(GameTime gameTime)
        {

            if (isActive)
            {
                // Velocity is set again every frame, so a change to Globals.speedPlayer takes
                // effect at once.
                _body.LinearVelocity = direction * 135 * Globals.speedPlayer;
            }
            
            


            _lifeTime += (float)gameTime.ElapsedGameTime.TotalSeconds * Globals.speedPlayer;


            if (this._lifeTime >= this._maxLifeTime || this._terminate)
            {
                Remove();
            }

            base.Update(gameTime);
        }

    }
    

}
