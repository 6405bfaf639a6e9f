/*
 * Process entry point that sets up log4net from the configuration file and then chooses how to
 * run. When the IsRunAsWindow setting is true it runs a Windows Forms test window on this thread.
 * Otherwise it hands a CyveDor instance to the service control manager. Exceptions from either
 * path are logged, and in window mode they are also shown in a message box.
 */
using System;
using System.ServiceProcess;
using log4net;
using log4net.Config;
using System.Configuration;
using System.Windows.Forms;
using VelveVio.Common;

namespace Startup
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
            //Application Name - used to fill the status bars etc
            string g_applicationName = Singleton.applicationName;
            // Convert.ToBoolean accepts "true" or "false" in any letter case. The value is read
            // before the try block, so an exception here is not caught by the handler below.
            bool IsRunAsWindow = System.Convert.ToBoolean(ConfigurationManager.AppSettings["IsRunAsWindow"].ToString());
           
            try
            {
                if (IsRunAsWindow == true)
                {
                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);
                    // Application.Run blocks until this form closes, running the message loop on
                    // this STA thread.
                    Application.Run(new CyveDor.Test());
                }
                else
                {                    
                    ServiceBase[] ServicesToRun;
                    ServicesToRun = new ServiceBase[] 
                    { 
                        new CyveDor.CyveDor() 
                    };
                    // ServiceBase.Run blocks while the service control manager drives OnStart and
                    // OnStop.
                    ServiceBase.Run(ServicesToRun);
                }
            }
            catch (Exception ex)
            {                
                // A message box is shown only in window mode, since a service has no interactive
                // desktop.
                if (IsRunAsWindow == true) {
                    MessageBox.Show(ex.Message, g_applicationName);
                }
                LogMessage("CyveDor:Main()", ex);
            }
        }

        /// <summary>
        /// Common Function To Publish info or error Log
        /// </summary>
        /// <param name="strMessage"></param>
        /// <param name="oException"></param>
        public static void LogMessage(string strMessage, Exception oException = null)
        {
            if (oException == null)
                Logger.Info("VelveVio : " + strMessage);
            else
                Logger.Error("VelveVio : " + strMessage + System.Environment.NewLine + LoggerDetailedError.GetDetailedErrorMessage(oException));
        }
    }
}
