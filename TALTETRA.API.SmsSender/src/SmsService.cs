/*
 * Sends one SMS per call through Amazon SNS, using keys from the SmsConfiguration passed at
 * construction. SendMessage strips non-digits from the recipient and returns an empty string for
 * short numbers. Otherwise it builds a transactional publish request and blocks until SNS returns
 * the message ID.
 */
using System.Text.RegularExpressions;
using Amazon;
using Amazon.Runtime;
using Amazon.SimpleNotificationService;
using Amazon.SimpleNotificationService.Model;
using TALTETRA.API.SmsSender.Models;

namespace TALTETRA.API.SmsSender;


public interface ISmsService
{
    string SendMessage(string recipient, string message);
}

public class SmsService : ISmsService
{
    private readonly SmsConfiguration _smsConfig;
    
    public SmsService(SmsConfiguration config) 
    {
        _smsConfig = config;
    }

    public string SendMessage(string recipient, string message)
    {
        // Every non-digit is dropped, so "(212) 555-0123" becomes the ten digits 2125550123.
        string unformattedPhoneNumber = Regex.Replace(recipient, @"[^0-9]", "");
        
        if (unformattedPhoneNumber.Length < 10)
        {
            // Fewer than ten digits skips sending, and callers get an empty string instead of an
            // ID.
            return "";
        }

        // A new client is created and disposed on every call, bound to the US East 1 region.
        using var client = new AmazonSimpleNotificationServiceClient(
            new BasicAWSCredentials(
                _smsConfig.AccessKey,
                _smsConfig.SecretKey), 
            RegionEndpoint.USEast1);
        
        var request = new PublishRequest();            
        request.MessageAttributes["AWS.MM.SMS.OriginationNumber"] = new MessageAttributeValue { StringValue = "+15555550100", DataType = "String" };
        request.MessageAttributes["AWS.SNS.SMS.SMSType"] = new MessageAttributeValue { StringValue = "Transactional", DataType = "String" };
        request.Message = message ?? "";                
        // The US country code is prepended unless the eleven digits already begin with it.
        request.PhoneNumber = (unformattedPhoneNumber.Length == 11 && unformattedPhoneNumber[0] == '1' ? "+" : "+1") + unformattedPhoneNumber;
        
        // Blocks on the async call, so a failure from SNS surfaces here as an exception.
        var response = client.PublishAsync(request).ConfigureAwait(false).GetAwaiter().GetResult();
        
        return response.MessageId;
    }
}
