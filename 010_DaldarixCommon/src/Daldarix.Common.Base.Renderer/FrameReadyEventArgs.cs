using System;
using Daldarix.Common.Base.Exceptions;

namespace Daldarix.Common.Base.Renderer
{
    /// <summary>
    /// A render pass ended: its result, or the error that ended it.
    /// </summary>
    public class FrameReadyEventArgs : EventArgs
    {
        public FrameReadyEventArgs(RenderResult result)
        {
            Result = result;
        }

        /// <summary>
        /// A failed pass: the result is <see cref="RenderResult.Error"/>.
        /// </summary>
        public FrameReadyEventArgs(RendererException exception)
        {
            Result = RenderResult.Error;
            Exception = exception;
        }

        public FrameReadyEventArgs(FrameReadyEventArgs other)
        {
            Result = other.Result;
            Exception = other.Exception;
            ImageUnchanged = other.ImageUnchanged;
        }

        public RenderResult Result { get; }

        public RendererException Exception { get; }

        /// <summary>
        /// Whether the pass left the image as it was.
        /// </summary>
        public bool ImageUnchanged { get; set; }

        public bool IsSuccessful
        {
            get { return Result != RenderResult.Error && Exception == null; }
        }
    }

    /// <summary>
    /// A message of a renderer.
    /// </summary>
    public class LogEventArgs : EventArgs
    {
        public LogEventArgs(string message)
            : this(MessageLevel.Info, message)
        {
        }

        public LogEventArgs(MessageLevel level, string message)
        {
            Level = level;
            Message = message;
        }

        public MessageLevel Level { get; }

        public string Message { get; }
    }

    /// <summary>
    /// Progress of a renderer's upload to a render cluster.
    /// </summary>
    public class RenderProgressEventArgs : EventArgs
    {
        public enum ProgressEnum
        {
            BridgeUploadState,
            BridgeTotalBytesToSend,
            BridgeTotalBytesSent,
            Done
        }

        public enum BridgeUploadStateEnum
        {
            None,
            Started,
            Uploading,
            Finishing,
            Finished
        }

        public ProgressEnum Kind { get; }

        /// <summary>
        /// The upload state number or the byte count, as <see cref="Kind"/> says.
        /// </summary>
        public double Value { get; }
    }
}
