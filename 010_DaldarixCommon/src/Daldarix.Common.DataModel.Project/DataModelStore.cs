/*
 * Maps each document item to one stored object through a dictionary: UpdateValue adds or replaces,
 * GetValue reads, Remove drops an entry and Keys lists what is held.
 */
using System.Collections.Generic;
using Daldarix.Common.DataModel.DataModels;

namespace Daldarix.Common.DataModel.Project
{
    /// <summary>
    /// Values kept per document item (loaded assets, thumbnails).
    /// </summary>
    public class DataModelStore
    {
        private readonly Dictionary<IBaseDataModel, object> values = new Dictionary<IBaseDataModel, object>();

        public IEnumerable<IBaseDataModel> Keys
        {
            // This is the dictionary's live key view, so changing the store while enumerating it
            // throws.
            get { return values.Keys; }
        }

        public bool ContainsKey(IBaseDataModel dataModel)
        {
            return values.ContainsKey(dataModel);
        }

        /// <summary>
        /// Null when the item has no value.
        /// </summary>
        public object GetValue(IBaseDataModel dataModel)
        {
            // A missing item leaves value at its default, so a stored null and no entry both give
            // null.
            values.TryGetValue(dataModel, out object value);
            return value;
        }

        public void UpdateValue(IBaseDataModel dataModel, object value)
        {
            values[dataModel] = value;
        }

        public bool Remove(IBaseDataModel dataModel)
        {
            return values.Remove(dataModel);
        }
    }
}
