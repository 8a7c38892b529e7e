namespace Daldarix.UDrive.Drawing.Interfaces
{
    /// <summary>
    /// Drawing settings shared by every viewport on a device.
    /// </summary>
    public interface IGlobalDrawingSettings
    {
        bool EnableBandingRemovalNoise { get; set; }

        bool EnableImageMemoryConservationMode { get; set; }

        /// <summary>
        /// Textures are padded to power-of-two sizes.
        /// </summary>
        bool ForcePow2Textures { get; }

        /// <summary>
        /// After the view stops moving, raster frames are refined by accumulating more samples.
        /// </summary>
        bool EnablePostMoveAccumulation { get; }

        int PostMoveAccumulationFramesPerDraw { get; }

        int PostMoveAccumulationFrameCount { get; }

        /// <summary>
        /// Seconds without a redraw before accumulation starts.
        /// </summary>
        float PostMoveAccumulationTimeDelay { get; }
    }
}
