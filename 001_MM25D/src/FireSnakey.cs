/*
 * Drives a snake-like enemy made of a physics head sphere and seven trailing tail spheres, each
 * wrapped in a sprite. Init builds the damage chart, the bodies and the action patterns, then
 * registers the robot with the stage so that Activate can switch it on. Once activated, Update
 * waits a fixed delay and starts the first pattern. From then on it deals contact damage through
 * every body part and watches the head for lava contacts. On a game-tick step it advances the
 * pattern and drags each tail toward the part ahead of it, replacing a finished pattern with a
 * randomly chosen later one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BEPUphysics;
using BEPUphysics.Collidables;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.CollisionRuleManagement;
using BEPUphysics.Constraints.TwoEntity.Joints;
using BEPUphysics.Entities;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.BroadPhaseEntries;
using BEPUphysics.MathExtensions;
using BEPUphysics.NarrowPhaseSystems.Pairs;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace MM25D
{
    public partial class FireSnakey : Robot
    {
        public double DEBUG_Rotation = 0;
        public Vector3 DEBUG_MoveDir = Vector3.Zero;
        public Vector3 DEBUG_InitPos = Vector3.Zero;

        private int _currentPattern = 0;

        /// <summary>
        /// In-lava state for this update and the one before; Update compares the two to play a
        /// sound when the head enters or leaves lava.
        /// </summary>
        private bool _currentlyInLava;
        private bool _wasInLava;

        /// <summary>
        /// Running follow target for the tail chain: Update sets it to the head position, and
        /// UpdateTail replaces it with each tail's position in turn.
        /// </summary>
        private Vector3 _prevBodyPos = Vector3.Zero;
        /// <summary>
        /// Last direction a rotating Move faced; Move.Start crosses it with the new direction to
        /// pick a rotation axis, and Reset puts it back to Left.
        /// </summary>
        public Vector3 PreviousLookDir = Vector3.Left;

        /// <summary>
        /// Tail sprites in creation order; the last entry follows the head directly and each
        /// earlier entry follows the one after it.
        /// </summary>
        private List<SpriteObject> _spriteTails = new List<SpriteObject>();
        private SnakeyBuster _buster;
        public SnakeyBuster buster
        {
            get { return _buster; }
        }

        private const int _numTails = 7;
        private Vector3 _lastPos = Vector3.Zero;

        private List<FireSnakeyPattern> _actionPatterns = new List<FireSnakeyPattern>();
        private float _totalElapsed = 0;
        /// <summary>
        /// Gap a tail may keep from the part ahead of it before UpdateTail pulls it closer.
        /// </summary>
        private const float _maxDistance = 8.8f;

        /// <summary>
        /// Passed to every pattern Start; nothing here changes it from 1.
        /// </summary>
        private float _speedFactor = 1;

        private MM25DContentLibBase.SpawnableParameters_FireSnakey _parameters;
        private FireSnakeyPattern _actionPattern = null;

        private List<BallSocketJoint> _constraints2 = new List<BallSocketJoint>();

        private FireSnakey _partner;

        /// <summary>
        /// Unique names of components that Kill activates when this robot dies with no life left.
        /// </summary>
        private List<string> _triggersOnDefeat = new List<string>();

        public SpriteObject Head
        {
            get { return _sprite; }
        }

        public Vector3 Position
        {
            get { return _sprite.Body.Position; }
        }

        public FireSnakey Partner
        {
            get { return _partner; }
            set { _partner = value; }
        }

        const float _bodyPartsSpacing = 10f;
        /// <summary>
        /// Delay in milliseconds between activation and the start of the first pattern; Update
        /// counts up to it and then holds the counter at this value.
        /// </summary>
        float TIMEBEFOREACTIVATING = 2500f;
        float _elapsedTimeBeforeActivating = 0f;
        /// <summary>
        /// Set once the first pattern has been started, so the delay path never starts it again.
        /// </summary>
        bool beganPattern = false;

        #region Fire Snakey Initialization
        /// <summary>
        /// Damage ID and value used for the contact damage that Update deals through the head and
        /// every tail.
        /// </summary>
        public FireSnakey()
        {
            damageID = damageID.FIRESNAKEY;
            damageVal = 5f;
        }
        /// <summary>
        /// The parameters must be the FireSnakey subtype, since the cast throws otherwise. Bodies
        /// and patterns are both built before the robot is registered with the stage under its
        /// unique name.
        /// </summary>
        public override void Init(MM25DContentLibBase.SpawnableParametersBase parameters)
        {
            _buster = new SnakeyBuster();
            _parameters = (MM25DContentLibBase.SpawnableParameters_FireSnakey)parameters;
            _uniqueName = _parameters.UniqueName;
            damageChart.Add(damageID.MEGABUSTER, 1);
            damageChart.Add(damageID.TIMEBUSTER, 1);
            damageChart.Add(damageID.STARCRASH, 1);
            damageChart.Add(damageID.SEARCHSNAKE, 1);
            damageChart.Add(damageID.TORNADOSHOT, 1);
            damageChart.Add(damageID.SHADOWBLADE, 1);
            damageChart.Add(damageID.PHARAOHSHOTS, 1);
            damageChart.Add(damageID.PHARAOHSHOTM, 1);
            damageChart.Add(damageID.PHARAOHSHOTL, 1);
            damageChart.Add(damageID.LASERTRIDENT, 0.5f);
            SetupPhysics();
            SetupPatterns();

            StageScreen.Instance.stage.SetActivatable(this, parameters.UniqueName);
        }

        /// <summary>
        /// Builds one action pattern per Patterns entry of the parameters; the first one runs
        /// first.
        /// </summary>
        private void SetupPatterns()
        {
            foreach (MM25DContentLibBase.SpawnableParameters_FireSnakey.Pattern pattern in _parameters.Patterns)
            {
                // Each parameter action is mapped to its runtime counterpart; action kinds not
                // matched below are skipped.
                FireSnakeyPattern actions = new FireSnakeyPattern(this, pattern.Duration);
                foreach (MM25DContentLibBase.SpawnableParameters_FireSnakey.Action action in pattern.Actions)
                {
                    if (action is MM25DContentLibBase.SpawnableParameters_FireSnakey.Move)
                    {
                        MM25DContentLibBase.SpawnableParameters_FireSnakey.Move moveAct = (MM25DContentLibBase.SpawnableParameters_FireSnakey.Move)action;
                        FireSnakeyActionBase.Move m = new FireSnakeyActionBase.Move(moveAct.Position);
                        // Head rotation stays on only when the parameter asks for it; otherwise
                        // the Move resets the sprite rotation and plays Idle.
                        if (!moveAct.RotateHead)
                            m.DisableHeadRotation();
                        actions.AddAction(m);
                    }
                    else if (action is MM25DContentLibBase.SpawnableParameters_FireSnakey.Teleport)
                        actions.AddAction(new FireSnakeyActionBase.Teleport(((MM25DContentLibBase.SpawnableParameters_FireSnakey.Teleport)action).Position));
                    else if (action is MM25DContentLibBase.SpawnableParameters_FireSnakey.Wait)
                        actions.AddAction(new FireSnakeyActionBase.Wait(((MM25DContentLibBase.SpawnableParameters_FireSnakey.Wait)action).Duration));
                    else if (action is MM25DContentLibBase.SpawnableParameters_FireSnakey.Roar)
                        actions.AddAction(new FireSnakeyActionBase.Roar());
                    else if (action is MM25DContentLibBase.SpawnableParameters_FireSnakey.Spit)
                        actions.AddAction(new FireSnakeyActionBase.Spit());
                }
                _actionPatterns.Add(actions);
            }
            // Patterns must hold at least one entry, or indexing the empty list throws
            // ArgumentOutOfRangeException.
            _actionPattern = _actionPatterns[0];
        }

        private void SetupPhysics()
        {
            damageChart.Add(damageID.QUICKBOOMERANG, 0.33f);
            damageChart.Add(damageID.LAVA, 0f);
            // Starting life; Update calls Kill once it drops to zero or below.
            _life = 20f;

            //Create the tails first.
            Vector3 p = _parameters.Position;
            // All tails start stacked at the spawn point and spread out as the head moves away,
            // because each one is pulled only once it trails by more than _maxDistance.
            for (int i = 0; i < _numTails; i++)
            {
                // A Sphere built without a mass is kinematic in BEPUphysics; UpdateTail moves
                // these tails by setting Position directly.
                Sphere bodyPart = new Sphere(p, 5.5f);
                bodyPart.IsAffectedByGravity = false;
                // A zero inverse inertia tensor means infinite inertia, so contacts never spin the
                // sphere.
                bodyPart.LocalInertiaTensorInverse = new Matrix3X3();
                bodyPart.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.InvincibleEnemies;
                EntityTag tag = new EntityTag();
                tag.Owner = this;
                tag.Type = EntityTag.EntityType.EnemyRobot;
                bodyPart.Tag = tag;
                SpriteObject spriteTail = new SpriteObject(bodyPart);
                spriteTail.CenterOffsetY = -42;
                spriteTail.TextureResizeFactor = .3f;
                _spriteTails.Add(spriteTail);
                spriteTail.AnimationSet = Globals.AnimationSets["FireSnakeyTailOrange"];
                spriteTail.setAnimationSequence("Idle");
                MM25DGame.Instance.PhysicsSystem.Add(bodyPart);
                // Tail 0 gets priority 8 and tail 6 priority 2, all below the head's 9.
                spriteTail.DrawPriority = 8 - i;
            }

            //Now we create the main part of the head.
            Sphere body = new Sphere(p, 8);
            // Unlike the kinematic tails, the head is dynamic with a mass of 100000; with gravity
            // off it moves only by the velocity that Move sets.
            body.BecomeDynamic(100000f);
            body.IsAffectedByGravity = false;
            body.LocalInertiaTensorInverse = new Matrix3X3();
            EntityTag tag2 = new EntityTag();
            tag2.Owner = this;
            tag2.Type = EntityTag.EntityType.EnemyRobot;
            body.Tag = tag2;
            _sprite = new SpriteObject(body);
            _sprite.CenterOffsetY = -34f;
            _sprite.DrawPriority = 9;
            _sprite.Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NABSEnemies;
            // NoSolver keeps the collision pairs, which the lava check in Update reads, while
            // applying no contact response to the head.
            _sprite.Body.CollisionInformation.CollisionRules.Personal = CollisionRule.NoSolver;
            _sprite.TextureResizeFactor = .3f;
            _sprite.AnimationSet = Globals.AnimationSets["FireSnakeyHeadOrange"];
            _sprite.setAnimationSequence("Idle");
            MM25DGame.Instance.PhysicsSystem.Add(body);

            // Registering as a game component is what has XNA call Update each frame.
            MM25DGame.Instance.Components.Add(this);
        }

        public override void Update(GameTime gameTime)
        {
            // Nothing runs while physics is paused or before Activate has set _activated.
            if (!MM25DGame.Instance.UpdatePhysics) return;
            if (!_activated) return;

            // ElapsedGameTime.Milliseconds is the whole-millisecond part of the frame time; at 16
            // ms per frame, about 156 frames pass before the 2500 ms delay ends.
            if (_elapsedTimeBeforeActivating < TIMEBEFOREACTIVATING)
                _elapsedTimeBeforeActivating += gameTime.ElapsedGameTime.Milliseconds;
            if (_elapsedTimeBeforeActivating < TIMEBEFOREACTIVATING) return;
            if (_elapsedTimeBeforeActivating >= TIMEBEFOREACTIVATING && _actionPattern != null && !beganPattern)
            {
                _actionPattern.Start(_speedFactor);
                beganPattern = true;
            }
            // Clamps the counter so it stays at the threshold instead of growing.
            _elapsedTimeBeforeActivating = TIMEBEFOREACTIVATING;
            // Last update's lava result becomes the previous value, and the current one is rebuilt
            // from the head's pairs below.
            _wasInLava = _currentlyInLava;
            _currentlyInLava = false;

            if (_life <= 0)
                Kill();

            // Every body part, the head and all seven tails, deals this robot's contact damage.
            MakeDamage(Head.Body, damageID, damageVal);

            for (int i = 0; i < _spriteTails.Count; i++)
            {
                MakeDamage(_spriteTails[i].Body, damageID, damageVal);
            }

            foreach (CollidablePairHandler c in Head.Body.CollisionInformation.Pairs)
            {
                // Pairs that involve the player are ignored for the lava test.
                if (c.BroadPhaseOverlap.EntryA.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.Player) ||
                    c.BroadPhaseOverlap.EntryB.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.Player))
                    continue;

                // The head may be either entry of the pair, so the other side is whichever entry
                // is not the head.
                Collidable other = ((c.BroadPhaseOverlap.EntryA == Head.Body.CollisionInformation) ? c.BroadPhaseOverlap.EntryB : c.BroadPhaseOverlap.EntryA) as Collidable;
                EntityCollidable ecolToOther = other as EntityCollidable;

                if (other != null && ecolToOther != null && ecolToOther.Entity != null &&
                    ecolToOther.CollisionRules.Group == CollisionDefinitions.CollisionGroups.LavaBlock)
                {
                    if (!_currentlyInLava)
                        _currentlyInLava = true;
                }

            }

            // True on both entering and leaving lava; the sound plays only when a cube of the
            // head's size at its position touches the camera frustum.
            if ((_wasInLava && !_currentlyInLava) || (!_wasInLava && _currentlyInLava))
            {
                BoundingBox box = new BoundingBox(Head.Body.Position,
                    Head.Body.Position + new Vector3(Head.Size, Head.Size, Head.Size));
                if (MM25DGame.Instance.Camera.BoundingFrustum.Contains(box) != ContainmentType.Disjoint)
                    AudioPlayer.PlaySfx("snakey_jump");
            }

            float tElapsedUpdate = (float)gameTime.ElapsedGameTime.TotalSeconds;
            _totalElapsed += tElapsedUpdate;
            // The pattern and tail steps run only once the accumulated time exceeds GameTick and
            // the game window is active.
            if (_totalElapsed > MM25DGame.GameTick && MM25DGame.Instance.IsActive)
            {
                base.Update(gameTime);
                UpdateHead(gameTime);

                // Subtracting only this frame's seconds returns the total to its value before this
                // frame, so once the threshold has been passed, any later frame at least as long
                // passes it again.
                _totalElapsed -= tElapsedUpdate;
                // Seeds the tail chain with the head's position; the reverse loop then makes the
                // last tail follow the head and each earlier tail follow the one after it.
                _prevBodyPos = _sprite.Body.Position;
                for (int i = _spriteTails.Count - 1; i >= 0; i--)
                {
                    UpdateTail(_spriteTails[i]);
                }

                // A finished pattern is replaced by one drawn with Next(1, count), so the first
                // pattern is left out of the random picks and runs only at the start.
                if (_actionPattern.Done)
                {
                    int r = Globals.Random.Next(1, _actionPatterns.Count);
                    _currentPattern++;
                    if (_currentPattern >= _actionPatterns.Count) _currentPattern = 1;
                    _actionPattern = _actionPatterns[r];
                    _actionPattern.Start(_speedFactor);
                }
            }
        }

        private void UpdateHead(GameTime gameTime)
        {
            if (_actionPattern != null)
            {
                _actionPattern.Update(gameTime);
            }
        }

        /// <summary>
        /// Example: a tail 10 units from its target exceeds 8.8, and SmoothStep with amount 0.2
        /// weights the move by 0.2²·(3−2·0.2) = 0.104, so the tail moves about 1.04 units closer
        /// this step. A tail within 8.8 stays put. Either way, its position becomes the next tail's
        /// target.
        /// </summary>
        private void UpdateTail(SpriteObject tail)
        {
            Vector3 moveTo = _prevBodyPos - tail.Body.Position;

            if (moveTo.Length() > _maxDistance)
            {
                tail.Body.Position = Vector3.SmoothStep(tail.Body.Position, _prevBodyPos, 0.2f);
            }

            _prevBodyPos = tail.Body.Position;
        }
        /// <summary>
        /// Stacks the head and every tail on one point; Teleport uses it, and the tails trail out
        /// again as the head moves.
        /// </summary>
        public void MoveAll(Vector3 pos)
        {
            _sprite.Body.Position = pos;
            for (int i = 0; i < _spriteTails.Count; i++)
                _spriteTails[i].Body.Position = pos;
        }
        /// <summary>
        /// The hurt sound plays only for positive damage; the amount is then handled by the base
        /// class.
        /// </summary>
        public override float TakeDamage(damageID did, float damage)
        {
            if (damage > 0)
                AudioPlayer.PlaySfx("player_hurt");
            return base.TakeDamage(did, damage);
        }
        /// <summary>
        /// The explosion and its sound play on every call, but named triggers fire only when life
        /// has actually run out. Each trigger name activates the first IActivatable component whose
        /// unique name matches it, ignoring case.
        /// </summary>
        public override void Kill()
        {
            ExplosionEffect ex = new ExplosionEffect(_sprite.Body.Position, MM25D.ExplosionEffect.ExplosionType.ExplosionA, GetOrientation());
            AudioPlayer.PlaySfx("explosion_a");

            if (this.Life <= 0)
            {
                foreach (string item in _triggersOnDefeat)
                {
                    foreach (GameComponent gc in MM25DGame.Instance.Components)
                    {
                        if (gc is IActivatable)
                        {
                            IActivatable ac = (IActivatable)gc;
                            if (ac.UniqueName.ToLower() == item.ToLower())
                            {
                                ac.DoActivate(this);
                                break;
                            }
                        }
                    }
                }
            }

            Remove();
        }
        /// <summary>
        /// The tail sprites sit in this class's own list, so they are removed here after the base
        /// removal.
        /// </summary>
        public override void Remove()
        {
            base.Remove();
            foreach (BallSocketJoint j in _constraints2)
            {
                MM25DGame.Instance.PhysicsSystem.Remove(j);
            }
            for (int i = 0; i < _spriteTails.Count; i++)
                for (int f = 0; f < 4; f++)
                    _spriteTails[i].Remove();
        }
        /// <summary>
        /// Restores the head's unrotated sprite and the Left look direction that the next rotating
        /// Move crosses with its own direction.
        /// </summary>
        public void Reset()
        {
            Head.SpriteRotation = Matrix.Identity;
            PreviousLookDir = Vector3.Left;
        }
        /// <summary>
        /// Setting _activated lets Update begin counting the start delay.
        /// </summary>
        public override void Activate(object sender)
        {
            base.Activate(sender);
            _activated = true;
        }
        #endregion
    }
}
