/*
 * Stores subject and body as settable properties and returns them unchanged, so the sender sends
 * Body as HTML exactly as given.
 */
namespace TALTETRA.API.SmtpSender.Models
{
    public class Email : IEmailModel
    {
        public string Body { get; set; }
        public string Subject { get; set; }

        public string GetHtmlBody()
        {
            return Body;
        }

        public string GetSubject()
        {
            return Subject;
        }
    }
}
