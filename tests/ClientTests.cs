/*
 * Exercises the client library against the running API, which the class fixture starts once for
 * all these tests. Each test builds a fresh client through a helper that first disposes any client
 * already created. Targets are created as database rows: users with a hub preference, channels
 * holding users, and types pointing at channels. Effects are checked both through the client's own
 * read calls and by counting rows directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using TALTETRA.NotificationUtility;
using TALTETRA.NotificationUtility.Client.Enums;
using TALTETRA.NotificationUtility.Client.Models;
using TALTETRA.NotificationUtility.Models;
using Xunit;

namespace TALTETRA.Tests;

public class ClientTests : IClassFixture<Api>
{
    private const NotificationTypes Generic = NotificationTypes.Generic;
    private const RelatedItemTypes NoItem = RelatedItemTypes.None;

    /// <summary>Create keeps the first configuration until Dispose, so each test starts anew.</summary>
    private static INotificationClientService Client(NotificationConfiguration config = null)
    {
        // The first Create/Dispose pair clears the configuration kept from an earlier test, so the
        // second Create really uses this test's configuration.
        NotificationClientService.Create(config).Dispose();
        return NotificationClientService.Create(config ?? new NotificationConfiguration(Api.Url));
    }

    [Fact]
    public void SendReachesEachKindOfTargetByOneIdOrAListOrAllAtOnce()
    {
        // Each list slice is used by one call only. Users 3–5 each get a channel of their own, and
        // users 6–8 each get a type pointing at their own channel.
        var contacts = Enumerable.Range(0, 4).Select(_ => Db.NewId()).ToArray();
        var users = Enumerable.Range(0, 12).Select(_ => Db.HubUser()).ToArray();
        var channels = users[3..6].Select(u => Db.Channel(u)).ToArray();
        var types = users[6..9].Select(u => Db.TypeFor(Db.Channel(u))).ToArray();
        var client = Client();

        // The nine sends reach each contact and user exactly once. The last call covers contact 3,
        // user 9 through a channel, user 10 through a type, and user 11 directly, with an empty
        // subject and message.
        var sent = new[]
        {
            client.TrySendClientContactNotification(Generic, contacts[0], "S", "M", null, NoItem, 1, out _),
            client.TrySendClientContactNotification(Generic, contacts[1..3].ToList(), "S", "M", null, NoItem, 1, out _),
            client.TrySendUserNotification(Generic, users[0], "S", "M", null, NoItem, 1, out _),
            client.TrySendUserNotification(Generic, users[1..3].ToList(), "S", "M", null, NoItem, 1, out _),
            client.TrySendChannelNotification(Generic, channels[0], "S", "M", null, NoItem, 1, out _),
            client.TrySendChannelNotification(Generic, channels[1..].ToList(), "S", "M", null, NoItem, 1, out _),
            client.TrySendTypeNotification(Generic, types[0], "S", "M", null, NoItem, 1, out _),
            client.TrySendTypeNotification(Generic, types[1..].ToList(), "S", "M", null, NoItem, 1, out _),
            client.TrySendNotification(Generic, new List<int> { contacts[3] }, new List<int> { Db.Channel(users[9]) },
                new List<int> { Db.TypeFor(Db.Channel(users[10])) }, new List<int> { users[11] }, "", "", "Robot A", RelatedItemTypes.Robot, 1, out _),
        };

        Assert.All(sent, Assert.True);
        Assert.All(contacts, c => Assert.Equal(1, Db.Count("ClientContactNotification", "ClientContactId", c)));
        // A count of 1 for every user shows that channel and type targets reach each member once.
        Assert.All(users, u => Assert.Equal(1, Db.Count("UserNotification", "UserId", u)));
    }

    [Fact]
    public void GetChannelsKeepsTheDeclaredNames()
    {
        var id = Db.Channel();

        var channel = Client().GetChannels().Single(c => c.Id == id);

        // The name "Test" comes from the row Db.Channel inserts. Finding it under Name checks that
        // the reply keeps the declared property names and is not camel-cased.
        Assert.Equal("Test", channel.Name);
        Assert.Null(channel.ModifiedBy);
    }

    [Fact]
    public void HubNotificationsListReadCountAndMarkViewed()
    {
        var user = Db.HubUser();
        var client = Client();
        client.TrySendUserNotification(Generic, user, "Old", "Old message", null, NoItem, 1, out _);
        client.TrySendUserNotification(Generic, user, "New", "New message", null, NoItem, 1, out _);
        var all = client.GetHubNotifications(user);
        // The Old notification is moved into the past, so a filter by today's date leaves only
        // New.
        Db.MakeOld(all.Single(n => n.Title == "Old").Id);

        var recent = Assert.Single(client.GetHubNotifications(user, DateTime.UtcNow.Date));
        Assert.Equal(2, all.Count);
        Assert.Equal("New message", client.GetHubNotification(recent.UserNotificationId).Message);
        // The unviewed list ignores dates, so both notifications count here even though one is
        // dated in the past.
        Assert.Equal(2, client.GetUnviewedHubNotifications(user).Count);
        Assert.Equal(1, client.MarkHubNotificationAsViewed(recent.UserNotificationId));
        Assert.Equal(1, client.GetUnviewedHubNotificationCount(user));
        // Marking all returns 2 even though one was already viewed. The count covers the user's
        // rows, not only the unviewed ones.
        Assert.Equal(2, client.MarkAllHubNotificationsAsViewed(user));
        Assert.Equal(0, client.GetUnviewedHubNotificationCount(user));
    }

    [Fact]
    public void ServicePortalNotificationsListCountAndMarkViewed()
    {
        var contact = Db.NewId();
        var client = Client();
        client.TrySendClientContactNotification(Generic, contact, "Old", "Old message", null, NoItem, 1, out _);
        client.TrySendClientContactNotification(Generic, contact, "New", "New message", null, NoItem, 1, out _);
        var all = client.GetServicePortalNotifications(contact);
        Db.MakeOld(all.Single(n => n.Title == "Old").Id);

        var recent = Assert.Single(client.GetServicePortalNotifications(contact, DateTime.UtcNow.Date));
        // The filtered list has only New, while the unfiltered list fetched before the date change
        // had both.
        Assert.Equal(("New", 2), (recent.Title, all.Count));
        Assert.Equal(2, client.GetUnviewedServicePortalNotificationCount(contact));
        Assert.Equal(1, client.MarkServicePortalNotificationAsViewed(recent.ClientContactNotificationId));
        Assert.Equal(1, client.GetUnviewedServicePortalNotificationCount(contact));
        Assert.Equal(2, client.MarkAllServicePortalNotificationsAsViewed(contact));
        Assert.Equal(0, client.GetUnviewedServicePortalNotificationCount(contact));
    }

    [Fact]
    public void ProxyWithCredentialsIsUsedAndOneWithoutThemFailsTheCall()
    {
        using var proxy = new Proxy("user", "secret");
        var user = Db.HubUser();
        // HttpClient.DefaultProxy is process-wide. It is saved here and restored in the finally,
        // so later tests still go without a proxy.
        var direct = HttpClient.DefaultProxy;
        try
        {
            // With matching credentials the call succeeds through the proxy even though UseTls is
            // set and the API URL is plain http. Forwarded equal to 1 shows the request went
            // through the proxy.
            var count = Client(new NotificationConfiguration(Api.Url) { ProxyUrl = proxy.Url, ProxyUsername = "user", ProxyPassword = "secret", UseTls = true })
                .GetUnviewedHubNotificationCount(user);
            Assert.Equal((0, 1), (count, proxy.Forwarded));
            // A missing password, a missing username, or a wrong password each make the call fail.
            // Each method then returns its own failure value: -1 for a count, null for a list,
            // false for a send.
            Assert.Equal(-1, Client(new NotificationConfiguration(Api.Url) { ProxyUrl = proxy.Url, ProxyUsername = "user" }).GetUnviewedHubNotificationCount(user));
            Assert.Null(Client(new NotificationConfiguration(Api.Url) { ProxyUrl = proxy.Url, ProxyPassword = "secret" }).GetChannels());
            Assert.False(Client(new NotificationConfiguration(Api.Url) { ProxyUrl = proxy.Url, ProxyUsername = "user", ProxyPassword = "wrong" })
                .TrySendUserNotification(Generic, user, "S", "M", null, NoItem, 1, out _));
        }
        finally
        {
            HttpClient.DefaultProxy = direct;
        }
    }

    [Fact]
    public void SendToAnAddressWhereNothingListensReturnsFalseWithTheError()
    {
        // Port 9 on loopback has no listener, so the connection is refused. The out result carries
        // that error text.
        var sent = Client(new NotificationConfiguration("http://127.0.0.1:9/")).TrySendUserNotification(Generic, 1, "S", "M", null, NoItem, 1, out var result);

        Assert.False(sent);
        Assert.Contains("Connection refused", result);
    }
}
