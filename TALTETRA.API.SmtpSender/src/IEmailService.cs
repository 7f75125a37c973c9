/*
 * Sends one message model to one recipient address.
 */
namespace TALTETRA.API.SmtpSender
{
    public interface IEmailService 
    {
        void SendEmail(string to, IEmailModel message);
    }
}
