/*
 * Tests the notification server directly against the test database. Each call gets the service
 * from the connection string. Notifications are created either straight from plain-string
 * arguments, or by building an encrypted argument string, parsing it and passing it to
 * DecryptAndCreateNotification, the same way the API does. Users are reached directly, through
 * channel membership or through a type's channel, only on the days and hours their preference
 * allows. Contacts get service-portal notifications. List, read, count and mark-viewed calls are
 * checked after moving one notification into the past.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using TALTETRA.NotificationUtility;
using TALTETRA.NotificationUtility.Client.Enums;
using TALTETRA.NotificationUtility.Client.Models;
using TALTETRA.NotificationUtility.Models;
using Xunit;

namespace TALTETRA.Tests;

public class ServerTests
{
    private static INotificationServerService Service => NotificationServerService.GetService(Db.ConnectionString);

    private static void Create(NotificationRequest request)
    {
        // This runs the same encrypt–parse–decrypt path as the client and API, without HTTP.
        var q = HttpUtility.ParseQueryString(request.BuildArgumentString());
        Service.DecryptAndCreateNotification(q["notificationtype"], q["clientcontacts"], q["users"], q["channels"], q["types"], q["subject"],
            q["message"], q["relateditem"], q["relateditemtype"], q["createdby"]);
    }

    private static void CreateTwo(string users, string clientContacts)
    {
        // Old is created before New. Some tests later move Old into the past to tell them apart.
        foreach (var title in new[] { "Old", "New" })
        {
            Service.CreateNotification(NotificationTypes.Generic, clientContacts, users, "", "", title, title + " message", "", RelatedItemTypes.None, 1);
        }
    }

    [Fact]
    public void CreateNotificationReachesUsersDirectlyThroughChannelsAndTypesOnTheirDaysAndHours()
    {
        var direct = Db.HubUser();
        var viaChannel = Db.HubUser();
        var viaType = Db.HubUser();
        var offToday = Db.User();
        var offHour = Db.User();
        // Skipping the current UTC weekday rules out offToday whatever day the test runs.
        Db.Prefer(offToday, (int)NotificationMediums.Hub, skipDay: DateTime.UtcNow.DayOfWeek);
        // The window always leaves out the current hour. At 09:00 UTC it starts at 13:00, and at
        // 14:00 UTC it ends at 10:59:59.
        var awayHours = DateTime.UtcNow.Hour < 12 ? ("13:00:00", "23:59:59") : ("00:00:00", "10:59:59");
        Db.Prefer(offHour, (int)NotificationMediums.Hub, start: awayHours.Item1, end: awayHours.Item2);
        var type = Db.TypeFor(Db.Channel(viaType));
        var contact = Db.NewId();

        Create(new NotificationRequest
        {
            NotificationType = NotificationTypes.TaskCreated,
            ClientContactIds = new List<int> { contact },
            UserIds = new List<int> { direct, offToday, offHour },
            ChannelIds = new List<int> { Db.Channel(viaChannel, direct) },
            TypeIds = new List<int> { type },
            Subject = "Task",
            Message = "Created",
            CreatedBy = 1,
        });

        // Only direct, viaChannel and viaType get a row. The two users outside their day or hours
        // get none, even though they were named directly.
        Assert.Equal(new long[] { 1, 1, 1, 0, 0 }, new[] { direct, viaChannel, viaType, offToday, offHour }.Select(u => Db.Count("UserNotification", "UserId", u)));
        var portal = Assert.Single(Service.GetServicePortalNotifications(contact));
        Assert.Equal(("Task", "Created", (int)NotificationMediums.ServicePortal), (portal.Title, portal.Message, portal.NotificationMediumId));
    }

    [Fact]
    public void HubNotificationsListWithAndWithoutAfterDateAndReadOne()
    {
        var user = Db.HubUser();
        CreateTwo(user.ToString(), "");
        var all = Service.GetHubNotifications(user);
        Db.MakeOld(all.Single(n => n.Title == "Old").Id);

        var recent = Assert.Single(Service.GetHubNotifications(user, DateTime.UtcNow.Date));
        var one = Service.GetHubNotification(recent.UserNotificationId);

        Assert.Equal(2, all.Count);
        Assert.Equal(("New", "New message", false), (one.Title, one.Message, one.IsViewed));
        Assert.Equal(2, Service.GetUnviewedHubNotifications(user).Count);
    }

    [Fact]
    public void HubNotificationsCountAndMarkViewed()
    {
        var user = Db.HubUser();
        CreateTwo(user.ToString(), "");
        // Whichever unviewed notification comes first is marked, so the test doesn't depend on the
        // list order.
        var first = Service.GetUnviewedHubNotifications(user)[0];

        Assert.Equal(2, Service.GetUnviewedHubNotificationCount(user));
        Assert.Equal(1, Service.MarkHubNotificationAsViewed(first.UserNotificationId));
        Assert.Equal(1, Service.GetUnviewedHubNotificationCount(user));
        // Marking one as viewed sets its ViewedDate.
        Assert.NotNull(Service.GetHubNotification(first.UserNotificationId).ViewedDate);
        Assert.Equal(2, Service.MarkAllHubNotificationsAsViewed(user));
        Assert.Equal(0, Service.GetUnviewedHubNotificationCount(user));
    }

    [Fact]
    public void ServicePortalNotificationsListWithAndWithoutAfterDateAndUnviewed()
    {
        var contact = Db.NewId();
        CreateTwo("", contact.ToString());
        var all = Service.GetServicePortalNotifications(contact);
        Db.MakeOld(all.Single(n => n.Title == "Old").Id);

        Assert.Equal(2, all.Count);
        Assert.Equal("New", Assert.Single(Service.GetServicePortalNotifications(contact, DateTime.UtcNow.Date)).Title);
        Assert.Equal(2, Service.GetUnviewedServicePortalNotifications(contact).Count);
    }

    [Fact]
    public void ServicePortalNotificationsCountAndMarkViewed()
    {
        var contact = Db.NewId();
        CreateTwo("", contact.ToString());
        var first = Service.GetUnviewedServicePortalNotifications(contact)[0];

        Assert.Equal(2, Service.GetUnviewedServicePortalNotificationCount(contact));
        Assert.Equal(1, Service.MarkServicePortalNotificationAsViewed(first.ClientContactNotificationId));
        // Exactly one notification shows as viewed afterwards, and it is the one marked.
        Assert.Equal(first.Id, Service.GetServicePortalNotifications(contact).Single(n => n.IsViewed).Id);
        Assert.Equal(2, Service.MarkAllServicePortalNotificationsAsViewed(contact));
        Assert.Equal(0, Service.GetUnviewedServicePortalNotificationCount(contact));
    }

    [Fact]
    public void GetChannelsReadsANullColumnAsNull()
    {
        var id = Db.Channel();

        var channel = Service.GetChannels().Single(c => c.Id == id);

        // CreatedBy 1 and the name "Test" come from Db.Channel. The columns it leaves out come
        // back as null.
        Assert.Equal(("Test", 1), (channel.Name, channel.CreatedBy));
        Assert.Null(channel.OperationsTeamId);
        Assert.Null(channel.ModifiedDate);
    }

    [Fact]
    public void AddReceiptKeepsAQuote()
    {
        var item = Guid.NewGuid().ToString();

        // The apostrophe in the message must be stored as is, and the later lookup matches on the
        // exact text.
        Service.AddReceipt("Generic", "it's done", "1,2", "Robot", item);

        Assert.Equal(1, Db.Exec("SELECT COUNT(*) FROM Notifications.NotificationReceipt WHERE Message = @p0 AND ItemID = @p1", "it's done", item));
    }

    [Fact]
    public void TypeGetLoadsTheTypes()
    {
        var name = "Type " + Db.NewId();
        // The name gets a fresh id so it cannot match a type left by an earlier run.
        var id = Db.Exec("INSERT INTO Notifications.Type (Name) VALUES (@p0)", name);

        Assert.Contains(TALTETRA.NotificationUtility.Type.Get(Db.ConnectionString), t => t.Id == id && t.Name == name);
    }

    [Fact]
    public void CreateNotificationThrowsWhenTheInsertFails()
    {
        // A 501-character title makes the insert fail, and the failure comes back as a plain
        // Exception with this message prefix.
        var ex = Assert.Throws<Exception>(() => Service.CreateNotification(NotificationTypes.Generic, "", Db.NewId().ToString(), "", "",
            new string('x', 501), "M", "", RelatedItemTypes.None, 1));

        Assert.StartsWith("NotificationService - CreateNotification: Failed to add Notification:", ex.Message);
    }
}
