// Stands in for MonoGame's Microsoft.Xna.Framework.Media.VideoPlayer, which throws on DesktopGL 3.8.3:
// it plays a placeholder Video in real time, showing a black frame, and stops at the clip's end.
// Compiled into the game, where it takes the place of MonoGame's type (CS0436).
using System;
using System.Diagnostics;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Media
{
    public sealed class VideoPlayer : IDisposable
    {
        private readonly Stopwatch _clock = new Stopwatch();
        private Video _video;
        private Texture2D _frame;
        private MediaState _state = MediaState.Stopped;

        public bool IsLooped { get; set; }

        public float Volume { get; set; } = 1f;

        public MediaState State
        {
            get
            {
                Advance();
                return _state;
            }
        }

        public TimeSpan PlayPosition
        {
            get
            {
                Advance();
                return _clock.Elapsed;
            }
        }

        public void Play(Video video)
        {
            _video = video;
            _clock.Restart();
            _state = MediaState.Playing;
        }

        public void Stop()
        {
            _clock.Reset();
            _state = MediaState.Stopped;
        }

        public Texture2D GetTexture()
        {
            if (_video == null)
            {
                throw new InvalidOperationException("No video has been played.");
            }
            if (_frame == null)
            {
                _frame = new Texture2D(_video.GraphicsDevice, 1, 1);
                _frame.SetData(new[] { Color.Black });
            }
            return _frame;
        }

        public void Dispose()
        {
            Stop();
            _frame?.Dispose();
            _frame = null;
        }

        // A looped clip starts over at its end; any other stops there.
        private void Advance()
        {
            if (_state != MediaState.Playing || _clock.Elapsed < _video.Duration)
            {
                return;
            }
            if (IsLooped && _video.Duration > TimeSpan.Zero)
            {
                _clock.Restart();
            }
            else
            {
                Stop();
            }
        }
    }
}
