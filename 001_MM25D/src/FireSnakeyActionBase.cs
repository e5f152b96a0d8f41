/*
 * Defines the steps that a FireSnakey pattern runs: a base class with Start, Update and End hooks
 * and a Done flag, plus nested Move, Teleport, Wait, Roar and Spit actions. Each action reaches
 * the snakey through the field set by SetSnakey, which must be set before Start. Move and Wait
 * count elapsed seconds up to a duration, while Teleport, Roar and Spit finish in their first
 * update that runs with physics. Every Update override returns early while
 * MM25DGame.Instance.UpdatePhysics is false, so paused actions neither advance nor finish.
 */
using Microsoft.Xna.Framework;
using System;

namespace MM25D
{
    public class FireSnakeyActionBase
    {
        protected FireSnakey _snakey;
        /// <summary>
        /// Set by a subclass once the action has finished; Start clears it.
        /// </summary>
        protected bool _done;

        public bool Done
        {
            get
            {
                return _done;
            }
        }

        /// <summary>
        /// Seconds for the timed actions; -1 marks both as unset until Start zeroes _elapsed and a
        /// subclass assigns _duration.
        /// </summary>
        protected float _duration = -1;
        protected float _elapsed = -1;

        public FireSnakeyActionBase()
        {
            return;
        }

        /// <summary>
        /// Must be called before Start or Update, since every action reads the head through this
        /// field.
        /// </summary>
        public void SetSnakey(FireSnakey snakey) 
        {
            _snakey = snakey;
        }

        public virtual void Start()
        {
            _elapsed = 0;
            _done = false;
        }

        public virtual void Update(GameTime gameTime)
        {
            return;
        }

        public virtual void End()
        {
            return;
        }

        #region Actions
        /// <summary>
        /// Moves the head at a constant velocity in one direction for a duration, while stepping
        /// the head sprite's tilt toward an angle derived from that direction.
        /// </summary>
        public class Move : FireSnakeyActionBase
        {
            private Vector3 _moveTo = Vector3.Zero;
            public Vector3 GetMoveTo
            {
                get 
                {
                    return _moveTo;
                }
            }
            private Vector3 _moveDir = Vector3.Zero;
            private Vector3 _moveDirAndSpeed = Vector3.Zero;
            private Vector3 _startPos = Vector3.Zero;
            private Vector3 _axisToRotate = Vector3.Zero;

            private bool _disableHeadRotation;

            private bool _overrideMirrorHz;
            private bool _mirrorHz;

            private double _speed;
            /// <summary>
            /// Target tilt in radians for the head sprite; Update steps the shown rotation toward
            /// it by 0.1 rad per update and then restores this target.
            /// </summary>
            private double _restRotation;

            public Move(Vector3 moveTo)
            {
                // _moveTo keeps the vector as given, while _moveDir becomes its unit-length copy.
                _moveTo = _moveDir = moveTo;
                _moveDir.Normalize();
            }

            public void DisableHeadRotation()
            {
                _disableHeadRotation = true;
            }

            /// <summary>
            /// Speed scales the unit direction into the velocity set in Start; duration is compared
            /// with elapsed seconds in Update.
            /// </summary>
            public void Init(float speed, float duration)
            {
                _speed = speed;
                _duration = duration;
            }

