// Stand-in for the outside video-decoder plug-in, which cannot be had here: no decoder is available,
// so video textures get no frame thumbnails.
using Daldarix.Common.Interfaces;
using Daldarix.Exchange.FFmpeg;

namespace Daldarix.UDrive.DrawingEngine
{
    public class VideoDecoderPluginManager : IMiscPluginManager<IFFmpegDecoder>
    {
        public bool IsPluginAvailable => false;

        public IFFmpegDecoder Plugin => null;
    }
}
