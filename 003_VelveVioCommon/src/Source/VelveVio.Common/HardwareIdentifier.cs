using System;
using System.IO;
using System.Management;
using System.Security.Cryptography;
using System.Text;

namespace VelveVio.Common
{
    /// <summary>
    /// This class builds an identifier of the current machine from its hardware.
    /// </summary>
    public class HardwareIdentifier
    {
        #region Public Method Token

        /// <summary>
        /// This method returns the identifier of the current machine mixed with the given salt,
        /// as 32 hexadecimal characters.
        /// </summary>
        /// <param name="salt"></param>
        /// <returns></returns>
        public string GetMachineId(string salt)
        {
            string hardware = GetWmiValue("Win32_Processor", "ProcessorId") + GetWmiValue("Win32_BaseBoard", "SerialNumber");

            // WMI is not there (Mono): use the machine's own identifier.
            if (hardware == "")
                hardware = File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : Environment.MachineName;

            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(hardware + salt));
                return BitConverter.ToString(hash).Replace("-", "");
            }
        }

        #endregion

        #region Private Method Token

        /// <summary>
        /// This method returns the first value of the given WMI class property, or "" where WMI can't answer.
        /// </summary>
        private static string GetWmiValue(string wmiClass, string property)
        {
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT " + property + " FROM " + wmiClass))
                {
                    foreach (ManagementObject item in searcher.Get())
                        if (item[property] != null)
                            return item[property].ToString().Trim();
                }
            }
            catch (Exception)
            {
            }
            return "";
        }

        #endregion
    }
}