            public override void Start()
            {
                base.Start();

                _restRotation = 0;

                _startPos = _snakey.Head.Body.Position;

                // Facing follows the horizontal sign: moving right mirrors the sprite, moving left
                // unmirrors it, and a purely vertical move keeps the current facing.
                if (_moveDir.X > 0)
                {
                    _snakey.Head.MirrorHz = true;
                }
                else if (_moveDir.X < 0)
                {
                    _snakey.Head.MirrorHz = false;
                }

                if (!_disableHeadRotation)
                {
                    if (_moveDir.X != 0)
                    {
                        // Tilt from the slope, measured against |X| so that left and right moves
                        // give the same angle; for direction (1, 1)/√2 this is −atan(1) ≈ −0.785
                        // rad (−45°), and upward moves give negative targets.
                        _restRotation = -Math.Atan(_moveDir.Y / Math.Abs(_moveDir.X));
                        if (_restRotation < -MathHelper.ToRadians(90))
                            _restRotation += MathHelper.ToRadians(90);
                    }
                    else
                        _restRotation = 0;

                    _axisToRotate = Vector3.Zero;
                    // Vertical moves take +Z or −Z by vertical sign and facing; other moves cross
                    // the previous look direction with the new one, which gives zero when the two
                    // are parallel, as Left followed by Right does.
                    if (_moveDir.X == 0)
                    {
                        if (_moveDir.Y > 0)
                            if (_snakey.Head.MirrorHz) _axisToRotate = new Vector3(0, 0, 1);
                            else _axisToRotate = new Vector3(0, 0, -1);
                        if (_moveDir.Y < 0)
                            if (_snakey.Head.MirrorHz) _axisToRotate = new Vector3(0, 0, -1);
                            else _axisToRotate = new Vector3(0, 0, 1);
                    }
                    else
                        _axisToRotate = Vector3.Cross(_snakey.PreviousLookDir, _moveDir);

                    // A zero axis cannot be normalized, so normalization is skipped for it.
                    if (_axisToRotate.Length() != 0)
                        _axisToRotate.Normalize();
                    else if ((float)_restRotation == MathHelper.ToRadians(90))
                        _restRotation = 0;

                    // A playing Roar is not cut off; Dash is queued to follow it.
                    if (!_snakey.Head.GetAnimSequence().Equals("Roar"))
                        _snakey.Head.setAnimationSequence("Dash");
                    else
                        _snakey.Head.setNextAnimationSequence("Dash");

                    _snakey.PreviousLookDir = _moveDir;
                }
                else
                {
                    // With rotation disabled, the sprite snaps back to unrotated and plays Idle,
                    // again queued after any Roar.
                    _snakey.Head.SpriteRotation = Matrix.Identity;
                    if (!_snakey.Head.GetAnimSequence().Equals("Roar"))
                        _snakey.Head.setAnimationSequence("Idle");
                    else
                        _snakey.Head.setNextAnimationSequence("Idle");
                }

                if (_overrideMirrorHz)
                    _snakey.Head.MirrorHz = _mirrorHz;

                _moveDirAndSpeed = _moveDir * (float)_speed;
                // The velocity is set once here and reapplied on every Update.
                _snakey.Head.Body.LinearVelocity = (_moveDirAndSpeed);
            }

            public override void Update(GameTime gameTime)
            {
                base.Update(gameTime);

                if (!MM25DGame.Instance.UpdatePhysics) return;

                _snakey.Head.Body.LinearVelocity = (_moveDirAndSpeed);

                // The sprite is always turned about Z here, whatever axis Start computed.
                _axisToRotate = Vector3.UnitZ;
                // For a non-zero target, the current angle, read from Head.Rotation in degrees,
                // moves 0.1 rad toward the target and stops at it. For a −0.785 target starting
                // from 0, the updates give −0.1, −0.2, … −0.7, then −0.785 on the eighth.
                if (_restRotation > 0)
                {
                    double resTemp = _restRotation;
                    _restRotation = 0.1f + MathHelper.ToRadians(_snakey.Head.Rotation);
                    if (_restRotation > resTemp)
                        _restRotation = resTemp;

                    Matrix rotMat = Matrix.CreateFromAxisAngle(_axisToRotate, (float)_restRotation);
                    _snakey.Head.SpriteRotation = rotMat;
                    _snakey.Head.Rotation = MathHelper.ToDegrees((float)_restRotation);
                    // Restores the target, since _restRotation was reused to hold the shown angle.
                    _restRotation = resTemp;
                }
                else if (_restRotation < 0)
                {
                    double resTemp = _restRotation;
                    _restRotation = -0.1f + MathHelper.ToRadians(_snakey.Head.Rotation);
                    if (_restRotation < resTemp)
                        _restRotation = resTemp;

                    Matrix rotMat = Matrix.CreateFromAxisAngle(_axisToRotate, (float)_restRotation);
                    _snakey.Head.SpriteRotation = rotMat;
                    _snakey.Head.Rotation = MathHelper.ToDegrees((float)_restRotation);
                    _restRotation = resTemp;
                }
                else
                {
                    // A zero target comes from a purely vertical or horizontal move or from
                    // disabled rotation; the angle is then stepped from the velocity instead.
                    // Moving up tilts 0.1 rad per update down to −90°, about 16 updates from 0;
                    // moving down tilts up to +90°; moving left eases a positive angle down to 0.
                    double resTemp = _restRotation;
                    if (_disableHeadRotation)
                    {
                        _restRotation = 0;
                    }
                    else
                    {
                        if (_moveDirAndSpeed.Y > 0)
                        {
                            _restRotation = -0.1f + MathHelper.ToRadians(_snakey.Head.Rotation);
                            if (_restRotation < -MathHelper.ToRadians(90))
                                _restRotation = -MathHelper.ToRadians(90);
                        }
                        else if (_moveDirAndSpeed.Y < 0)
                        {
                            _restRotation = 0.1f + MathHelper.ToRadians(_snakey.Head.Rotation);
                            if (_restRotation > MathHelper.ToRadians(90))
                                _restRotation = MathHelper.ToRadians(90);
                        }
                        else if (_moveDirAndSpeed.X < 0)
                        {
                            _restRotation = -0.1f + MathHelper.ToRadians(_snakey.Head.Rotation);
                            if (_restRotation < MathHelper.ToRadians(0))
                                _restRotation = MathHelper.ToRadians(0);
                        }
                        else
                        {
                            if (_snakey.Head.Rotation > 0)
                            {
                                _restRotation = -0.1f + MathHelper.ToRadians(_snakey.Head.Rotation);
                                if (_restRotation < MathHelper.ToRadians(0))
                                    _restRotation = MathHelper.ToRadians(0);
                            }
                            if (_snakey.Head.Rotation < 0)
                            {
                                _restRotation = 0.1f - MathHelper.ToRadians(_snakey.Head.Rotation);
                                if (_restRotation > MathHelper.ToRadians(0))
                                    _restRotation = MathHelper.ToRadians(0);
                            }
                        }
                    }

                    Matrix rotMat = Matrix.CreateFromAxisAngle(_axisToRotate, (float)_restRotation);
                    _snakey.Head.SpriteRotation = rotMat;
                    _snakey.Head.Rotation = MathHelper.ToDegrees((float)_restRotation);
                    _restRotation = resTemp;
                }

                // Done is raised once the accumulated seconds reach the duration; with a duration
                // of zero or less this happens on the first update.
                _elapsed += (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (_elapsed >= _duration)
                    _done = true;
            }

            public override void End()
            {
                base.End();
                // Stops the head so it does not keep drifting at the Move velocity.
                _snakey.Head.Body.LinearVelocity = Vector3.Zero;
            }
        }

