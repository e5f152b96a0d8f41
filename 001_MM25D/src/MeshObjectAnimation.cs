/*
 * Tracks a frame index in a texture strip. Update advances it by elapsed seconds scaled by
 * Globals.speedPlayer, and TextureOffset turns the frame into a fraction of the strip. The state
 * decides whether time advances the frame; the loop flag decides whether it wraps or stops at the
 * last frame.
 */
using System;
using BEPUphysics.Entities;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace MM25D
{
    public class MeshObjectAnimation
    {
        public enum State : int
        {
            Playing,
            Paused,
            Finished
        }

        private String _textureName;
        private int _frame = 0;
        private double _totalElapsed = 0;

        private int _numFrames = 1;
        private int _numFramesTotal = 1;
        private double _timePerFrame = (1.0 / 8.0); // 8 frames per second

        private bool _loop = true;
        private bool _invalid = false;

        private State _state = State.Playing;

        public float additionalTextureOffset = 0.0f;

        public bool PhysicsDependent = false;

        public State CurrentState
        {
            get { return _state; }
            set { _state = value; }
        }

        public int CurrentFrame
        {
            get { return _frame; }
            set { _frame = value; }
        }

        /// <summary>
        /// numFramesTotal is raised to at least numFrames, so the played frames fit in the strip.
        /// Example: 4 frames in a strip of 8 give offsets from 0 to 3/8 = 0.375.
        /// </summary>
        public void Init(String texturename, int numFrames, int numFramesTotal, double timePerFrame)
        {
            _textureName = texturename;
            _numFrames = numFrames;
            _numFramesTotal = numFramesTotal;
            if (_numFramesTotal < _numFrames)
            {
                _numFramesTotal = numFrames;
            }
            _timePerFrame = timePerFrame;
        }

        public String TextureName
        {
            get { return _textureName; }
            set { _textureName = value; }
        }

        public bool Invalid
        {
            get
            {
                return _invalid;
            }
            set
            {
                _invalid = value;
            }
        }

        public float TextureOffset
        {
            get
            {
                return (1.0f / _numFramesTotal) * _frame;
            }
        }

        public void Update(GameTime gameTime)
        {
            // With PhysicsDependent set, both time and frame freeze while the game is not updating
            // physics.
            if (PhysicsDependent && !MM25DGame.Instance.UpdatePhysics)
            {
                return;
            }

            _totalElapsed += gameTime.ElapsedGameTime.TotalSeconds * Globals.speedPlayer;

            // At most one frame advances per call. Time still drains while paused or finished, one
            // frame's worth per call.
            if (_totalElapsed > _timePerFrame)
            {
                _totalElapsed -= _timePerFrame;

                if (_state != State.Playing)
                {
                    return;
                }

                _frame += 1;

                // Example with 4 frames: looping goes from 3 back to 0; without looping it stays
                // on 3 and becomes Finished.
                if (!_loop && _frame >= _numFrames)
                {
                    _frame = _numFrames - 1;
                    _state = State.Finished;
                }
                else
                {
                    _frame = (short)(_frame % (_numFrames));
                }
            }
        }

        public void Play()
        {
            _state = State.Playing;
        }

        public bool IsPlaying()
        {
            return _state == State.Playing;
        }

        public void Pause()
        {
            _state = State.Paused;
        }

        /// <summary>
        /// Leaves the state Paused, not Finished, with the frame and elapsed time reset.
        /// </summary>
        public void Stop()
        {
            _frame = 0;
            _totalElapsed = 0;
            _state = State.Paused;
        }

        /// <summary>
        /// No range check; the next looping advance wraps an out-of-range frame by modulo.
        /// </summary>
        public void Seek(int frame)
        {
            _frame = frame;
        }

        public void Loop(bool loop)
        {
            _loop = loop;
        }
    }
}
