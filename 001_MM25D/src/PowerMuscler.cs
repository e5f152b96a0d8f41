/*
 * Heavy jumping enemy driven by a CharacterController. On the ground its velocity is held at zero,
 * and every IDLETIME milliseconds while on screen it turns toward the closest player and jumps. In
 * the air its horizontal velocity follows MovementDirection along the current axis, and a wall
 * ahead reverses dir. Within 15 XZ units of the closest player while airborne, it switches to
 * JetBoost and freezes for HOVERINGTIMER milliseconds, once per airborne phase, and is then pushed
 * downward. Update applies gravity by hand because Init turns the body's gravity off.
 */
namespace MM25D {
    using System;
    using bepu = BEPUphysics;
    #region Using Statements
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Audio;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;
    using Microsoft.Xna.Framework.Media;
    using BEPUphysics;
    using BEPUphysics.Collidables;
    using BEPUphysics.Collidables.MobileCollidables;
    using BEPUphysics.Entities;
    using BEPUphysics.Entities.Prefabs;
    using BEPUphysics.Materials;
    using BEPUphysics.CollisionShapes.ConvexShapes;
    using BEPUphysics.MathExtensions;
    using BEPUphysics.Constraints.TwoEntity.Joints;
    #endregion

    public class PowerMuscler : Robot {

        /// <summary>
        /// Horizontal speed before scaling by speedPlayer, applied on X or Z depending on the
        /// ignored axis.
        /// </summary>
        private float MOVEMENTSPEED = 60f;
        /// <summary>
        /// Milliseconds of standing, on-screen time between jumps.
        /// </summary>
        private float IDLETIME = 2000f;
        private float _elapsed = 0;
        private CharacterController _body;
        /// <summary>
        /// True means the positive direction of the current movement axis.
        /// </summary>
        private bool dir;
        /// <summary>
        /// Jump speed after the doubling in Init; Update sets JumpSpeed directly and does not read
        /// this.
        /// </summary>
        private float originalJumpSpeed;
        /// <summary>
        /// Milliseconds that one hover freezes the body.
        /// </summary>
        private float HOVERINGTIMER = 150f;
        /// <summary>
        /// Counts down from HOVERINGTIMER; a positive value means a hover is in progress.
        /// </summary>
        private float _elapsedHovering = 0;
        /// <summary>
        /// Limits the hover to one per airborne phase; cleared only once the body is supported
        /// again.
        /// </summary>
        private bool hovered = false;

        public PowerMuscler()
            : base() {
            _className = "PowerMuscler";
            _life = 13f;

            // Subtracted from velocity each Update, on top of scaled world gravity.
            AdditionalGravity = new Vector3(0, 3.5f, 0);

            damageID = damageID.POWERMUSCLER;

            damageVal = 8.0f;

        }


        public override void StartTimeSlow() {
            _body.Body.LinearVelocity *= 0.5f;
        }

        public override void StopTimeSlow() {
            _body.Body.LinearVelocity *= 2;
        }