        /// <summary>
        /// Moves the head and every tail to one point in a single update.
        /// </summary>
        public class Teleport : FireSnakeyActionBase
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
                if (!MM25DGame.Instance.UpdatePhysics) return;
                // Runs on the first update with physics enabled, so the action finishes after one
                // step.
                _snakey.MoveAll(_teleportTo);
                _done = true;
            }

            public override void End()
            {
                base.End();
            }
        }

        /// <summary>
        /// Holds the current state for a duration in seconds; nothing on the snakey changes.
        /// </summary>
        public class Wait : FireSnakeyActionBase
        {
            public float GetWaitTime
            {
                get
                {
                    return _duration;
                }
            }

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
                if (!MM25DGame.Instance.UpdatePhysics) return;
                // Seconds are added only while physics runs, so paused time does not count toward
                // the wait.
                _elapsed += (float)gameTime.ElapsedGameTime.TotalSeconds;

                if (_elapsed >= _duration)
                    _done = true;
            }

            public override void End()
            {
                base.End();
            }
        }

        /// <summary>
        /// Start switches the head to the Roar animation, and Update plays the roar sound once and
        /// finishes while the animation keeps running, which is why Move queues its next animation
        /// behind Roar.
        /// </summary>
        public class Roar : FireSnakeyActionBase
        {
            public Roar()
            {
            }
            public override void Start()
            {
                base.Start();
                _snakey.Head.setAnimationSequence("Roar");
            }

            public override void Update(GameTime gameTime)
            {
                base.Update(gameTime);
                if (!MM25DGame.Instance.UpdatePhysics) return;
                AudioPlayer.PlaySfx("snakey_roar");
                _done = true;
            }

            public override void End()
            {
                base.End();
            }
        }

        public class Spit : FireSnakeyActionBase
        {
            public Spit()
            {
            }
            public override void Start()
            {
                base.Start();
                // Spitting reuses the Roar animation; the spit sound plays at Start, before any
                // shot is fired.
                _snakey.Head.setAnimationSequence("Roar");
                AudioPlayer.PlaySfx("fire_spit_c");
            }

            public override void Update(GameTime gameTime)
            {
                base.Update(gameTime);
                if (!MM25DGame.Instance.UpdatePhysics) return;

                // Fires three shots from the head, each with Y = −1 and X of 0.2, 0.8 and 1.4
                // toward the facing side: mirrored, which Move sets when moving right, gives
                // positive X. These direction vectors point about 11°, 39° and 54° away from
                // straight down.
                _snakey.buster.Shoot(_snakey.Head.Body.Position, new Vector3((_snakey.Head.MirrorHz) ? 0.2f : -0.2f, -1f, 0f));
                _snakey.buster.Shoot(_snakey.Head.Body.Position, new Vector3((_snakey.Head.MirrorHz) ? 0.8f : -0.8f, -1f, 0f));
                _snakey.buster.Shoot(_snakey.Head.Body.Position, new Vector3((_snakey.Head.MirrorHz) ? 1.4f : -1.4f, -1f, 0f));

                _done = true;
            }

            public override void End()
            {
                base.End();
            }
        }
        #endregion
    }
}
