/*
 * A character steered from outside through its State property and the public dir flag. Init
 * creates a character controller in the NCEnemies group and a sprite that stays frozen until
 * Activate succeeds. Update picks an animation from State, or Jump while airborne. It then sets
 * facing from dir and the inversion flag and drives velocity according to the state. TakeDamage
 * returns -1 without touching _life, and the character is removed once the closest player is
 * beyond distanceDeActivate. Init adds no depth-plane joint; EnableJoint adds one when called.
 */
using Microsoft.Xna.Framework;
using BEPUphysics.Constraints.TwoEntity.Joints;
using BEPUphysics.Entities;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.MathExtensions;

namespace MM25D
{
    public class LightNPC : Robot
    {
        public WahweeState State 
        { 
            get 
            {
                return this._state;
            }
            set
            {
                this._state = value;
            }
        }

        /// <summary>
        /// Horizontal speed factor; Update multiplies it by 30 and Globals.speedPlayer, e.g. 1.6 ×
        /// 30 = 48 units per second at speedPlayer 1.
        /// </summary>
        public float WALKINGSPEED = 1.6f;
        WahweeState _state;
        /// <summary>
        /// Millisecond timer used only in RUNSCARED to flip dir.
        /// </summary>
        float _elapsed;
        CharacterController _body;
        /// <summary>
        /// Run direction and facing: true moves along +X (or +Z on the depth axis), false along the
        /// negative axis; starts from parameters.mirrored.
        /// </summary>
        public bool dir;

        public LightNPC()
            : base()
        {
            this._className = "DrLight";
            this._life = 99;
            // Taken off the Y velocity once per Update, regardless of frame length.
            AdditionalGravity = new Vector3(0, 3.5f, 0);
        }

