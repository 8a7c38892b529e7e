using System.ComponentModel;

namespace Daldarix.Common.DataModel.Currents
{
    /// <summary>
    /// What the view currently shows (camera, model set, scene); CurrentsChanged names the item
    /// that changed.
    /// </summary>
    public interface IProjectCurrents
    {
        event PropertyChangedEventHandler CurrentsChanged;
    }
}
