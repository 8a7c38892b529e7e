using System.Windows;

namespace Daldarix.Applications.Queue
{
    /// <summary>
    ///     The queue client: owns its main window and, through it, the application's lifetime.
    /// </summary>
    public class QueueApplication
    {
        private Window _mainWindow;

        /// <summary>
        ///     Opens the queue client's main window; the application ends when it closes.
        /// </summary>
        public void Start()
        {
            _mainWindow = new Window
            {
                Title = "Queue Client",
                Width = 800,
                Height = 600
            };

            Application.Current.MainWindow = _mainWindow;
            _mainWindow.Show();
        }
    }
}
