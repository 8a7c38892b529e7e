using System.ComponentModel;
using Daldarix.Common.DataModel.DataModels;

namespace Daldarix.Common.DataModel.Project
{
    /// <summary>
    /// A property of a document item changed.
    /// </summary>
    public class DataModelPropertyChangedEventArgs : PropertyChangedEventArgs
    {
        public DataModelPropertyChangedEventArgs(IBaseDataModel dataModel, string propertyName)
            : base(propertyName)
        {
        }
    }
}
