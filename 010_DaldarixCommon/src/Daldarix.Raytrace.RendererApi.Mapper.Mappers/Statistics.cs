/*
 * Counts the viewport's rendering progress since the last Restart: frames whose image changed, the
 * latest iteration count, raster draws and the last log message, beside status fields that
 * renderer code writes directly. Restart zeroes the frame and iteration counts, marks the frame
 * invalid and restarts the clock that FramesPerSecond divides by.
 */
using System;
using Daldarix.Common.Base.Exceptions;
using Daldarix.Common.Base.Renderer;
using Daldarix.Raytrace.RendererApi.Mapper.Interfaces;

namespace Daldarix.Raytrace.RendererApi.Mapper.Mappers
{
    /// <summary>
    /// The rendering statistics of the viewport, counted from the last restart.
    /// </summary>
    public class Statistics : IStatistics
    {
        public ConnectionStatus ConnectionStatus { get; set; }

        public bool FrameValid { get; set; }

        public RendererException Exception { get; set; }

        public string Status { get; set; }

        public float Progress { get; set; }

        /// <summary>
        /// Starts at construction, so FramesPerSecond works before any Restart.
        /// </summary>
        public DateTime TimeOfLastRestart { get; private set; } = DateTime.Now;

        public int FrameSinceLastRestart { get; private set; }

        public int Iterations { get; private set; }

        public DateTime TimeOfLastFrameStart { get; private set; }

        public int RasterFramesDrawn { get; private set; }

        public LogEventArgs LastMessage { get; private set; }

        public int BridgeUploadTotalBytesToSend { get; set; }

        public int BridgeUploadTotalBytesSent { get; set; }

        public RenderProgressEventArgs.BridgeUploadStateEnum BridgeUploadState { get; set; }

        /// <summary>
        /// Frames finished per second since the last restart.
        /// </summary>
        public float FramesPerSecond
        {
            get
            {
                double seconds = (DateTime.Now - TimeOfLastRestart).TotalSeconds;
                // Example: 30 counted frames 2 seconds after a restart give 15; zero elapsed
                // seconds give 0 instead of a division by zero.
                return seconds > 0 ? (float)(FrameSinceLastRestart / seconds) : 0f;
            }
        }

        public void Restart()
        {
            TimeOfLastRestart = DateTime.Now;
            FrameSinceLastRestart = 0;
            // RasterFramesDrawn, TimeOfLastFrameStart and LastMessage are not reset, so they carry
            // across restarts.
            Iterations = 0;
            FrameValid = false;
        }

        public void FrameStarted()
        {
            TimeOfLastFrameStart = DateTime.Now;
        }

        /// <summary>
        /// Counts a finished frame unless its image is the same as the last one.
        /// </summary>
        public void FrameUpdate(int iterations, bool imageUnchanged)
        {
            // Replaced, not summed, so it holds the renderer's latest count even when the image is
            // unchanged.
            Iterations = iterations;
            if (!imageUnchanged)
            {
                FrameSinceLastRestart++;
            }
        }

        public void RasterFrameDrawn()
        {
            // Counted whatever FrameValid says; it is separate from FrameSinceLastRestart, which
            // FrameUpdate drives.
            RasterFramesDrawn++;
        }

        public void Message(LogEventArgs message)
        {
            LastMessage = message;
        }
    }
}
