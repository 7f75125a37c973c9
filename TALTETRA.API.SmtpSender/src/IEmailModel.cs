/*
 * Gives the sender a message's subject and HTML body.
 */
namespace TALTETRA.API.SmtpSender
{
    public interface IEmailModel
    {
        string GetHtmlBody();
        string GetSubject();
    }
}
