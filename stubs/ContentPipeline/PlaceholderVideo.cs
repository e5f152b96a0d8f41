// Stands in for XNA's video importer, processor and writer (MonoGame 3.8.3 DesktopGL plays no video):
// a .video text file holds a clip's duration in seconds; it is written for the game's stand-in
// Microsoft.Xna.Framework.Media.Video (stubs/Video), read by its VideoReader in the game assembly MM25D.
using System;
using System.Globalization;
using System.IO;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Serialization.Compiler;

namespace MM25D.ContentPipeline
{
    public class PlaceholderVideoContent
    {
        public TimeSpan Duration { get; set; }
    }

    [ContentImporter(".video", DisplayName = "Placeholder Video Importer - MM25D", DefaultProcessor = "PassThroughProcessor")]
    public class PlaceholderVideoImporter : ContentImporter<PlaceholderVideoContent>
    {
        public override PlaceholderVideoContent Import(string filename, ContentImporterContext context)
        {
            double seconds;
            if (!double.TryParse(File.ReadAllText(filename).Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out seconds) || seconds < 0)
            {
                throw new InvalidContentException("A .video file holds the clip's duration in seconds.", new ContentIdentity(filename));
            }
            return new PlaceholderVideoContent { Duration = TimeSpan.FromSeconds(seconds) };
        }
    }

    [ContentTypeWriter]
    public class PlaceholderVideoWriter : ContentTypeWriter<PlaceholderVideoContent>
    {
        protected override void Write(ContentWriter output, PlaceholderVideoContent value)
        {
            output.Write(value.Duration.Ticks);
        }

        public override string GetRuntimeReader(TargetPlatform targetPlatform)
        {
            return "Microsoft.Xna.Framework.Content.VideoReader, MM25D";
        }

        public override string GetRuntimeType(TargetPlatform targetPlatform)
        {
            return "Microsoft.Xna.Framework.Media.Video, MM25D";
        }
    }
}
