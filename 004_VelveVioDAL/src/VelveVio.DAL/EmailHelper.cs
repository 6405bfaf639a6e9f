/*
 * Sends job notification mails: EMail holds one mail's addresses, text and flags, and EmailHelper
 * sends it as HTML through an SmtpClient built from its stored settings. The settings stay as
 * strings until SendMail reads them, so a bad port or server shows up as a false result with
 * errMessage set. Address fields may hold several addresses split by commas or semicolons.
 */
using System;
using System.Net;
using System.Net.Mail;

namespace VelveVio.DAL
{
    /// <summary>
    /// A job notification mail: senders and receivers from the SystemConfig mail settings, and when to send it.
    /// </summary>
    public class EMail
    {
        /// <summary>
        /// Subject, Body and IsMailToBeSent keep their defaults; IsMailToBeSent starts false, so
        /// SendMail skips the mail until a caller sets it.
        /// </summary>
        public EMail(string from, string to, string cc, string bcc, bool isNotifyForSuccess, bool isNotifyForError)
        {
            From = from;
            TO = to;
            CC = cc;
            BCC = bcc;
            IsNotifyForSuccess = isNotifyForSuccess;
            IsNotifyForError = isNotifyForError;
        }

        public string From { get; set; }
        public string TO { get; set; }
        public string CC { get; set; }
        public string BCC { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public bool IsNotifyForSuccess { get; set; }
        public bool IsNotifyForError { get; set; }
        public bool IsMailToBeSent { get; set; }

        /// <summary>
        /// Every member is a string or bool, so the shallow copy can get its own Subject or Body
        /// without changing the original.
        /// </summary>
        public EMail Clone()
        {
            return (EMail)MemberwiseClone();
        }
    }

    /// <summary>
    /// Sends mails through the SMTP server that the SystemConfig mail settings name.
    /// </summary>
    public class EmailHelper
    {
        protected static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(EmailHelper));
        readonly string m_Server;
        readonly string m_User;
        readonly string m_Password;
        readonly string m_Port;
        readonly string m_UseDefaultCredentials;
        readonly string m_EnableSsl;

        /// <summary>
        /// An empty port means 25, and the two flags count as on only for "true" in any letter
        /// case.
        /// </summary>
        public EmailHelper(string server, string user, string password, string port, string useDefaultCredentials, string enableSsl)
        {
            m_Server = server;
            m_User = user;
            m_Password = password;
            m_Port = port;
            m_UseDefaultCredentials = useDefaultCredentials;
            m_EnableSsl = enableSsl;
        }

        /// <summary>
        /// Sends the mail as HTML when it is to be sent; false with the reason in errMessage when it fails.
        /// </summary>
        public bool SendMail(ref string errMessage, EMail email)
        {
            // A mail not marked to be sent counts as success, so the result does not tell skipped
            // from sent.
            if (!email.IsMailToBeSent)
                return true;

            try
            {
                // A non-numeric port makes Convert.ToInt32 throw here, and the catch turns that
                // into false.
                using (MailMessage message = new MailMessage())
                using (SmtpClient client = new SmtpClient(m_Server, string.IsNullOrEmpty(m_Port) ? 25 : Convert.ToInt32(m_Port)))
                {
                    message.From = new MailAddress(email.From);
                    AddAddresses(message.To, email.TO);
                    AddAddresses(message.CC, email.CC);
                    AddAddresses(message.Bcc, email.BCC);
                    message.Subject = email.Subject;
                    message.Body = email.Body;
                    message.IsBodyHtml = true;

                    client.EnableSsl = string.Equals(m_EnableSsl, "true", StringComparison.OrdinalIgnoreCase);
                    // Default credentials win over user and password; with neither, no credentials
                    // are set on the client.
                    if (string.Equals(m_UseDefaultCredentials, "true", StringComparison.OrdinalIgnoreCase))
                        client.UseDefaultCredentials = true;
                    else if (!string.IsNullOrEmpty(m_User))
                        client.Credentials = new NetworkCredential(m_User, m_Password);

                    client.Send(message);
                }
            }
            catch (Exception ex)
            {
                log.Error("VelveVio : " + ex.Message);
                errMessage = ex.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Empty entries from doubled separators are dropped, so "a;;b," gives two addresses; each
        /// is trimmed, and a malformed one throws inside SendMail's try.
        /// </summary>
        static void AddAddresses(MailAddressCollection addresses, string list)
        {
            if (!string.IsNullOrEmpty(list))
                foreach (string address in list.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
                    addresses.Add(address.Trim());
        }
    }
}
