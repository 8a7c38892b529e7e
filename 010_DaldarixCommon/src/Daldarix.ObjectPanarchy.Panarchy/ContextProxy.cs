using System.Reflection;
using System.Runtime.ExceptionServices;

namespace Daldarix.ObjectPanarchy.Panarchy
{
    /// <summary>
    /// The base of the generated default contexts; public because the generated type derives from it.
    /// Property getters answer the property's object; <see cref="IContext"/> calls go to the context's scope.
    /// </summary>
    public class ContextProxy : DispatchProxy
    {
        internal ContextScope Scope;

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            if (targetMethod.DeclaringType != typeof(IContext))
                return Scope.Provide(targetMethod);

            try
            {
                return targetMethod.Invoke(Scope, args);
            }
            catch (TargetInvocationException ex)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }
        }
    }
}
