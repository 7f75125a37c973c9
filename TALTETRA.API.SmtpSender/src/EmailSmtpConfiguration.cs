namespace TALTETRA.API.SmtpSender
{
    /// <summary>
    /// Where and as whom EmailService sends; Hashword is the SMTP password.
    /// </summary>
    public class EmailSmtpConfiguration
    {
        public string Host { get; set; }
        public int Port { get; set; }
        public string Username { get; set; }
        public string Hashword { get; set; }
        public string Sender { get; set; }
    }
}
