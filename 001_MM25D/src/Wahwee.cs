/*
 * Controls a character that has zero contact damage and cannot be hurt. Init builds its physics
 * body, sprite and plane joint. Each Update activates it, removes it once it is far from every
 * player, picks an animation from its WahweeState, and moves it along the active horizontal axis
 * only while running. Outside code sets State to switch behaviour, and the public dir flag decides
 * both running direction and facing.
 */
using System;
using MM25DContentLibBase;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.BroadPhaseEntries;
using BEPUphysics.MathExtensions;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.Collidables;
using BEPUphysics.CollisionShapes.ConvexShapes;
using BEPUphysics.Constraints.TwoEntity.Joints;

namespace MM25D
{
    public class Wahwee : Robot
    {
        /// <summary>
        /// Milliseconds accumulated in RUNSCARED toward the next direction flip.
        /// </summary>
        private float _elapsed;
        private CharacterController _body;
        /// <summary>
        /// Running direction: true moves toward positive X or Z, and together with InvertMovement
        /// it sets the sprite's mirroring.
        /// </summary>
        public Boolean dir = false;
        private WahweeState _state;
        /// <summary>
        /// Unit speed, multiplied by 30 and Globals.speedPlayer when velocity is set.
        /// </summary>
        private float WALKINGSPEED = 1;

        public WahweeState State
        {
            get { return _state; }
            set { _state = value; }
        }

        public Wahwee()
        {
            _className = "Wahwee";
            _life = 99;
            AdditionalGravity = new Vector3(0, 3.5f, 0);

            damageID = damageID.WILYCAPSULE;
            damageVal = 0;

        }

        public override void Init(SpawnableParametersBase parameters)
        {
            YdistanceActivate = Single.MaxValue;
            XdistanceActivate = Single.MaxValue;
            // Body sits in the NCEnemies collision group; the tag lets collision code find this
            // object from the body.
            _body = new CharacterController(parameters.Position, 12, 10, 5f, 1f, .04f, CollisionDefinitions.CollisionGroups.NCEnemies, this);
            MM25DGame.Instance.PhysicsSystem.Add(_body);
            UniqueName = parameters.UniqueName;

            
            
            EntityTag t = new EntityTag();

            t.Owner = this;
            _body.Body.Tag = t;

            setInvertMovement(parameters.inverted);

            _sprite = new SpriteObject(_body.Body);
            _sprite.CenterOffsetY = -42f;

            _sprite.TextureResizeFactor = .3f;

            _sprite.AnimationSet = Globals.AnimationSets[_className];

            _sprite.setAnimationSequence("Idle", false, 0, 0f,-1, true);
            _sprite.Animate = false;

            // Starting direction comes from the spawn's mirrored flag.
            dir = parameters.mirrored;
            
            
            MM25DGame.Instance.Components.Add(this);

            // Holds the body on the plane through its spawn point with normal (0,0,1); a bounded X
            // axis switches movement to depth.
            popjZ = new BEPUphysics.Constraints.TwoEntity.Joints.PointOnPlaneJoint(
            _body.Body, null,
            _body.Position,
            new Vector3(0, 0, 1),
            _body.Position);

            MM25DGame.Instance.PhysicsSystem.Add(popjZ);

            if (parameters.XAxisBounded)
            {
                SetAxis(Orientation.DEPTH);
            }

            damageChart.Add(damageID.SHADOWBLADE, 2);
        }

        /// <summary>
        /// Animation is switched on only if _activated is true after base.Activate.
        /// </summary>
        public override void Activate(object sender)
        {
            base.Activate(sender);
            if (_activated)
            {
                Sprite.Animate = true;
                _sprite.setAnimationSequence("Idle", true, 0, 0f,-1, true);
            }
        }

        /// <summary>
        /// Removed only when farther from the closest player than distanceDeActivate.
        /// </summary>
        public override void Deactivate(object sender)
        {
            if (DistanceToClosestPlayer() > distanceDeActivate)
                Remove();

        }

