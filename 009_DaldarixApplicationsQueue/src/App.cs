using System;
using System.Threading;
using System.Windows;
using Daldarix.Applications.Queue;
using Daldarix.Common.Interfaces.System;

// ReSharper disable once CheckNamespace
namespace Daldarix.Applications.Queue
{

    /// <summary>
    ///     Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {

        /// <summary>
        ///     Default constructor.
        /// </summary>
        public App()
        {
            Thread.CurrentThread.Name = "Main Application";
            // Attached in the constructor so the handler is in place before Startup is raised.
            Startup += AppStartup;
        }

        /// <summary>
        ///     Provides initialization functions to get the environment setup correctly and starts the application.
        /// </summary>
        private void AppStartup(
            object sender, 
            StartupEventArgs 
            e
            )
        {
            try
            {
                Run( e.Args );
            }
            catch ( Exception ex )
            {
                // The exception text includes the stack trace.
                MessageBox.Show( "SOLIDWORKS Queue Client has encountered an error.\n\n" + ex, "Error", MessageBoxButton.OK, MessageBoxImage.Error );
                
                // App.xaml sets no StartupUri, so no window opens and the process would keep
                // running; shut down explicitly.
                this.Shutdown();
            }
        }

        /// <summary>
        ///     Function to handle setup and initial run of the queue application.
        /// </summary>
        private static void Run ( string[] args )
        {

            // Set up before the queue application is created so its failures get reported.
            ErrorReporting.Initialize();

            var application = new QueueApplication();

            application.Start();

        }
    }
}
