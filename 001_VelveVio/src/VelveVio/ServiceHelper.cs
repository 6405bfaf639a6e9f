using System;
using System.Management;
using System.ServiceProcess;

namespace VelveVio
{
    /// <summary>
    /// Windows service settings that ServiceController cannot change itself.
    /// </summary>
    public static class ServiceHelper
    {
        /// <summary>
        /// Changes the start mode of the service through WMI (Win32_Service.ChangeStartMode); true when WMI reports success.
        /// </summary>
        public static bool ChangeStartMode(ServiceController serviceController, ServiceStartMode startMode)
        {
            using (ManagementObject service = new ManagementObject(new ManagementPath(string.Format("Win32_Service.Name='{0}'", serviceController.ServiceName))))
            {
                object result = service.InvokeMethod("ChangeStartMode", new object[] { startMode.ToString() });
                return Convert.ToString(result) == "0";
            }
        }
    }
}
