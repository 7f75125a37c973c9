namespace TALTETRA.API.SmtpSender
{
    /// <summary>
    /// Where and as whom EmailService sends.
    /// </summary>
    public class EmailSmtpConfiguration
    {
        public string Host { get; set; }
        public int Port { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string Sender { get; set; }
    }
}
