/*
 * A boss projectile with three launch modes. Shoot sends it in a straight line and removes it once
 * it leaves the screen. ShootDown drops it until it passes below a floor height; it then removes
 * itself, plays a sound and spawns two smaller capsules that ShootSidesDown sends in opposite
 * horizontal directions. Each of those slides until it crosses the ladder or an edge X coordinate,
 * snaps onto that X and falls straight down. Update checks these modes each frame using flags that
 * the launch method sets.
 */
using System.Collections.Generic;
using BEPUphysics;
using BEPUphysics.Collidables;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.CollisionShapes.ConvexShapes;
using BEPUphysics.Entities.Prefabs;
using Microsoft.Xna.Framework;
using BEPUphysics.PositionUpdating;
using BEPUphysics.NarrowPhaseSystems.Pairs;
using BEPUphysics.CollisionRuleManagement;
using Microsoft.Xna.Framework.Audio;
using BEPUphysics.MathExtensions;

namespace MM25D
{
    public class WilyCapsuleProjectile : Projectile
    {

        int _index = 1;

        private float SPEEDDOWN = 150;
        private float SPEEDSIDES = 150;

        /// <summary>
        /// Single-player arena bounds; the constructor replaces all four in multiplayer mode.
        /// Example: floor 1102 becomes 1222 and the ladder X 1810 becomes 2220.
        /// </summary>
        private float YCOORDFLOOR = 1102;
        private float XCOORDLADDER = 1810;
        private float XCOORDLEFTEDGE = 1729;
        private float XCOORDRIGHTEDGE = 1891;

        private bool destroyable = false;

        private bool goingDown = false;
        private bool shootingdown = false;

        private Vector3 startPos;

        /// <summary>
        /// The index selects the animation and vertical offset; index 1 gets a sphere of radius 4,
        /// and 0 or 2 get radius 3.
        /// </summary>
        public WilyCapsuleProjectile(Vector3 position, bool ZAxis, Robot owner, int index, WilyCapsuleState phase)
            : base(new Sphere(position, index == 1 ? 4 : 3), damageID.SNIPERARMOR, ZAxis, owner)
        {
            _index = index;
            pierces = true;          
            _body.IsAffectedByGravity = true;
            _maxLifeTime = 3500;
            speed = 100;

            TextureResizeFactor = 0.3f;
            this.AnimationSet = Globals.AnimationSets["WilyCapsule"];
            startPos = position;

            switch (index)
            {
                case 0:
                    setAnimationSequence("ProjectileA", false);
                    break;
                case 1:
                    setAnimationSequence("ProjectileB", false);
                    break;
                case 2:
                    setAnimationSequence("ProjectileC", false);
                    break;
            }
            // Every listed phase sets damage 3; any other phase keeps the base class value.
            switch (phase)
            {
                case WilyCapsuleState.SHOOTSPIRAL:                    
                    this.Damage = 3;
                    break;
                case WilyCapsuleState.SHOOTSHOTS:
                    this.Damage = 3;
                    break;
                case WilyCapsuleState.SHOOTDOWN:
                    this.Damage = 3;
                    break;
            }

            if (index == 0)
            {
                CenterOffsetY = -15;
            } 
            else if (index == 1)
            {
                CenterOffsetY = -7.5f;
            } 
            else if (index == 2)
            {
                CenterOffsetY = -15;
            }
            // This later assignment leaves gravity disabled, overriding the earlier true.
            this.Body.IsAffectedByGravity = false;
            this.Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.EWeapons;

            if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER)
            {
                YCOORDFLOOR = 1222;
                XCOORDLADDER = 2220;
                XCOORDLEFTEDGE = 2139;
                XCOORDRIGHTEDGE = 2301;
            }
        }

