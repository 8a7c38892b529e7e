using System.Collections.ObjectModel;

namespace Daldarix.Common.DataModel.Base
{
    /// <summary>
    /// A list that reports its changes through CollectionChanged.
    /// </summary>
    public class ObservableList<T> : ObservableCollection<T>
    {
    }
}
