/*
 * Bat enemy run as a three-state machine in Update. It stays IDLE until activated, then CHASING
 * steers straight at the closest player for CHASINGTIME. GOINGUP then flies back to the spawn
 * point, and it returns to IDLE on arrival. Movement sets the linear velocity directly on a
 * gravity-free 8-unit box, and a point-on-plane joint holds the box on the constant-Z plane
 * through the spawn point.
 */
using System;
using Microsoft.Xna.Framework;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.Constraints.TwoEntity.Joints;

namespace MM25D
{
    /// <summary>
    /// Bat enemy: hangs still until a player comes close, flies at the closest player for a
    /// while, then goes back up to where it hung and waits again.
    /// </summary>
    public class Battonton : Robot
    {
        private BattontonState _state = BattontonState.IDLE;
        private Box _body;
        private Vector3 _originalPos;
        private float _elapsedTime;
        private float CHASINGSPEED = 50;
        /// <summary>
        /// Milliseconds of chasing before it goes back up.
        /// </summary>
        private float CHASINGTIME = 3000;
        private float PLAYERDISTANCE = 80;

        public Battonton()
            : base()
        {
            _className = "Battonton";
            _life = 2;
            this.damageID = damageID.BATTONTON;
            this.damageVal = 3;
        }

        public override void Init(MM25DContentLibBase.SpawnableParametersBase parameters)
        {
            distanceActivate = PLAYERDISTANCE;
            _body = new Box(parameters.Position, 8, 8, 8);
            _body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NABSEnemies;
            _body.IsAffectedByGravity = false;
            EntityTag e = new EntityTag();
            e.Owner = this;
            _body.Tag = e;
            UniqueName = parameters.UniqueName;
            _originalPos = parameters.Position;
            _sprite = new SpriteObject(_body);
            _sprite.TextureResizeFactor = 300f / 1000;
            _sprite.AnimationSet = Globals.AnimationSets[_className];
            _sprite.Size = 5;
            _sprite.setAnimationSequence("Idle", false, 0, 0, -1, true);
            // With no second entity, the joint fixes the body to the plane through its spawn
            // position with normal +Z.
            popjZ = new PointOnPlaneJoint(_body, null, _body.Position, new Vector3(0, 0, 1), _body.Position);
            MM25DGame.Instance.PhysicsSystem.Add(popjZ);
            if (parameters.XAxisBounded)
                SetAxis(Orientation.DEPTH);
            MM25DGame.Instance.PhysicsSystem.Add(_body);
            MM25DGame.Instance.Components.Add(this);
        }

        public override void Update(GameTime gameTime)
        {
            Activate(null);
            base.Update(gameTime);
            // While idle and not activated, no time accumulates and MakeDamage is skipped.
            if (!_activated && _state == BattontonState.IDLE)
                return;
            // Milliseconds is the whole-millisecond component, so a 16.67 ms frame adds 16. At
            // that rate, 3000 ms of chasing takes about 188 frames.
            _elapsedTime += gameTime.ElapsedGameTime.Milliseconds;
            switch (_state)
            {
                // The bat only starts chasing here, with the timer reset. It does not move on this
                // frame.
                case BattontonState.IDLE:
                    _state = BattontonState.CHASING;
                    _elapsedTime = 0;
                    _sprite.setAnimationSequence("Fly", false, 0, 0, -1, true);
                    break;
                case BattontonState.CHASING:
                    Vector3 toPlayer = ClosestPlayer().Robot.Sprite.Body.Position - _body.Position;
                    // A zero vector is left unnormalised, so the bat stops instead of getting a
                    // NaN velocity.
                    if (toPlayer != Vector3.Zero)
                        toPlayer.Normalize();
                    _body.LinearVelocity = toPlayer * CHASINGSPEED * Globals.speedPlayer;
                    if (_elapsedTime >= CHASINGTIME)
                        _state = BattontonState.GOINGUP;
                    break;
                case BattontonState.GOINGUP:
                    Vector3 toHome = _originalPos - _body.Position;
                    // The bat counts as home within 2 units. Arriving stops it, and if it is still
                    // activated on the next frame it chases again at once.
                    if (toHome.Length() < 2)
                    {
                        _body.LinearVelocity = Vector3.Zero;
                        _state = BattontonState.IDLE;
                        _sprite.setAnimationSequence("Idle", false, 0, 0, -1, true);
                        break;
                    }
                    toHome.Normalize();
                    _body.LinearVelocity = toHome * CHASINGSPEED * Globals.speedPlayer;
                    break;
            }
            MakeDamage();
        }
    }
}
