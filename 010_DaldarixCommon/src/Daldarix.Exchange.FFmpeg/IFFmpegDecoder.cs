namespace Daldarix.Exchange.FFmpeg
{
    /// <summary>
    /// The video decoder plug-in.
    /// </summary>
    public interface IFFmpegDecoder
    {
        /// <summary>
        /// Decodes the frame shown at the given second into data (4 bytes per pixel, BGRA); the
        /// error message is empty on success.
        /// </summary>
        void GetFrameAtTime(string videoPath, double seconds, ref byte[] data, out string errorMessage);
    }
}
