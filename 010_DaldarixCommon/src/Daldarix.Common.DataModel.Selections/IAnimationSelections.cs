using System;
using System.Collections.Generic;
using Daldarix.Common.DataModel.DataModels;

namespace Daldarix.Common.DataModel.Selections
{
    /// <summary>
    /// The selected items of the animation's copy of the document.
    /// </summary>
    public interface IAnimationSelections : IEnumerable<IBaseDataModel>
    {
        event EventHandler SelectionChanged;
    }
}
