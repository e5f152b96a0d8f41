/*
 * Implements a dormant enemy that wakes when players stay idle while it is visible. While its
 * sprite is on screen, Update counts the time the watched player is idle. After 2100 ms it plays
 * the awaken animation and sound, and about 1500 ms later it rises at 100 units per second. Once
 * it has risen out of view it removes itself and shows achievement notification 3.
 */
using BEPUphysics;
using BEPUphysics.Entities;
using BEPUphysics.Entities.Prefabs;
using Microsoft.Xna.Framework;
using BEPUphysics.BroadPhaseEntries;
using BEPUphysics.Constraints.TwoEntity.Joints;
using MM25D;
using static MM25D.CollisionDefinitions;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using MM25DContentLibBase;
namespace MM25D
{
    public class Phanto : Robot
    {

        /// <summary>
        /// Milliseconds of idling needed to wake it; after waking, _elapsed is reused to time the
        /// delay before rising.
        /// </summary>
        float IdleTime = 2100;
        float _elapsed;

        bool activated;

        Box _body;

        SpawnableParameters_Default _parameters;

        public Phanto()
            : base()
        {
            _className = "Phanto";
            _life = 30;
        }



        public override void Init(SpawnableParametersBase parameters)
        {
            _parameters = parameters as SpawnableParameters_Default;
            _body = new Box(parameters.Position, 10, 2, 10);

            UniqueName = parameters.UniqueName;

            _body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.Bubble;
            MM25DGame.Instance.PhysicsSystem.Add(this._body);
            
            _sprite = new SpriteObject(this._body);
            _sprite.CenterOffsetY = -20;
            _sprite.TextureResizeFactor = 0.3f;
            _sprite.AnimationSet = Globals.AnimationSets[_className];
            _sprite.setAnimationSequence("Idle");

            popjZ = new PointOnPlaneJoint(_body, null, _body.Position, new Vector3(0, 0, 1), this._body.Position);
            MM25DGame.Instance.PhysicsSystem.Add(this.popjZ);
            this.SetAxis(Orientation.DEPTH);
            this.setInvertMovement(parameters.inverted);

            EntityTag tag = new EntityTag();
            tag.Owner = this;
            this._body.Tag = tag;

            MM25DGame.Instance.Components.Add(this);
        }

        public override void Update(GameTime gameTime)
        {
            // The axis is forced to DEPTH each frame before the base update, and the offset set
            // afterwards replaces the -20 from Init with -28.
            SetAxis(Orientation.DEPTH);
            base.Update(gameTime);
            _sprite.CenterOffsetY = -28;
            bool self = false;
            if (_sprite.OnScreen())
            {
                if (!activated)
                {
                    // Player robots are read as ProtoMan. When player 0 is idle, the frame's time
                    // counts and player 1 is not checked.
                    if ((MM25DGame.Instance.Players[0].Robot as ProtoMan).State == EnemyStates.Idle)
                    {
                        _elapsed += gameTime.ElapsedGameTime.Milliseconds;
                        self = true;
                    }
                    // In multiplayer, a non-idle player 0 hands the decision to player 1: idle
                    // adds time, anything else resets the count to 0. In single player, a non-idle
                    // player 0 leaves the count unchanged, and while off screen the count is
                    // frozen.
                    if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER)
                    {
                        if (!self)
                        {
                            if ((MM25DGame.Instance.Players[1].Robot as ProtoMan).State == EnemyStates.Idle)
                            {
                                _elapsed += gameTime.ElapsedGameTime.Milliseconds;
                            }
                            else
                                _elapsed = 0;
                        }
                    }
                }
            }
            
            // Example with 16 ms frames: 132 idle frames give 2112 ms and wake it. After waking,
            // the count keeps running, so it is reset here each time it reaches 2100, and the
            // rising branch below runs only while it lies between 1500 and 2100; activated stops
            // the sound from repeating.
            if (_elapsed >= IdleTime)
            {
                if (!activated)
                {
                    activated = true;
                    _sprite.setAnimationSequence("Awaken");
                    AudioPlayer.PlaySfx("phanto");
                }
                _elapsed = 0;
            }
            if (activated)
            {
                _elapsed += gameTime.ElapsedGameTime.Milliseconds;
                // The upward velocity and Idle animation are set on every frame in this window;
                // removal and the notification happen on the first such frame with the sprite off
                // screen.
                if (_elapsed >= 1500)
                {
                    _body.LinearVelocity = Vector3.Up * 100;
                    _sprite.setAnimationSequence("Idle");
                    if (!_sprite.OnScreen())
                    {
                        Remove();
                        AchievementNotification.ShowNotification(3);
                    }
                }
            }
        }
        public override void Kill()
        {
            // A random power-up is dropped at the body's position before the base kill.
            PowerUp.BasicRandomDrop(_body.Position,_sprite.RotateZ);
            base.Kill();
        }
    }
}
