using System;
using Daldarix.Common.Base.Exceptions;
using Daldarix.Common.Base.Renderer;

namespace Daldarix.Raytrace.RendererApi.Mapper.Interfaces
{
    /// <summary>
    /// What the viewport shows about rendering: frame rate, iterations, validity, errors, status
    /// text and the cluster connection and upload.
    /// </summary>
    public interface IStatistics
    {
        ConnectionStatus ConnectionStatus { get; set; }

        /// <summary>
        /// Whether the last frame may be shown.
        /// </summary>
        bool FrameValid { get; set; }

        /// <summary>
        /// The renderer's last error; while set, no new frame is started.
        /// </summary>
        RendererException Exception { get; set; }

        string Status { get; set; }

        float Progress { get; set; }

        float FramesPerSecond { get; }

        DateTime TimeOfLastRestart { get; }

        int FrameSinceLastRestart { get; }

        int BridgeUploadTotalBytesToSend { get; set; }

        int BridgeUploadTotalBytesSent { get; set; }

        RenderProgressEventArgs.BridgeUploadStateEnum BridgeUploadState { get; set; }

        /// <summary>
        /// Starts counting anew: the view or the scene changed.
        /// </summary>
        void Restart();

        void FrameStarted();

        void FrameUpdate(int iterations, bool imageUnchanged);

        void RasterFrameDrawn();

        void Message(LogEventArgs message);
    }
}
