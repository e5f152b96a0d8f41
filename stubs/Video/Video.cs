// Stands in for MonoGame's Microsoft.Xna.Framework.Media.Video, which throws on DesktopGL 3.8.3:
// a placeholder clip that has only a duration. Compiled into the game, where it takes the place of
// MonoGame's type (CS0436).
using System;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Media
{
    public sealed class Video
    {
        internal Video(GraphicsDevice graphicsDevice, TimeSpan duration)
        {
            GraphicsDevice = graphicsDevice;
            Duration = duration;
        }

        public TimeSpan Duration { get; private set; }

        internal GraphicsDevice GraphicsDevice { get; private set; }
    }
}
