using System;
using System.IO;
using System.Linq;
using System.Threading;
using TALTETRA.API.SmsSender;
using TALTETRA.API.SmsSender.Models;
using TALTETRA.API.SmtpSender;
using TALTETRA.NotificationUtility;
using TALTETRA.NotificationUtility.Client.Enums;
using TALTETRA.NotificationUtility.Client.Models;
using Xunit;

namespace TALTETRA.Tests;

/// <summary>Delivery through the stand-ins that stubs/start.sh starts.</summary>
public class SenderTests
{
    private const string Maildir = "/tmp/backend-stubs/mail/new";
    private const string Outbox = "/tmp/backend-stubs/sms-outbox.txt";

    /// <summary>The mail, or the outbox line, holding the text, once it arrives (ten seconds at most).</summary>
    private static string Arrived(string text, bool mail)
    {
        for (var i = 0; i < 100; i++)
        {
            // Each try rereads every mail file. The outbox may not exist until the first SMS is
            // written.
            var found = mail
                ? Directory.GetFiles(Maildir).Select(File.ReadAllText).FirstOrDefault(m => m.Contains(text))
                : File.Exists(Outbox) ? File.ReadAllLines(Outbox).FirstOrDefault(l => l.Contains(text)) : null;
            if (found != null)
            {
                return found;
            }
            Thread.Sleep(100);
        }
        return null;
    }

    [Fact]
    public void SendEmailDeliversAnHtmlMail()
    {
        var subject = "Subject " + Guid.NewGuid();
        var service = new EmailService(new EmailSmtpConfiguration { Host = "localhost", Port = 587, Username = "user", Password = "secret", Sender = "notifications@mail.example" });

        service.SendEmail("someone@mail.example", new Email { Subject = subject, Body = "<p>Hello</p>" });

        var mail = Arrived(subject, mail: true);
        Assert.Contains("To: someone@mail.example", mail);
        Assert.Contains("text/html", mail);
        Assert.Contains("<p>Hello</p>", mail);
    }

    [Fact]
    public void SendMessageKeepsTheDigitsWithPlusOneAndSkipsShortNumbers()
    {
        var service = new SmsService(new SmsConfiguration { AccessKey = "key", SecretKey = "secret" });
        var text = "Text " + Guid.NewGuid();

        // "555-0199" has seven digits, so nothing is sent and "" is returned. Ten digits get "+1"
        // in front, and an eleven-digit number starting with 1 gets "+". That gives "+15550100199"
        // and "+15550100198".
        Assert.Equal("", service.SendMessage("555-0199", "short " + text));
        // A successful send returns an id that parses as a GUID.
        Assert.True(Guid.TryParse(service.SendMessage("(555) 010-0199", text), out _));
        service.SendMessage("1 (555) 010-0198", "coded " + text);

        Assert.Equal("+15550100199\t" + text, Arrived(text, mail: false));
        Assert.Contains("+15550100198\tcoded " + text, File.ReadAllLines(Outbox));
        // The short number left no line in the outbox.
        Assert.DoesNotContain(File.ReadAllLines(Outbox), l => l.Contains("short " + text));
    }

    [Fact]
    public void CreateNotificationMailsAndTextsUsersWhosePreferenceAsksForIt()
    {
        var emailUser = Db.User(email: "email-user@mail.example");
        var textUser = Db.User(phone: "555 010 0142");
        Db.Prefer(emailUser, (int)NotificationMediums.Email);
        Db.Prefer(textUser, (int)NotificationMediums.Text);
        var text = "Delivered " + Guid.NewGuid();

        // Users are given as the comma-separated users string. Contacts, channels and types are
        // empty.
        NotificationServerService.GetService(Db.ConnectionString).CreateNotification(NotificationTypes.Generic, "", $"{emailUser},{textUser}", "", "",
            "Subject", text, "", RelatedItemTypes.None, 1);

        Assert.Contains("To: email-user@mail.example", Arrived(text, mail: true));
        // "555 010 0142" reaches the outbox as +15550100142.
        Assert.Equal("+15550100142\t" + text, Arrived(text, mail: false));
    }
}
