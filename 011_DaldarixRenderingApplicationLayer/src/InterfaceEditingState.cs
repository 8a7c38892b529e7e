using System.ComponentModel;
using Daldarix.Common.Interfaces.UI;

namespace Daldarix.Rendering.ApplicationLayer
{
    /// <summary>
    /// The program has no manipulators or value editors, so the user is never in the middle of an edit.
    /// </summary>
    public class InterfaceEditingState : IInterfaceEditingState
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsEditing => false;
    }
}
