/*
 * Drives a flying enemy that crosses the screen at constant speed, turns back when it is off
 * screen, and drops short bursts of projectiles near players. Its box is kinematic and has no
 * gravity, so Update sets its velocity directly every frame. Two millisecond timers share the
 * frame delta: _elapsed governs turning and removal, and _elapsedProjectile spaces the shots. Each
 * turn starts a fresh burst of one to three shots. After two turns, the enemy removes itself once
 * it is off screen.
 */
using System;
using System.Collections.Generic;
using BEPUphysics;
using BEPUphysics.Collidables;
using BEPUphysics.CollisionShapes.ConvexShapes;
using Microsoft.Xna.Framework;
using BEPUphysics.MathExtensions;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.NarrowPhaseSystems.Pairs;
using BEPUphysics.BroadPhaseEntries;
using BEPUphysics.PositionUpdating;
using BEPUphysics.Constraints.TwoEntity.Joints;
using MM25DContentLibBase;

namespace MM25D
{
    public class HaeHaey : Robot
    {

        /// <summary>
        /// The physics box that the sprite follows, which is also the position used for drops on
        /// death.
        /// </summary>
        private Box _body;
        public SpriteObject Body { get { return this._sprite; } }
        private bool invert = false;
        /// <summary>
        /// Counts direction reversals; once it reaches 2 the enemy stops turning and waits to be
        /// removed.
        /// </summary>
        private int turns = 0;

        /// <summary>
        /// DISTTOPLAYER is compared against XZ distance to start a burst, and SPEED is the velocity
        /// magnitude before Globals.speedPlayer scaling.
        /// </summary>
        float DISTTOPLAYER = 30, SPEED = 90;
        float _elapsed = 0;

        float _elapsedProjectile = 0;
        int projectiles;
        int maxprojectiles;
        /// <summary>
        /// Random.Next excludes its upper bound but returns the lower bound when both are equal, so
        /// with both at 200 every _nextProj is exactly 200 ms.
        /// </summary>
        int MINRANDOM = 200, MAXRANDOM = 200;
        int _nextProj;
        System.Random r;
        SpawnableParametersBase _parameters;
        /// <summary>
        /// Hits from TORNADOSHOT shift the sprite offset, stop the body and set IsGoingUp before
        /// normal damage is applied. Update overwrites the velocity every frame, so the zeroing
        /// lasts only until the next Update gets past the MoveUp check.
        /// </summary>
        public override float TakeDamage(damageID did, float damage)
        {
            if (did==damageID.TORNADOSHOT)
            {
                this.Sprite.CenterOffsetY = 42;
                this.Sprite.Body.LinearVelocity = Vector3.Zero;
                this.IsGoingUp = true;
 
            }
            return base.TakeDamage(did, damage);
        }
        
        public HaeHaey()
        {
            r = new Random();
            this._className = "HaeHaey";
            this._life = 3;
            this.invert = false;
            this.damageID = damageID.HAEHAEY;
            this.damageVal = 4;
        }

        public override void Init(SpawnableParametersBase parameters)
        {
            _parameters = parameters;
            // Box has no mass argument here, and BecomeKinematic below makes it unaffected by
            // collisions, so movement comes only from the velocity set in Update.
            _body = new Box(parameters.Position,10,8,5);

            _body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NABSEnemies;
            _body.BecomeKinematic();
            _body.IsAffectedByGravity = false;
            MM25DGame.Instance.PhysicsSystem.Add(_body);

            this.damageChart.Add(damageID.MEGABUSTER,1);
            this.damageChart.Add(damageID.TIMEBUSTER,1);
            this.damageChart.Add(damageID.STARCRASH,1);
            this.damageChart.Add(damageID.QUICKBOOMERANG,1);
            this.damageChart.Add(damageID.SEARCHSNAKE,1);
            this.damageChart.Add(damageID.TORNADOSHOT,1);
            this.damageChart.Add(damageID.SHADOWBLADE,3);
            this.damageChart.Add(damageID.PHARAOHSHOTS,1);
            this.damageChart.Add(damageID.PHARAOHSHOTM,1);
            this.damageChart.Add(damageID.PHARAOHSHOTL,1);
            this.damageChart.Add(damageID.LASERTRIDENT,1);
            UniqueName = parameters.UniqueName;
            

            EntityTag tag = new EntityTag();
            tag.Owner = this;
            this._body.Tag = tag;
            // A zero inverse inertia tensor means no angular impulse can rotate the box.
            _body.LocalInertiaTensorInverse = new Matrix3X3(0, 0, 0, 0, 0, 0, 0, 0, 0);

            _sprite = new SpriteObject(_body);
            _sprite.CenterOffsetY = -12;
            _sprite.TextureResizeFactor = 0.30f;
            if (parameters.mirrored)
                _sprite.MirrorHz = true;

            _sprite.AnimationSet = Globals.AnimationSets[_className];
            _sprite.setAnimationSequence("Fly", false, 0, 0f, -1, true);

            MM25DGame.Instance.Components.Add(this);
             popjZ = new PointOnPlaneJoint(_body, null, _body.Position, new Vector3(0, 0, 1), _body.Position);
            _sprite.Size = 5;
            MM25DGame.Instance.PhysicsSystem.Add(popjZ);

            if (parameters.XAxisBounded)
                SetAxis(Orientation.DEPTH);
            setInvertMovement(parameters.inverted);

            // This clears any mirroring set from parameters.mirrored above; that flag instead
            // flips the velocity sign in Update.
            _sprite.MirrorHz = false;
            // Starting at 300 ms means the first off-screen turn needs only 1200 more milliseconds
            // before it can happen.
            _elapsed = 300;
            
            _nextProj = r.Next(MINRANDOM,MAXRANDOM);
            // Seeding the shot timer with the full interval lets the first shot fire on the first
            // frame that the other firing conditions hold.
            _elapsedProjectile = _nextProj;
            projectiles = 0;
            // Random.Next(1,4) yields 1, 2 or 3 shots per burst.
            maxprojectiles = r.Next(1, 4);
            _sprite.Size = 10;
        }

