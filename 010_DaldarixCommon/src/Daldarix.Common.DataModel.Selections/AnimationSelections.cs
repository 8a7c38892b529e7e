using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Daldarix.Common.DataModel.DataModels;

namespace Daldarix.Common.DataModel.Selections
{
    /// <summary>
    /// The items selected in the viewport; the program has no selection tool, so none is.
    /// </summary>
    public class AnimationSelections : IAnimationSelections
    {
        public event EventHandler SelectionChanged;

        public IEnumerator<IBaseDataModel> GetEnumerator()
        {
            return Enumerable.Empty<IBaseDataModel>().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
