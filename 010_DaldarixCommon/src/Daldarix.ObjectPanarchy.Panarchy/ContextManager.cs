using System.Reflection;

namespace Daldarix.ObjectPanarchy.Panarchy
{
    /// <summary>
    /// Creates default contexts: a generated implementation of the context interface whose
    /// properties each answer one object, created on first use (see <see cref="ContextScope"/>).
    /// </summary>
    public class ContextManager : IContextManager
    {
        private readonly object _sync = new object();
        private ContextScope _active;

        public T PromoteDefault<T>() where T : class
        {
            lock (_sync)
            {
                var context = DispatchProxy.Create<T, ContextProxy>();
                var scope = new ContextScope(context, _active, typeof(T));
                ((ContextProxy)(object)context).Scope = scope;
                _active = scope;
                return context;
            }
        }
    }
}
