using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Daldarix.Common.Base.General
{
    /// <summary>
    /// Base of objects that tell bound views about property changes. The subscribers of
    /// PropertyChanged never travel with a serialized object.
    /// </summary>
    [Serializable]
    public abstract class BindableObject : INotifyPropertyChanged
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected BindableObject()
        {
        }

        /// <summary>
        /// Raises PropertyChanged for the named property of this object (by default the calling
        /// member).
        /// </summary>
        protected void RaiseThisPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Detaches every PropertyChanged subscriber of this object.
        /// </summary>
        protected void UnHookAllHandlers()
        {
            PropertyChanged = null;
        }
    }
}
