/*
 * Enemy that flies in two phases. For DURATION milliseconds of scaled time after Init, it flies in
 * a straight line at ANGLE degrees within its movement plane. During this phase it rewrites its
 * velocity every frame and returns before MakeDamage and base.Update. After that it takes one
 * fixed heading toward the closest player and keeps it. It is removed once its sprite is not
 * visible and the second phase has lasted at least minimumlifetime milliseconds. Init must run
 * before Update, because it creates the body and sprite that the other methods use.
 */
namespace MM25D {
    using System;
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
    using BEPUphysics.Entities.Prefabs;
    using BEPUphysics.Materials;
    using BEPUphysics.CollisionShapes.ConvexShapes;
    using BEPUphysics.Constraints.TwoEntity.Joints;
    #endregion

    public class Copipi : Robot {
        /// <summary>
        /// The angle is in degrees and the duration is in milliseconds of speed-scaled game time;
        /// Update reads both for the first flight phase.
        /// </summary>
        public Copipi(float angle, float dur)
            : base() {
            DURATION = dur;
            ANGLE = angle;
            _className = "Copipi";
            _life = 1.0f;
            damageID = damageID.PIPI;

            damageVal = 2.0f;

        }

        #region attributes
        /// <summary>
        /// Milliseconds of second-phase time that must pass before an invisible Copipi is removed.
        /// </summary>
        private float minimumlifetime = 5000f;
        private Box _body;
        private float speed = 70f;
        private float elapsedlifetime = 0;
        /// <summary>
        /// Scaled milliseconds since the first Update, compared with DURATION to end the first
        /// phase.
        /// </summary>
        private float elapsed = 0;
        private float speedAfterChangingDir = 44f;
        public Vector3 random;
        public float ANGLE;
        /// <summary>
        /// True while still in the first phase; cleared once, on the frame the heading turns toward
        /// the player.
        /// </summary>
        public bool exploding = true;


        #endregion

        public float DURATION = 1000;
        private Vector3 originalPos;

        /// <summary>
        /// Takes damage.
        /// </summary>
        /// <returns>The damage recieved.</returns>
        /// <param name="did">Did id.</param>
        /// <param name="damage">Damage amount.</param>
        public override float TakeDamage(damageID did, float damage) {

            // A tornado shot stops the body and sets IsGoingUp, which Update hands to MoveUp
            // before anything else runs.
            if (did == damageID.TORNADOSHOT) {
                _sprite.CenterOffsetY = 42.0f;
                _sprite.Body.LinearVelocity = Vector3.Zero;
                IsGoingUp = true;
            }
            return base.TakeDamage(did, damage);
        }

        /// <summary>
        /// Init this instance.
        /// </summary>
        /// <param name="parameters">Parameters.</param>
        public override void Init(MM25DContentLibBase.SpawnableParametersBase parameters) {
            // A 2.5-unit cube in the NABSEnemies group; the tag's Owner lets collision code get
            // back to this robot from the body.
            _body = new Box(parameters.Position, 2.5f, 2.5f, 2.5f);
            _body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NABSEnemies;
            UniqueName = parameters.UniqueName;
            EntityTag entag = new EntityTag();
            entag.Owner = this;
            _body.Tag = entag;
            originalPos = parameters.Position;
            _sprite = new SpriteObject(_body);
            _sprite.CenterOffsetY = -5;
            _sprite.TextureResizeFactor = 0.3f;
            _sprite.AnimationSet = Globals.AnimationSets["Pipi"];
            _sprite.setAnimationSequence("Copipi", false);
            MM25DGame.Instance.PhysicsSystem.Add(_body);

            MM25DGame.Instance.Components.Add(this);
            // The joint keeps a point of the body on the plane through its spawn position with
            // normal +Z, so the body cannot drift in Z.
            popjZ = new PointOnPlaneJoint(_body, null, _body.Position, new Vector3(0, 0, 1), _body.Position);
            MM25DGame.Instance.PhysicsSystem.Add(popjZ);

            // XAxisBounded selects the DEPTH orientation, in which Update flies in the Y-Z plane
            // instead of X-Y.
            if(parameters.XAxisBounded) {
                SetAxis(Orientation.DEPTH);
            }

                setInvertMovement(parameters.inverted);

            _sprite.MirrorHz = parameters.mirrored;


        }

        /// <summary>
        /// Halving here and doubling in StopTimeSlow are inverse, so a start followed by a stop
        /// restores the velocity as long as nothing else set it in between.
        /// </summary>
        public override void StartTimeSlow() {
            _body.LinearVelocity *= 0.5f;
        }

        public override void StopTimeSlow() {
            _body.LinearVelocity *= 2;
        }




        public override void Update(GameTime gameTime) {
            _sprite.CenterOffsetY = -2;


            if(MoveUp()) {
                return;
            }

            // Kill does not end the update; the rest of the frame still runs.
            if(_life <= 0) {
                Kill();
            }

            // ElapsedGameTime.Milliseconds is the whole-millisecond part of the frame time, scaled
            // here by the global speed factor.
            elapsed += gameTime.ElapsedGameTime.Milliseconds * Globals.speedPlayer;


            bool playerPos = false;

            // Facing follows the sign of the velocity on the horizontal axis of the current plane:
            // with X velocity -5 in the X-Y plane, playerPos is true and MirrorHz is false, and
            // inverted movement swaps every case.
            if(GetOrientation() == Orientation.DEPTH) {
                playerPos = _body.LinearVelocity.Z > 0;
            } else {
                playerPos = _body.LinearVelocity.X < 0;
            }

            if(playerPos) {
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

            // First phase: at ANGLE 90 in the X-Y plane, cos is 0 and sin is 1, so the velocity is
            // (0, 70, 0) times speedPlayer, straight up; the early return skips MakeDamage and
            // base.Update.
            if(elapsed < DURATION && exploding) {
                if(GetOrientation() == Orientation.DEPTH) {
                    _body.LinearVelocity = new Vector3(0, (float)Math.Sin(MathHelper.ToRadians(ANGLE)) * speed * Globals.speedPlayer,
                          (float)Math.Cos(MathHelper.ToRadians(ANGLE)) * speed * Globals.speedPlayer);
                    return;
                } else {
                    _body.LinearVelocity = new Vector3((float)Math.Cos(MathHelper.ToRadians(ANGLE)) * speed * Globals.speedPlayer,
                          (float)Math.Sin(MathHelper.ToRadians(ANGLE)) * speed * Globals.speedPlayer, 0);
                    return;
                }
            } else {
                // The turn happens only on the first frame past DURATION: the heading is the unit
                // vector to the closest player at that moment, times 44, and it is never updated
                // again.
                if(elapsed >= DURATION && exploding) {
                    exploding = false;
                    Vector3 closestPlayer = ClosestPlayer().Robot.Sprite.Body.Position - _body.Position;
                    closestPlayer.Normalize();
                    _body.LinearVelocity = closestPlayer * speedAfterChangingDir * Globals.speedPlayer;
                }

                elapsedlifetime += gameTime.ElapsedGameTime.Milliseconds * Globals.speedPlayer;

                // Both conditions are needed, so a visible Copipi stays however long it lives.
                if(!_sprite.Visible && elapsedlifetime >= minimumlifetime) {
                    Remove();
                }
            }



            MakeDamage();

            base.Update(gameTime);
        }

        public override void Kill() {
            base.Kill();
            // After the base kill, a random power-up drop is requested at the body's position.
            PowerUp.BasicRandomDrop(_body.Position, _sprite.RotateZ);
        }




    }
}
