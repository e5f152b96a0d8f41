/*
 * Small flying enemy that chases the closest player using only four fixed headings. A TellySpawner
 * creates it. Init builds a dynamic box held on a Z plane, faces the sprite toward the player and
 * sets activation limits that any finite distance meets. Every 200 scaled ms, Update re-aims by
 * snapping the turn toward the player to a quarter turn. It also ramps speed up over 100 ms and
 * turns the sprite toward the player. Leaving the screen removes it, and Remove tells the spawner
 * so a new one can be made.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

using MM25DContentLibBase;

using BEPUphysics;
using BEPUphysics.MathExtensions;
using BEPUphysics.CollisionRuleManagement;
using BEPUphysics.CollisionShapes.ConvexShapes;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.Materials;
using BEPUphysics.DataStructures;
using BEPUphysics.Constraints.TwoEntity.Joints;
namespace MM25D
{
    public class Telly : Robot
    {
        private Box _body;
        public SpriteObject Body
        {
            get
            {
                return _sprite;
            }
        }
        /// <summary>
        /// Top speed, reached after ACCELERATIONTIME, before the Globals.speedPlayer scale is
        /// applied.
        /// </summary>
        private float CHASINGSPEED = 10f;
        /// <summary>
        /// Clamp bound for one steering step in Update, in the same radian units as the angles.
        /// </summary>
        float ROTATESPEED = 360;
        /// <summary>
        /// Steering interval. _elapsedTimer starts at 500, so the first active frames steer at
        /// once.
        /// </summary>
        float UPDATETIMER = 200; //ms
        float _elapsedTimer = 500; //ms

        Vector3 forward = Vector3.Zero;

        float ACCELERATIONTIME = 100; //in ms how long till chasingspeed

        /// <summary>
        /// Time since spawn, used only for the speed ramp.
        /// </summary>
        private float _elapsedTime;
        /// <summary>
        /// Heading in radians. It starts at 0, and after each steering step it is always one of 0,
        /// 90, 180 or -90 degrees.
        /// </summary>
        float currentAngle;



        EnemyCharacterController _ecc;
        /// <summary>
        /// Notified on Remove so it can spawn the next Telly.
        /// </summary>
        TellySpawner spawner;
        public Telly(TellySpawner spawner)
        {
            _className = "Telly";
            AdditionalGravity = new Vector3(0, 6, 0);
            _life = 1;
            this.spawner = spawner;

            damageID = damageID.SCWORM;
            damageVal = 2;
        }

        public override float TakeDamage(damageID did, float damage)
        {
            // A tornado shot shifts the sprite, stops the body and sets IsGoingUp, and then the
            // normal damage is applied.
            if (did == damageID.TORNADOSHOT)
            {
                Sprite.CenterOffsetY = 42;
                Sprite.Body.LinearVelocity = Vector3.Zero;
                IsGoingUp = true;
            }
            

            return base.TakeDamage(did, damage);
        }

        public override void Init(SpawnableParametersBase parameters)
        {
            // Maximum limits make Activate succeed on the first Update for any finite player
            // distance.
            XdistanceActivate = float.MaxValue;
            YdistanceActivate = float.MaxValue;
            _body = new Box(parameters.Position, 7 /*x*/, 7/*y*/, 8);
            _body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NABSEnemies;
            // Dynamic with mass 40, so the LinearVelocity set in Update moves it through the
            // physics engine.
            _body.BecomeDynamic(40);
            MM25DGame.Instance.PhysicsSystem.Add(_body);
            UniqueName = parameters.UniqueName;
            EntityTag t = new EntityTag();
            t.Owner = this;

            _body.Tag = t;

            // Zero inverse inertia keeps it from rotating. Update sets it again every frame.
            _body.LocalInertiaTensorInverse = new Matrix3X3() { };
            _sprite = new SpriteObject(_body);
            _sprite.CenterOffsetY = -0;
            _sprite.TextureResizeFactor = .3f;

            _sprite.AnimationSet = Globals.AnimationSets[_className];

            _sprite.setAnimationSequence("Default", false);
            MM25DGame.Instance.Components.Add(this);

            // Holds the body on the Z plane of its spawn point.
            popjZ = new PointOnPlaneJoint(_body, null, _body.Position, new Vector3(0, 0, 1), _body.Position);
            MM25DGame.Instance.PhysicsSystem.Add(popjZ);

            if(parameters.XAxisBounded)
            {
                this.SetAxis(Orientation.DEPTH);
            }
            this.setInvertMovement(parameters.inverted);

            // This facing from the inverted flag is overwritten just below by the facing toward
            // the closest player.
            if(InvertMovement())
            {
                _sprite.MirrorHz = false;
            }
            else
            {
                _sprite.MirrorHz = true;
            }
            _ecc = new EnemyCharacterController(_body, _sprite);

            // MirrorHz is false when the Telly is on the + side of the closest player along the
            // active axis, and true otherwise. The result is then flipped when the ignored axis is
            // not Z.
            if (CurrentIgnoredAxisISZ())
            {
                if (this.Sprite.Body.Position.X - this.ClosestPlayer().Robot.Sprite.Body.Position.X > 0)
                {
                    _sprite.MirrorHz = false;
                }
                else
                {
                    _sprite.MirrorHz = true;
                }
            }
            else
            {
                if (this.Sprite.Body.Position.Z - this.ClosestPlayer().Robot.Sprite.Body.Position.Z > 0)
                {
                    _sprite.MirrorHz = false;
                }
                else
                {
                    _sprite.MirrorHz = true;
                }
            }

            if (!CurrentIgnoredAxisISZ())
            {
                _sprite.MirrorHz = !_sprite.MirrorHz;
            }
        }
        public override void Activate(object sender)
        {
            if (CurrentIgnoredAxisISZ())
            {
                _activated = XdistanceToClosestPlayer() < XdistanceActivate && YdistanceToClosestPlayer() < YdistanceActivate;
            }
            else
            {
                _activated =  ZdistanceToClosestPlayer() < XdistanceActivate && YdistanceToClosestPlayer() < YdistanceActivate;
            }
        }
        public override void Update(GameTime gameTime)
        {
            if (!_activated)
                Activate(null);
            base.Update(gameTime);

            // While MoveUp returns true, none of the logic below runs, including the off-screen
            // removal.
            if (MoveUp())
                return;

            // Off screen the Telly is removed for good, which also frees the spawner's slot.
            if (!Sprite.OnScreen())
            {
                this.Remove();
                return;
            }


            if (_life <= 0)
            {
                Kill();
            }

            if (!_activated)
                return;
            // Facing each frame: on the + side of the player, MirrorHz equals InvertMovement;
            // otherwise it is the inverse. Unlike Init, there is no extra flip for the Z axis.
            if (CurrentIgnoredAxisISZ())
            {
                if (this.Sprite.Body.Position.X - this.ClosestPlayer().Robot.Sprite.Body.Position.X > 0)
                {
                    if(InvertMovement())
                    {
                        Sprite.MirrorHz = true;
                    }
                    else
                    {
                        Sprite.MirrorHz = false;
                    }
                }
                else
                {
                    if (InvertMovement())
                    {
                        Sprite.MirrorHz = false;
                    }
                    else
                    {
                        Sprite.MirrorHz = true;
                    }
                }
            }
            else
            {
                if (this.Sprite.Body.Position.Z - this.ClosestPlayer().Robot.Sprite.Body.Position.Z > 0)
                {
                    if (InvertMovement())
                    {
                        Sprite.MirrorHz = true;
                    }
                    else
                    {
                        Sprite.MirrorHz = false;
                    }
                }
                else
                {
                    if (InvertMovement())
                    {
                        Sprite.MirrorHz = false;
                    }
                    else
                    {
                        Sprite.MirrorHz = true;
                    }
                }
            }
            MakeDamage();
            _body.LocalInertiaTensorInverse = new Matrix3X3();

            Robot firstPlayer = ClosestPlayer().Robot;

            // Both clocks are scaled by Globals.speedPlayer: _elapsedTimer drives steering and
            // _elapsedTime the speed ramp.
            _elapsedTimer += gameTime.ElapsedGameTime.Milliseconds * Globals.speedPlayer;
            _elapsedTime += gameTime.ElapsedGameTime.Milliseconds * Globals.speedPlayer;

            if (_elapsedTimer >= UPDATETIMER)
            {
                // Subtracting instead of zeroing keeps leftover time, so steering stays on a 200
                // ms rhythm.
                _elapsedTimer -= UPDATETIMER;
                if(CurrentIgnoredAxisISZ())
                {
                    float diffX = firstPlayer.Sprite.Body.Position.X - _body.Position.X;

                    // Turn from the current heading toward the player, snapped by WrapAngle.
                    // Example: heading 0 with the player 10 right and 20 above gives atan2 of
                    // about 63 degrees. That snaps to 90, so the new heading is straight up.
                    float toBeRotated = (float)Math.Atan2(firstPlayer.Sprite.Body.Position.Y - _body.Position.Y, diffX) - currentAngle;
                    toBeRotated = WrapAngle(toBeRotated);
                    toBeRotated = MathHelper.Clamp(toBeRotated, -ROTATESPEED, ROTATESPEED);
                    currentAngle = WrapAngle(currentAngle + toBeRotated);

                    // Built in the X-Y plane. Z is carried over from the previous forward, which
                    // starts at zero.
                    forward = new Vector3((float)Math.Cos(currentAngle), (float)Math.Sin(currentAngle), forward.Z);
                    forward.Normalize();
                } else
                {
                    float diffZ = firstPlayer.Sprite.Body.Position.Z - _body.Position.Z;

                    float toBeRotated = (float)Math.Atan2(firstPlayer.Sprite.Body.Position.Y - _body.Position.Y, diffZ) - currentAngle;
                    toBeRotated = WrapAngle(toBeRotated);
                    toBeRotated = MathHelper.Clamp(toBeRotated, -ROTATESPEED, ROTATESPEED);
                    currentAngle = WrapAngle(currentAngle + toBeRotated);

                    // In this branch the heading lies in the Z-Y plane, and X is carried over
                    // instead.
                    forward = new Vector3(forward.X, (float)Math.Sin(currentAngle), (float)Math.Cos(currentAngle));
                    forward.Normalize();
                }

            }

            // XNA Lerp keeps growing past amount 1, so the cap is needed. After 50 ms the speed is
            // 5; from 100 ms on it stays 10.
            float curSpeed = MathHelper.Lerp(0, CHASINGSPEED, _elapsedTime / ACCELERATIONTIME);
            if(curSpeed > CHASINGSPEED)
            {
                curSpeed = CHASINGSPEED;
            }



            // Within 1 unit of the closest player it holds still instead of moving.
            if (DistanceToClosestPlayer() < 1)
            {
                _body.LinearVelocity = Vector3.Zero;
                return;
            }

            // Velocity is set directly each frame, so a new heading takes effect at once.
            _body.LinearVelocity = forward * curSpeed * Globals.speedPlayer;
        }

        public override void Kill()
        {
            // Here the drop is rolled after base.Kill, not before.
            base.Kill();
            PowerUp.BasicRandomDrop(_body.Position, _sprite.RotateZ);
        }

        public override void Remove()
        {
            // Clears the spawner's single slot so its timer can create the next Telly.
            spawner.DeleteTelly(this);
            base.Remove();
        }

        /// <summary>
        /// Brings the angle into -π to π, then snaps it to a quarter turn. From 45 to 135 degrees
        /// gives 90. Above 135 or below -135 gives 180. From -135 to just under -45 gives -90.
        /// Anything else, above -45 and under 45, gives 0. Example: 100 degrees becomes 90, and
        /// -170 becomes 180.
        /// </summary>
        static float WrapAngle(float radians)
        {
            while (radians < -MathHelper.Pi)
            {
                radians += MathHelper.TwoPi;
            }
            while (radians > MathHelper.Pi)
            {
                radians -= MathHelper.TwoPi;
            }

            float degrees = MathHelper.ToDegrees(radians);

            if(degrees >= 45 && degrees <= 135)
            {
                radians = MathHelper.ToRadians(90);
            } else if((degrees > 135 && degrees <= 225) || (degrees < -135 && degrees >= -225))
            {
                radians = MathHelper.ToRadians(180);
            } else if(degrees < -45 && degrees >= -135)
            {
                radians = MathHelper.ToRadians(-90);
            } else
            {
                radians = MathHelper.ToRadians(0);
            }

            return radians;
        }


    }
}