        /// <summary>
        /// Init this instance.
        /// </summary>
        /// <param name="parameters">Spawnable parameters.</param>
        public override void Init(MM25DContentLibBase.SpawnableParametersBase parameters) {
            // Both activation distances are the largest float, so any distance compared against
            // them is smaller.
            YdistanceActivate = float.MaxValue;
            XdistanceActivate = float.MaxValue;
            _body = new CharacterController(parameters.Position, 32f, 16f,
                 12f, 1f, .04f, CollisionDefinitions.CollisionGroups.NCEnemies, this);
            MM25DGame.Instance.PhysicsSystem.Add(_body);
            // The doubled jump speed lasts only until the first Update, which sets JumpSpeed to
            // 150 times speedPlayer.
            _body.JumpSpeed *= 2;
            originalJumpSpeed = _body.JumpSpeed;
            // Five damage IDs get their own chart values, from 0.1 for STARCRASH up to 2.5 for
            // PHARAOHSHOTL.
            damageChart.Add(damageID.PHARAOHSHOTS, 1.5f);
            damageChart.Add(damageID.PHARAOHSHOTM, 2f);
            damageChart.Add(damageID.PHARAOHSHOTL, 2.5f);
            damageChart.Add(damageID.STARCRASH, 0.1f);

            damageChart.Add(damageID.TORNADOSHOT, 0.25f);


            UniqueName = parameters.UniqueName;

            EntityTag entag = new EntityTag();
            entag.Owner = this;
            _body.Body.Tag = entag;



            // Gravity is off on the body because Update adds its own scaled gravity each frame;
            // the controller also ignores time stop.
            _body.AffectedByTimeStop = false;
            _body.Body.IsAffectedByGravity = false;


            setInvertMovement(parameters.inverted);

            _sprite = new SpriteObject(_body.Body);
            _sprite.CenterOffsetY = -3;
            _sprite.TextureResizeFactor = 0.3f;
            _sprite.AnimationSet = Globals.AnimationSets[_className];
            _sprite.setAnimationSequence("Idle", false);

            // dir starts from the mirrored flag and is flipped when not XAxisBounded, so mirrored
            // true gives dir true on the DEPTH axis but false otherwise.
            dir = parameters.mirrored;

            _sprite.Size = 20.0f;

            MM25DGame.Instance.Components.Add(this);

            popjZ = new PointOnPlaneJoint(_body.Body, null, _body.Position, new Vector3(0, 0, 1), _body.Position);
            MM25DGame.Instance.PhysicsSystem.Add(popjZ);

            if(parameters.XAxisBounded) {
                SetAxis(Orientation.DEPTH);
                if(parameters.mirrored == true) {
                    Sprite.MirrorHz = true;
                }
            } else {
                dir = !dir;
            }
            Sprite.AffectedByTimeMan = true;
        }

        public override void Activate(object sender) {
            base.Activate(sender);

        }

        public override void Deactivate(object sender) {


            if(DistanceToClosestPlayer() > distanceDeActivate) {
                Remove();
            }
        }

        public void FaceClosestPlayer() {
            // The axis is read through the last player's robot. With no players,
            // the index is -1 and this throws.
            if(MM25DGame.Instance.Players[MM25DGame.Instance.Players.Count - 1].
                Robot.CurrentIgnoredAxisISZ() == true) {
                //x axis new
                dir = ((_body.Body.Position.X -
                  ClosestPlayer().Robot.Sprite.Body.Position.X > 0) ? false : true);
            } else {
                dir = ((_body.Body.Position.Z -
                    ClosestPlayer().Robot.Sprite.Body.Position.Z > 0) ? false : true);
            }

        }

