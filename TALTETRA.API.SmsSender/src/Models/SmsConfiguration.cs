/*
 * Holds the access and secret key pair that SmsService uses as SNS credentials.
 */
namespace TALTETRA.API.SmsSender.Models;

public class SmsConfiguration
{
    public string AccessKey { get; set; }
    public string SecretKey { get; set; }
}
