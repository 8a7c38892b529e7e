/*
 * Abstract base for named wrappers that own a disposable handle, which subclasses assign through
 * the protected setter. Once disposed, the Handle getter throws ObjectDisposedException. An
 * explicit Dispose disposes the handle, while finalization only marks the object disposed.
 */
using System;

namespace Daldarix.Raytrace.Stellar.Adapter.Data
{
    public abstract class StellarVizItem<T> : IDisposable where T : IDisposable
    {
        #region Variables
        private T _handle;
        #endregion

        #region Properties
        public string Name { get; }

        public T Handle
        {
            get
            {
                if (this.Disposed)
                    throw new ObjectDisposedException(typeof(T).FullName);

                return _handle;
            }
            protected set { _handle = value; }
        }
        #endregion

        #region Constructor
        protected StellarVizItem(string name)
        {
            Name = name;
        }

        ~StellarVizItem()
        {
            this.Dispose(false);
        }
        #endregion

        #region IDisposable implementation
        public bool Disposed { get; protected set; }

        protected virtual void Dispose(bool disposing)
        {
            if (this.Disposed)
                return;

            if (disposing)
            {
                // Runs before Disposed is set, because the Handle getter throws once Disposed is
                // true.
                this.Handle.Dispose();
            }

            this.Disposed = true;
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        #region Object
        public override string ToString()
        {
            return base.ToString() + ", Name: " + Name;
        }
        #endregion
    }
}
