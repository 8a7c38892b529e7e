namespace Daldarix.Common.Base.General
{
    /// <summary>
    /// An object whose event subscribers can be detached at once, so that it no longer keeps
    /// them alive or calls them.
    /// </summary>
    public interface IHookableObject
    {
        /// <summary>
        /// Detaches the handlers of this object and of the objects it owns.
        /// </summary>
        void UnhookHandlers();
    }
}
