using VelveVio.Common;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace VelveVio.DAL
{
    public class CommonFunction
    {
        public static double BlockCopyRemotableObjectsVersion = 1.00;
        private static List<SystemConfig> emailConfigs = null;
        private static EmailHelper emailHelper = null;

        private static EMail email = null;

        public static void ResetSettings()
        {
            emailConfigs = null;
            email = null;
            emailHelper = null;
        }
        public static List<SystemConfig> EmailConfigs
        {
            get
            {
                if (emailConfigs == null)
                {
                    List<SystemConfig> _emailConfigs = new VelveVioRepository().GetSystemConfig("", false);
                    emailConfigs = _emailConfigs.Where(s => s.Name.StartsWith("Mail")).ToList();
                }

                return emailConfigs;
            }
        }

        public static EMail Email
        {
            get
            {
                if (email == null)
                {
                    try
                    {
                        if (EmailConfigs != null && EmailConfigs.Count > 0)
                        {


                            string From = EmailConfigs.Find(s => s.Name.Equals("MailFrom")).Value.ToString();
                            string To = EmailConfigs.Find(s => s.Name.Equals("MailTo")).Value.ToString();
                            string CC = EmailConfigs.Find(s => s.Name.Equals("MailCC")).Value.ToString();
                            string BCC = EmailConfigs.Find(s => s.Name.Equals("MailBCC")).Value.ToString();
                            bool MailSuccessNotification = Convert.ToBoolean(EmailConfigs.Find(s => s.Name.Equals("MailSuccessNotification")).Value.ToString());
                            bool MailErrorNotification = Convert.ToBoolean(EmailConfigs.Find(s => s.Name.Equals("MailErrorNotification")).Value.ToString());
                            email = new EMail(From, To, CC, BCC, MailSuccessNotification, MailErrorNotification);
                        }
                    }
                    catch
                    {
                        email = null;
                    }
                }

                return email;
            }
        }
        public static EmailHelper EmailHelper
        {
            get
            {
                if (emailHelper == null)
                {
                    try
                    {
                        if (EmailConfigs != null && EmailConfigs.Count > 0)
                        {


                            string MailServer = EmailConfigs.Find(s => s.Name.Equals("MailServer")).Value.ToString();
                            string MailUser = EmailConfigs.Find(s => s.Name.Equals("MailUser")).Value.ToString();
                            string MailPassword = VelveVio.Common.Encryption.Decrypt(EmailConfigs.Find(s => s.Name.Equals("MailPassword")).Value.ToString());
                            string MailPort = EmailConfigs.Find(s => s.Name.Equals("MailPort")).Value.ToString();
                            string MailUseDefaultCredentials = EmailConfigs.Find(s => s.Name.Equals("MailUseDefaultCredentials")).Value.ToString();
                            string MailEnableSsl = EmailConfigs.Find(s => s.Name.Equals("MailEnableSsl")).Value.ToString();
                            
                            
                            emailHelper = new EmailHelper(MailServer, MailUser, MailPassword, MailPort ,MailUseDefaultCredentials, MailEnableSsl);
                        }
                    }
                    catch
                    {
                        emailHelper = null;
                    }
                }

                return emailHelper;
            }
        }
    }
}
