/*
 * Sends one HTML email per call through the SMTP server in the injected configuration, creating
 * and disposing a new client and message each time.
 */
using System.Net.Mail;
using System.Net;

namespace TALTETRA.API.SmtpSender
{
    public class EmailService : IEmailService
    {
        private readonly EmailSmtpConfiguration _smtpConfig;
        public EmailService(EmailSmtpConfiguration config) {  this._smtpConfig = config; }

        public void SendEmail(string to, IEmailModel message) {

            using SmtpClient smtp = new SmtpClient(_smtpConfig.Host, _smtpConfig.Port);
            smtp.Credentials = new NetworkCredential(_smtpConfig.Username, _smtpConfig.Password);
            // TLS is always turned on; the configuration is not consulted for it.
            smtp.EnableSsl = true;
            using var mail = new MailMessage(_smtpConfig.Sender, to, message.GetSubject(), message.GetHtmlBody()) { IsBodyHtml = true };
            smtp.Send(mail);
        }
    }
}