        public override void Update(GameTime gameTime) {



            // Reset every frame so the jump follows the current speed factor.
            _body.JumpSpeed = 150 * Globals.speedPlayer;
            // Kill does not return; the rest of the update still runs this frame.
            if(_life <= 0) {
                Kill();

            }

            MakeDamage();
            base.Update(gameTime);
            // Activation is tried every frame until it succeeds, and once active the robot checks
            // every frame whether it should be removed.
            if(_activated == false) {
                Activate(null);
            }
            if(_activated) {
                Deactivate(null);
            }



            if(_activated == false) {
                return;
            }

            if(MoveUp()) {
                return;
            }

            // During a hover the velocity is forced to zero and the frame ends before gravity and
            // movement.
            if(_elapsedHovering > 0) {
                _elapsedHovering -= gameTime.ElapsedGameTime.Milliseconds;
                _body.Body.LinearVelocity = Vector3.Zero;
                _body.Body.IsAffectedByGravity = false;
                return;

            } else {
                _body.Body.IsAffectedByGravity = false;
                // After a hover, a further downward push of 10 times speedPlayer is added each
                // frame until landing clears hovered.
                if(hovered) {
                    _body.Body.LinearVelocity += Vector3.Down * 10 * Globals.speedPlayer;
                }
            }

            //gravity setup
            _body.Body.LinearVelocity -= (AdditionalGravity * Globals.speedPlayer * Globals.speedPlayer);
            // With speedPlayer 1, Y velocity loses 3.5 per frame from the line above, plus world
            // gravity times frame seconds.
            _body.Body.LinearVelocity += MM25DGame.Instance.PhysicsSystem.ForceUpdater.Gravity * Globals.speedPlayer * (float)(gameTime.ElapsedGameTime.TotalSeconds * (double)Globals.speedPlayer * Globals.speedPlayer);

            // HitWallFront checks the side dir points to (1 or -1), and a hit reverses dir.
            if(_body.HitWallFront(dir == true ? 1 : -1)) {
                dir = !dir;


            }



            // The jump timer advances only while standing and on screen, so an off-screen
            // PowerMuscler never jumps.
            if(_body.IsSupported && Sprite.OnScreen()) {
                _elapsed += gameTime.ElapsedGameTime.Milliseconds;

                if(_elapsed >= IDLETIME) {
                    FaceClosestPlayer();
                    _body.Jump();
                    _elapsed = 0;
                    _sprite.setAnimationSequence("Jump", false);
                }

            }

            // Facing: on the X axis dir true mirrors the sprite, while on the other axis dir true
            // does not; InvertMovement swaps each outcome.
            if(CurrentIgnoredAxisISZ()) {
                if(dir) {
                    if(InvertMovement()) {
                        _sprite.MirrorHz = false;
                    } else {
                        _sprite.MirrorHz = true;
                    }
                } else {
                    if(InvertMovement()) {
                        _sprite.MirrorHz = true;
                    } else {
                        _sprite.MirrorHz = false;
                    }
                }
            } else {
                if(dir == true) {
                    if(InvertMovement()) {
                        _sprite.MirrorHz = true;
                    } else {
                        _sprite.MirrorHz = false;
                    }
                } else {
                    if(InvertMovement()) {
                        _sprite.MirrorHz = false;
                    } else {
                        _sprite.MirrorHz = true;
                    }
                }
            }

            if(CurrentIgnoredAxisISZ()) {
                // With speedPlayer 1 and dir false on the X axis, MovementDirection is (-60, 0,
                // 0).
                _body.MovementDirection = new Vector3(MOVEMENTSPEED * Globals.speedPlayer, 0, 0) * (dir == true ? 1 : -1);
            } else {
                _body.MovementDirection = new Vector3(0, 0, MOVEMENTSPEED * Globals.speedPlayer) * (dir == true ? 1 : -1);
            }


            // Airborne branch: it ends the frame after copying MovementDirection's X and Z into
            // the velocity while keeping the current Y.
            if(!_body.IsSupported) {
                //here we know is no longer supported , so take off-ground sprite
                if(!Sprite.GetAnimSequence().Equals("JetBoost")) {
                    _sprite.setAnimationSequence("Jump", false);
                }


                //PowerMuscler can hover

                if(DistanceXZToClosestPlayer() < 15) {
                    _sprite.setAnimationSequence("JetBoost", false);
                    _body.CancelJump();

                    if(hovered == false) {
                        _elapsedHovering = HOVERINGTIMER;
                        hovered = true;
                    }

                }



                // While JetBoost shows, horizontal movement is zeroed so the body moves only
                // vertically.
                if(_sprite.GetAnimSequence().Equals("JetBoost")) {
                    _body.MovementDirection = Vector3.Zero;
                }


                _body.Body.LinearVelocity = new Vector3(_body.MovementDirection.X,
                 _body.Body.LinearVelocity.Y, _body.MovementDirection.Z);
                return;
            }

            // Grounded: hovered is cleared so the next jump can hover again.
            hovered = false;

            // Landing is detected from the animation, either JetBoost or Jump once tryToJump is
            // false. The sound plays only on screen, then Land runs and Idle follows.
            if(_sprite.GetAnimSequence().Equals("JetBoost") || ((_sprite.GetAnimSequence().Equals("Jump") && _body.tryToJump == false))) {
                if(_sprite.OnScreen() == true) {
                    AudioPlayer.PlaySfx("powermuscler_land");
                }
                _sprite.setAnimationSequence("Land", false);
                _sprite.setNextAnimationSequence("Idle");



            }

            // A supported PowerMuscler has its velocity zeroed every frame.
            _body.Body.LinearVelocity = Vector3.Zero;
        }




        public override void Kill() {
            base.Kill();

            // Besides the base kill, a robot explosion is placed at the body and a random power-up
            // drop is requested.
            new ExplosionEffect(_sprite.Body.Position, ExplosionEffect.ExplosionType.ExplosionRobot, GetOrientation(), 0.0f);

            PowerUp.BasicRandomDrop(_body.Position, _sprite.RotateZ);
        }



        public override float TakeDamage(damageID did, float damage, object o = null) {

            // The extra object argument is dropped; both overloads forward to the two-argument
            // base method.
            return base.TakeDamage(did, damage);
        }

        public override float TakeDamage(damageID did, float damage) {

            return base.TakeDamage(did, damage);
        }


    }

}
