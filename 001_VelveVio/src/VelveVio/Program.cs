using System;
using System.Windows.Forms;
using log4net;
using log4net.Config;
using VelveVio.Common;

namespace VelveVio
{
    static class Program
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(Program));

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Configure the logging system
            XmlConfigurator.Configure();
            try
            {
                new global::VelveVio.DAL.VelveVioRepository().UpdateSchema();
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                // Under Mono, WCF calls made on the UI thread (update check, registration) can deadlock on the
                // Windows Forms synchronization context; the GUI's code does not rely on that context.
                WindowsFormsSynchronizationContext.AutoInstall = false;
                // As on Windows, an error left in an event handler is shown and the window stays (Mono would end Application.Run)
                Application.ThreadException += (sender, e) => ShowError(e.Exception);
                Application.Run(new VelveVio());
            }
            catch (Exception ex)
            {
                ShowError(ex);
            }
        }

        /// <summary>
        /// Shows the error with the application's name and logs it.
        /// </summary>
        private static void ShowError(Exception ex)
        {
            MessageBox.Show(ex.Message, Singleton.applicationName);
            Logger.Error("VelveVio:Main()" + Environment.NewLine + LoggerDetailedError.GetDetailedErrorMessage(ex));
        }
    }
}
