namespace Daldarix.ObjectPanarchy.Panarchy
{
    /// <summary>
    /// Creates the contexts of an application.
    /// </summary>
    public interface IContextManager
    {
        /// <summary>
        /// Creates the default implementation of the context interface T and makes it the active
        /// context; the context active before becomes its parent.
        /// </summary>
        /// <typeparam name="T">A public interface whose properties are the objects the context provides.</typeparam>
        T PromoteDefault<T>() where T : class;
    }
}