        public override void Init(MM25DContentLibBase.SpawnableParametersBase parameters)
        {
            YdistanceActivate = float.MaxValue;
            XdistanceActivate = float.MaxValue;
            _body = new CharacterController(parameters.Position, 12, 10, 5, 1, 0.04f, CollisionDefinitions.CollisionGroups.NCEnemies, this);
            MM25DGame.Instance.PhysicsSystem.Add(_body);
            UniqueName = parameters.UniqueName;
            EntityTag et = new EntityTag();
            et.Owner = this;
            _body.Body.Tag = et;
            setInvertMovement(parameters.inverted);

            _sprite = new SpriteObject(_body.Body);
            _sprite.CenterOffsetY = -42;
            _sprite.TextureResizeFactor = 0.3f;
            _sprite.AnimationSet = Globals.AnimationSets[_className];
            _sprite.setAnimationSequence("Idle", false, 0, 0, -1, true);
            // The sprite stays frozen until Activate switches animation on.
            _sprite.Animate = false;
            dir = parameters.mirrored;

            MM25DGame.Instance.Components.Add(this);
            if (parameters.XAxisBounded)
            {
                this.SetAxis(Orientation.DEPTH);
            }
            this.damageChart.Add(damageID.SHADOWBLADE, 2);
        }
        public override void Activate(object sender)
        {

            // base.Activate decides _activated; only when it is set is the sprite unfrozen and
            // Idle restarted.
            base.Activate(sender);
            if(_activated)
            {
                Sprite.Animate = true;
                _sprite.setAnimationSequence("Idle", true, 0, 0, -1, true);
            }
        }
        public override void Deactivate(object sender)
        {
            if (this.DistanceToClosestPlayer() > distanceDeActivate)
            {
                Remove();
            }
        }
        public bool IsOnGround()
        {
            return _body.IsSupported;
        }
        /// <summary>
        /// Pins the body to the plane through its current position with normal +Z; each call
        /// creates and adds a new joint and replaces popjZ.
        /// </summary>
        public void EnableJoint()
        {
            popjZ = new BEPUphysics.Constraints.TwoEntity.Joints.PointOnPlaneJoint(_body.Body, null, _body.Position, new Vector3(0, 0, 1), _body.Position);
            MM25DGame.Instance.PhysicsSystem.Add(popjZ);
        }
        public override void Update(GameTime gameTime)
        {

            if (!_activated)
            {
                Activate(null);
            }

            if (_activated)
            {
                Deactivate(null);
            }

            _body.Body.LinearVelocity -= AdditionalGravity;

            // Airborne shows Jump except while tinkering or on the ladder, where the state
            // animation keeps playing off the ground. RUNSCARED has no case below, so on the
            // ground it leaves the current sequence unchanged.
            if (!_body.IsSupported && _state != WahweeState.TINKER && _state != WahweeState.LADDER)
            {
                _sprite.setAnimationSequence("Jump", false, 0, 0, -1, true);
            }
            else
            {
                switch (_state)
                {
                    case WahweeState.IDLE:
                        _sprite.setAnimationSequence("Idle", false, 0, 0, -1, true);
                        break;
                    case WahweeState.BEG:
                        _sprite.setAnimationSequence("Beg", false, 0, 0, -1, true);
                        break;
                    case WahweeState.RUN:
                        _sprite.setAnimationSequence("Run", false, 0, 0, -1, true);
                        break;
                    case WahweeState.TINKER:
                        _sprite.setAnimationSequence("Tinker", false, 0, 0, -1, true);
                        break;
                    case WahweeState.LADDER:
                        _sprite.setAnimationSequence("LadderClimb", false, 0, 0, -1, true);
                        break;
                    case WahweeState.UP:
                        _sprite.setAnimationSequence("Up", false, 0, 0, -1, true);
                        break;
                }
            }
            
            base.Update(gameTime);
            // Animation is chosen even before activation, but facing and movement wait for it.
            if(_activated == false)
            {
                return;
            }

            if (this.State == WahweeState.RUNSCARED)
            {
                _elapsed += gameTime.ElapsedGameTime.Milliseconds;
                // Subtracting 400 after reaching 300 leaves a negative carry, so the first flip
                // comes at 300 ms and later ones about every 400 ms: 304 becomes -96, which needs
                // another 396 ms to reach 300.
                if(_elapsed >= 300)
                {
                    _elapsed -= 400;
                    dir = !dir;
                }
            }
            // Net effect: MirrorHz is true exactly when dir and InvertMovement() differ.
            if (dir)
            {
                if (InvertMovement())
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
                if (InvertMovement())
                {
                    _sprite.MirrorHz = true;

                }
                else
                {
                    _sprite.MirrorHz = false;
                }
            }
            if ((this.State == WahweeState.RUN || State == WahweeState.RUNSCARED))
            {
                // Runs along X when Z is the ignored axis, otherwise along Z; the body velocity is
                // also written directly from MovementDirection, keeping the current Y velocity.
                if (CurrentIgnoredAxisISZ())
                {
                    this._body.MovementDirection = new Vector3(WALKINGSPEED, 0, 0) * (dir ? 1 : -1);
                }
                else
                {
                    this._body.MovementDirection = new Vector3(0, 0, WALKINGSPEED) * (dir ? 1 : -1);
                }
                _body.Body.LinearVelocity = new Vector3(_body.MovementDirection.X * 30 * Globals.speedPlayer, _body.Body.LinearVelocity.Y, _body.MovementDirection.Z * 30 * Globals.speedPlayer);
            }
            else if(this.State == WahweeState.LADDER)
            {
                // On the ladder the body switches to the NABSEnemies group and is driven straight
                // down at 40 units per second, overriding gravity and horizontal motion.
                _body.Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NABSEnemies;
                _body.Body.LinearVelocity = new Vector3(0, -40, 0);
            }
            else
            {
                // Any other state stops horizontal motion but keeps the vertical speed.
                this._body.Body.LinearVelocity = new Vector3(0, _body.Body.LinearVelocity.Y, 0);
            }
        }

        /// <summary>
        /// Spawns an explosion effect and a random power-up at the body, then removes it.
        /// </summary>
        public override void Kill()
        {
            base.Kill();
            ExplosionEffect ef = new ExplosionEffect(_sprite.Body.Position, ExplosionEffect.ExplosionType.ExplosionRobot, GetOrientation());
            PowerUp.BasicRandomDrop(_body.Position, _sprite.RotateZ);
            Remove();
        }
        /// <summary>
        /// Every hit is ignored: _life stays unchanged and -1 is returned for any damage id.
        /// </summary>
        public override float TakeDamage(damageID did, float damage)
        {
            return -1;
        }
    }
}
