using global::System.ComponentModel;

namespace Daldarix.Common.Interfaces.UI
{
    /// <summary>
    /// Whether the user is in the middle of an edit (dragging a manipulator, typing a value).
    /// </summary>
    public interface IInterfaceEditingState : INotifyPropertyChanged
    {
        bool IsEditing { get; }
    }
}