        public override void Update(GameTime gameTime)
        {
            

            if (!_activated)
                this.Activate(null);
            // When MoveUp returns true, the rest of the frame is skipped, including timers,
            // movement, turning and firing.
            if (this.MoveUp())
                return;
            // Both timers count milliseconds scaled by Globals.speedPlayer. For example, a 16 ms
            // frame at speed 0.5 adds 8 to each.
            _elapsed += gameTime.ElapsedGameTime.Milliseconds* Globals.speedPlayer;
            _elapsedProjectile+=  gameTime.ElapsedGameTime.Milliseconds* Globals.speedPlayer;
            base.Update(gameTime);
            if (_life <= 0)
                this.Kill();

            this.MakeDamage();
            // Example: with invert false and not mirrored, velocity is -Right * -90 = +90 along
            // Right(this). Mirroring or each turn flips that sign.
            if( this._parameters.mirrored)
                _body.LinearVelocity = -MM25DGame.Instance.Camera.Right(this) * (invert ? -SPEED : SPEED)* Globals.speedPlayer;
            else
            _body.LinearVelocity = -MM25DGame.Instance.Camera.Right(this) * (invert ? SPEED : -SPEED)* Globals.speedPlayer;


            // A turn needs the sprite off screen, over 1500 ms since the last turn, and fewer than
            // two turns. It reverses direction and starts a new burst with a fresh shot count.
            if (!_sprite.Onscreen && _elapsed > 1500&&turns<2)
           {
                turns++;
                _elapsed = 0;
                invert = !invert;
                _sprite.MirrorHz = invert;
               _elapsedProjectile = _nextProj;
               _nextProj = r.Next(MINRANDOM, MAXRANDOM);
                projectiles = 0;
                maxprojectiles = r.Next(1, 4);
                }
            
            else
                if(_elapsed>2000&&!this._sprite.Onscreen&&turns>=2)
                    this.Remove();

            // A burst starts only when a player is within DISTTOPLAYER on the XZ plane. Once one
            // shot has fired, projectiles > 0 keeps the rest of the burst going regardless of
            // distance.
            if(_elapsedProjectile>=_nextProj&&projectiles<maxprojectiles&&_sprite.Onscreen)
                if (DistanceXZToClosestPlayer() < DISTTOPLAYER || projectiles > 0)
                {
                    projectiles++;
                    
                    // The projectile starts at the body and is aimed one unit straight down, with
                    // its SPEED set to 80.
                    new PetitSnakeyProjectile(this.Body.Body.Position, 0, !this.CurrentIgnoredAxisISZ(), this, 0) { SPEED=80}.Shoot(this.Body.Body.Position,this.Body.Body.Position+Vector3.Down);
                    _elapsedProjectile = 0;
                    _nextProj = r.Next(MINRANDOM, MAXRANDOM);
                    
                }
        }

        /// <summary>
        /// The base Kill runs first, and the random drop then appears at the box's current
        /// position.
        /// </summary>
        public override void Kill()
        {
            base.Kill();
            PowerUp.BasicRandomDrop(_body.Position, this._sprite.RotateZ);
        }
    }
}