        public Boolean IsOnGround()
        {
            return _body.IsSupported;
        }

        /// <summary>
        /// Each frame first tries to activate and, once active, checks for removal by distance.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            if (!_activated)
                Activate(null);
            if (_activated)
                Deactivate(null);

            // Extra gravity of 3.5 is subtracted every frame, active or not.
            _body.Body.LinearVelocity -= AdditionalGravity;

            // In the air the Jump animation wins unless tinkering; on the ground the animation
            // follows the state.
            if (!_body.IsSupported && _state!=WahweeState.TINKER)
                _sprite.setAnimationSequence("Jump", false, 0, 0f,-1, true);
            else
            {
                switch (_state)
                {
                    case WahweeState.IDLE:
                        _sprite.setAnimationSequence("Idle", false, 0, 0f,-1, true);
                        break;
                    case WahweeState.BEG:
                        _sprite.setAnimationSequence("Beg", false, 0, 0f,-1, true);
                        break;
                    case WahweeState.EYEBROW:
                        _sprite.setAnimationSequence("EyeBrow", false, 0, 0f,-1, true);
                        break;
                    case WahweeState.RUNSCARED:
                        _sprite.setAnimationSequence("RunScared", false, 0, 0f,-1, true);
                        break;
                    case WahweeState.RUN:
                        _sprite.setAnimationSequence("Run", false, 0, 0f,-1, true);
                        break;
                    case WahweeState.TINKER:
                        _sprite.setAnimationSequence("Tinker", false, 0, 0f,-1, true);
                        break;

                }
            }

            base.Update(gameTime);

            if (!_activated)
                return;

            // RUNSCARED flips direction on a timer: at 300 ms the counter drops to -100, so the
            // first flip comes after 300 ms and later ones every 400 ms.
            if (State == WahweeState.RUNSCARED)
            {
                _elapsed += gameTime.ElapsedGameTime.Milliseconds;
                if (_elapsed >= 300)
                {
                    _elapsed -= 400;
                    dir = !dir;
                }
            }
            
            // Facing is mirrored exactly when dir and InvertMovement differ.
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

            // Running moves along X when the ignored axis is Z, otherwise along Z. For example,
            // dir true on the X axis gives an X velocity of 30 × Globals.speedPlayer, and the
            // whole vector, vertical part included, is multiplied by Globals.speedPlayer. Other
            // states stop horizontal motion but keep vertical velocity.
            if (State == WahweeState.RUN || State == WahweeState.RUNSCARED)
            {
                if (CurrentIgnoredAxisISZ())
                {
                    _body.MovementDirection = new Vector3(WALKINGSPEED, 0, 0) * ((dir?1:-1));
                }
                else
                {
                    _body.MovementDirection = new Vector3(0,0,WALKINGSPEED) * ((dir ? 1 : -1));
                }


                
                _body.Body.LinearVelocity = new Vector3(_body.MovementDirection.X * 30, _body.Body.LinearVelocity.Y, _body.MovementDirection.Z * 30)* Globals.speedPlayer;
            }
            else
            {
                _body.Body.LinearVelocity = new Vector3(0, _body.Body.LinearVelocity.Y, 0);
            }

        }
        /// <summary>
        /// After base.Kill, spawns an explosion and a random power-up drop, then removes the
        /// object.
        /// </summary>
        public override void Kill()
        {
            base.Kill();

            new ExplosionEffect(_sprite.Body.Position, ExplosionEffect.ExplosionType.ExplosionRobot, GetOrientation(), 0f);
            PowerUp.BasicRandomDrop(_body.Position, _sprite.RotateZ);

            Remove();
        }


        /// <summary>
        /// Always returns -1 and never changes life, so attacks cannot harm this character.
        /// </summary>
        public override float TakeDamage(damageID did, float damage)
        {
            return -1;
        }
    }
}