        public override void Update(GameTime gameTime)
        {
            // A dead or missing owner clears its projectiles before any movement is applied.
            if(owner == null || owner.Life == 0)
            {
                this.Remove();
                return;
            }

            base.Update(gameTime);

            // Only projectiles launched by Shoot are culled here; the other modes handle leaving
            // the screen themselves.
            if (destroyable && !this.OnScreen())
            {
                this.Remove();
            }
            // A falling capsule splits once it drops below the floor. Body.Position is still read
            // after Remove to place the two children.
            if (goingDown && this.Body.Position.Y < YCOORDFLOOR)
            {

                this.Remove();
                AudioPlayer.PlaySfx("wily_capsule_c");
                // Both children use index 0 and the SHOOTDOWN phase; true sends one along the
                // camera's right, and false sends the other the opposite way.
                new WilyCapsuleProjectile(Body.Position, false, owner, 0, WilyCapsuleState.SHOOTDOWN).ShootSidesDown(true);
                new WilyCapsuleProjectile(Body.Position, false, owner, 0, WilyCapsuleState.SHOOTDOWN).ShootSidesDown(false);
            }
            if (shootingdown)
            {
                // Slides down
                if (Body.LinearVelocity.Y != 0)
                {
                    // Once a nonzero Y velocity shows the capsule is falling, the only remaining
                    // check is removal when it is off screen.
                    if (!this.OnScreen())
                    {
                        this.Remove();
                        return;
                    }
                }
                else if (startPos.X > XCOORDLADDER)
                {
                    // The start X picks the band the capsule slides in. In single player, a start
                    // of 1850 lies right of ladder 1810, so moving left it snaps to 1810 and
                    // falls; moving right, it snaps to 1891.
                    if (Body.LinearVelocity.X < 0 && Body.Position.X < XCOORDLADDER)
                    {
                        Body.Position = new Vector3(XCOORDLADDER, Body.Position.Y, Body.Position.Z);
                        Body.LinearVelocity = (Vector3.Down * SPEEDDOWN);
                    }
                    if (Body.LinearVelocity.X > 0 && Body.Position.X > XCOORDRIGHTEDGE)
                    {
                        Body.Position = new Vector3(XCOORDRIGHTEDGE, Body.Position.Y, Body.Position.Z);
                        Body.LinearVelocity = (Vector3.Down * SPEEDDOWN);
                        return;
                    }
                }
                else
                {
                    // Starting at or left of the ladder, for example at 1780, the band is the left
                    // edge 1729 to the ladder 1810.
                    if (Body.LinearVelocity.X < 0 && Body.Position.X < XCOORDLEFTEDGE)
                    {
                        Body.Position = new Vector3(XCOORDLEFTEDGE, Body.Position.Y, Body.Position.Z);
                        Body.LinearVelocity = (Vector3.Down * SPEEDDOWN);
                    }
                    if (Body.LinearVelocity.X > 0 && Body.Position.X > XCOORDLADDER)
                    {
                        Body.Position = new Vector3(XCOORDLADDER, Body.Position.Y, Body.Position.Z);
                        Body.LinearVelocity = (Vector3.Down * SPEEDDOWN);
                    }
                }
            }
        }

        public override void Shoot(Vector3 Position, Vector3 dir)
        {
            // Setting destroyable makes Update remove the projectile once it is off screen.
            this.Body.LinearVelocity = dir * speed;
            destroyable = true;
        }
        public void ShootSidesDown(bool right)
        {
            shootingdown = true;

            // The horizontal direction comes from the camera relative to the owner, at speed 150.
            if (right)
                this.Body.LinearVelocity = (MM25DGame.Instance.Camera.Right(owner) * SPEEDSIDES); 
            else
                this.Body.LinearVelocity = -(MM25DGame.Instance.Camera.Right(owner) * SPEEDSIDES); 
        }
        public void ShootDown()
        {
            goingDown = true;
            // Setting goingDown makes Update split the projectile when it crosses the floor
            // height.
            this.Body.LinearVelocity = (Vector3.Down * SPEEDDOWN);
        }


    }
}
