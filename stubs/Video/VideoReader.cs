// Stands in for MonoGame's VideoReader: reads the placeholder clips that stubs/ContentPipeline's
// PlaceholderVideoWriter names ("Microsoft.Xna.Framework.Content.VideoReader, MM25D") into the
// stand-in Video.
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;

namespace Microsoft.Xna.Framework.Content
{
    public sealed class VideoReader : ContentTypeReader<Video>
    {
        protected override Video Read(ContentReader input, Video existingInstance)
        {
            IGraphicsDeviceService graphics = (IGraphicsDeviceService)input.ContentManager.ServiceProvider.GetService(typeof(IGraphicsDeviceService));
            return new Video(graphics.GraphicsDevice, TimeSpan.FromTicks(input.ReadInt64()));
        }
    }
}
