/*
 * Mail server settings as read by GetMailParam: host, port, sender address and login credentials.
 */
namespace QRCODE_DAL
{
    public class MailProvider
    {
        public string HOST { get; set; }
        public int Port { get; set; }
        public string CredentialUserName { get; set; }
        public string CredentialUserPassword { get; set; }
        public string FromEmail { get; set; }
    }
}
