using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using Daldarix.ObjectPanarchy.Panarchy.Attributes;

namespace Daldarix.ObjectPanarchy.Panarchy
{
    /// <summary>
    /// What a default context holds. Each property of the context interface (and of the interfaces it
    /// extends) answers one object, created on first use through the public constructor with the most
    /// parameters, each argument asked of the context by its type. The object is registered to the
    /// property's type and to every type named by a <see cref="ProvidesAttribute"/> on the property;
    /// a type asked for and not registered here is asked of the parent context.
    /// </summary>
    internal sealed class ContextScope : IContext
    {
        private readonly object _self;
        private readonly ContextScope _parent;
        private readonly Dictionary<MethodInfo, Lazy<object>> _byGetter = new Dictionary<MethodInfo, Lazy<object>>();
        private readonly Dictionary<Type, Lazy<object>> _byType = new Dictionary<Type, Lazy<object>>();

        /// <param name="self">The context object that implements the context interface.</param>
        /// <param name="parent">The context asked for what this one does not provide, or null.</param>
        /// <param name="contextType">The context interface.</param>
        internal ContextScope(object self, ContextScope parent, Type contextType)
        {
            _self = self;
            _parent = parent;
            var context = (self as IContext) ?? this;
            _byType[typeof(IContext)] = new Lazy<object>(() => context);

            // The interface's own properties come first, so they win over those of the interfaces it extends.
            foreach (var type in new[] { contextType }.Concat(contextType.GetInterfaces()))
            {
                foreach (var property in type.GetProperties())
                {
                    var getter = property.GetGetMethod();
                    if (getter == null)
                        continue;

                    var propertyType = property.PropertyType;
                    var provider = new Lazy<object>(() => Create(propertyType), LazyThreadSafetyMode.ExecutionAndPublication);
                    _byGetter[getter] = provider;
                    Register(propertyType, provider);
                    foreach (ProvidesAttribute provides in property.GetCustomAttributes(typeof(ProvidesAttribute), false))
                        Register(provides.ProvidedType, provider);
                }
            }
        }

        public T Get<T>()
        {
            var value = Resolve(typeof(T));
            if (value == null)
                throw new InvalidOperationException("No object is registered to " + typeof(T).FullName + " in this context or its ancestors.");
            return (T)value;
        }

        public T GetService<T>()
        {
            var value = Resolve(typeof(T));
            return value == null ? default(T) : (T)value;
        }

        public IEnumerable<T> FindAllAncestorsInclusive<T>()
        {
            for (var scope = this; scope != null; scope = scope._parent)
            {
                if (scope._self is T)
                    yield return (T)scope._self;
            }
        }

        /// <summary>
        /// The object of the property whose getter is called.
        /// </summary>
        internal object Provide(MethodInfo getter)
        {
            Lazy<object> provider;
            if (!_byGetter.TryGetValue(getter, out provider))
                throw new NotSupportedException("A default context implements property getters only, not " + getter.Name + ".");
            return provider.Value;
        }

        private void Register(Type type, Lazy<object> provider)
        {
            if (!_byType.ContainsKey(type))
                _byType.Add(type, provider);
        }

        private object Resolve(Type type)
        {
            Lazy<object> provider;
            if (_byType.TryGetValue(type, out provider))
                return provider.Value;
            return _parent != null ? _parent.Resolve(type) : null;
        }

        private object Create(Type type)
        {
            var constructor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).FirstOrDefault();
            if (constructor == null)
                throw new InvalidOperationException("The context cannot create a " + type.FullName + ": it has no public constructor.");

            var arguments = constructor.GetParameters().Select(parameter =>
            {
                var argument = Resolve(parameter.ParameterType);
                if (argument == null)
                    throw new InvalidOperationException("No object is registered to " + parameter.ParameterType.FullName + ", which " + type.FullName + " needs.");
                return argument;
            }).ToArray();

            try
            {
                return constructor.Invoke(arguments);
            }
            catch (TargetInvocationException ex)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }
        }
    }
}
