/*
 * Carries a renderer failure with its cause as a RendererErrorCodeEnum; a message-only constructor
 * chains to the Unknown code, so every instance has one.
 */
using System;
using Daldarix.Common.Base.Renderer;

namespace Daldarix.Common.Base.Exceptions
{
    /// <summary>
    /// A renderer failed.
    /// </summary>
    [Serializable]
    public class RendererException : Exception
    {
        public RendererException(string message)
            : this(RendererErrorCodeEnum.Unknown, message)
        {
        }

        public RendererException(RendererErrorCodeEnum errorCode, string message)
            : base(message)
        {
            ErrorCode = errorCode;
        }

        /// <summary>
        /// Read-only after construction, so the cause cannot change while the exception travels.
        /// </summary>
        public RendererErrorCodeEnum ErrorCode { get; }
    }
}
