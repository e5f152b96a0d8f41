/*
 * Defines the steps that a MegaSnakeyPattern runs in order on a MegaSnakey. Each step receives the
 * snakey through SetSnakey; Start then resets its elapsed time and done flag, Update is called
 * every frame until Done is true, and End runs before the next step. The subclass Updates return
 * early while physics is paused, so no step advances then. Teleport moves the snakey on its first
 * active frame, Wait counts seconds, Roar plays a sound once, and Move sets the snakey's direction
 * in Start.
 */
using System;
using Microsoft.Xna.Framework;
using BEPUphysics.BroadPhaseEntries;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.CollisionTests;
using BEPUphysics.NarrowPhaseSystems.Pairs;
using BEPUphysics.Constraints.TwoEntity.Joints;
using BEPUphysics.Entities;
using BEPUphysics.Entities.Prefabs;

namespace MM25D
{
    public class MegaSnakeyActionBase
    {
        /// <summary>
        /// Set by the pattern before Start; the subclasses use it in Start and Update.
        /// </summary>
        protected MegaSnakey _snakey;
        protected float _duration = -1.0f;
        /// <summary>
        /// Stays at -1 until Start sets it to zero.
        /// </summary>
        protected float _elapsed = -1.0f;
        protected bool _done;

        public void SetSnakey(MegaSnakey sn)
        {
            _snakey = sn;
        }

        public bool Done
        {
            get { return _done; }
        }

        public MegaSnakeyActionBase()
        { }


        /// <summary>
        /// Resetting here lets the same instance run again each time the pattern restarts.
        /// </summary>
        public virtual void Start()
        {
            _elapsed = 0f;
            _done = false;
        }

        public virtual void Update(GameTime gameTime)
        {
           
        }

        public virtual void End()
        {

        }







        public class Move : MegaSnakeyActionBase
        {
            public Vector3 GetMoveTo { get { return _moveTo; } }
            public Vector3 GetDir { get { return _moveDir; } }
            private Vector3 _moveTo = Vector3.Zero;
            private Vector3 _moveDir = Vector3.Zero;
            private Vector3 _moveDirAndSpeed = Vector3.Zero;
            private Vector3 _startPos = Vector3.Zero;
            private double _speed;

            public Move(Vector3 moveDir)
            {
                _moveDir = moveDir;
                // Normalized so that only the direction is kept; a zero vector gives NaN
                // components.
                _moveDir.Normalize();
            }

            /// <summary>
            /// Stores the speed and target; the target can be read through GetMoveTo.
            /// </summary>
            public void Init(float speed, Vector3 targetPos)
            {
                _speed = speed;
                _moveTo = targetPos;
            }

            public override void Start()
            {
                base.Start();

                _snakey.SetDirection(_moveDir);
            }

            public override void Update(GameTime gameTime)
            {
                base.Update(gameTime);
                

                if (!MM25DGame.Instance.UpdatePhysics)
                {
                    return;
                }

            }

            public override void End()
            {
                base.End();
            }


        }

        public class Teleport : MegaSnakeyActionBase
        {
            private Vector3 _teleportTo = Vector3.Zero;

            public Teleport(Vector3 teleportTo)
            {
                _teleportTo = teleportTo;
            }

            public override void Start()
            {
                base.Start();
            }

            public override void Update(GameTime gameTime)
            {
                base.Update(gameTime);
                if (!MM25DGame.Instance.UpdatePhysics)
                {
                    return;
                }

                // Done on the first frame physics runs, so the pattern moves on within the same
                // Update.
                _snakey.MoveAll(_teleportTo);
                _done = true;
            }

            public override void End()
            {
                base.End();
            }
        }

        public class Wait : MegaSnakeyActionBase
        {
            public float GetWaitTime { get { return _duration; } }

            public Wait(float duration)
            {
                _duration = duration;
            }

            public override void Start()
            {
                base.Start();
            }

            public override void Update(GameTime gameTime)
            {
                base.Update(gameTime);
                if (!MM25DGame.Instance.UpdatePhysics)
                {
                    return;
                }

                _elapsed += (float)gameTime.ElapsedGameTime.TotalSeconds;

                // A 2-second wait at 60 frames per second finishes after about 120 unpaused
                // frames.
                if (_elapsed >= _duration)
                {
                    _done = true;
                }
            }

            public override void End()
            {
                base.End();
                
            }
        }

        public class Roar : MegaSnakeyActionBase
        {
            public Roar()
            {

            }

            public override void Start()
            {
                base.Start();
            

            }

            public override void Update(GameTime gameTime)
            {
                base.Update(gameTime);

                if (!MM25DGame.Instance.UpdatePhysics)
                {
                    return;
                }
                // Done is set on the same frame, so the roar plays once per Start.
                AudioPlayer.PlaySfx("snakey_roar");


                _done = true;
                

            }

            public override void End()
            {
                base.End();
            }


        }





    }
}
