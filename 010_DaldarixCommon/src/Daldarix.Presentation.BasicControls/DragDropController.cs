namespace Daldarix.Presentation.BasicControls
{
    /// <summary>
    /// The application's one drag-and-drop state: background work such as thumbnail building
    /// waits while a drag is in progress.
    /// </summary>
    public class DragDropController
    {
        private DragDropController()
        {
        }

        public static DragDropController Instance { get; } = new DragDropController();

        public bool DragDropInProgress { get; set; }
    }
}
