namespace Daldarix.Common.Base.Renderer
{
    /// <summary>
    /// The result of a render pass. Names of one result share a value.
    /// </summary>
    public enum RenderResult
    {
        /// <summary>
        /// The pass ended and the image still refines with more passes.
        /// </summary>
        Rendering,

        /// <summary>
        /// The pass ended the render: the image is done.
        /// </summary>
        Completed,
        Complete = Completed,

        /// <summary>
        /// The renderer reached its iteration limit.
        /// </summary>
        Finished,

        Cancelled,
        Cancel = Cancelled,

        Error,
        Failed = Error
    }

    /// <summary>
    /// What a renderer is doing.
    /// </summary>
    public enum RendererStatus
    {
        Idle,
        Rendering,
        Stopped,
        Finished,
        Completed,
        Error
    }

    /// <summary>
    /// The causes of a renderer error. Names of one cause share a value.
    /// </summary>
    public enum RendererErrorCodeEnum
    {
        Unknown,
        UnknownError = Unknown,
        ClusterConnectionFailed,
        ClusterConnectionLost,
        ClusterConnectionTimeout,
        ClusterConnectionRefused
    }

    /// <summary>
    /// The state of the connection to a render cluster as the viewport shows it.
    /// </summary>
    public enum ConnectionStatus
    {
        Disconnected,
        Connecting,
        Started,
        Uploading,
        Rendering,
        Error,
        Timeout,
        Refused
    }

    public enum MessageLevel
    {
        Info,
        Error
    }
}
