using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Daldarix.Common.Base.General
{
    /// <summary>
    /// Raising PropertyChanged from the event's handler field; a null handler (no subscribers)
    /// does nothing.
    /// </summary>
    public static class PropertyChangedEventHandlerExtensions
    {
        public static void RaisePropertyChanged(this PropertyChangedEventHandler handler, object sender, string propertyName)
        {
            handler?.Invoke(sender, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raises the change of the calling property unless a name is given.
        /// </summary>
        public static void RaiseThisPropertyChanged(this PropertyChangedEventHandler handler, object sender, [CallerMemberName] string propertyName = null)
        {
            handler?.Invoke(sender, new PropertyChangedEventArgs(propertyName));
        }
    }
}
