/*
 * Checks request parsing and argument building without a server or database. Hub, email and text
 * requests are parsed from strings made of "&key=value;" segments. Lists are split on commas, and
 * a hub request looks up its type and channels in the static lists on NotificationServerService,
 * which the first test sets. Notification types are mapped to item types. An argument string is
 * built, split back into query values and decrypted to the values that were set.
 */
using System.Collections.Generic;
using System.Web;
using TALTETRA.NotificationUtility;
using TALTETRA.NotificationUtility.Client.Enums;
using TALTETRA.NotificationUtility.Client.Models;
using TALTETRA.NotificationUtility.Models;
using Xunit;
using Crypto = TALTETRA.EncryptionUtility.EncryptionUtility;

namespace TALTETRA.Tests;

public class RequestTests
{
    [Fact]
    public void HubRequestResolvesTypeAndChannelsFromTheServerLists()
    {
        var channel = new Channel { Id = 2, Name = "QNXT" };
        // These static lists are shared by the whole test run. Parallel runs are turned off for
        // the assembly, so setting them here cannot race another test.
        NotificationServerService.Types = new List<Type> { new Type(5, "UserAssignedToTask") };
        NotificationServerService.Channels = new List<Channel> { channel };

        // "1, 2" parses to 1 and 2 despite the space. Channel 9 is not in the list, so it resolves
        // to null and keeps its place after channel 2.
        var request = HubRequest.ParseRequest("&type=5;&users=1, 2;&channels=2,9;&title=Hi;&message=Body");

        Assert.Equal(5, request.Type!.Id);
        Assert.Equal(new List<int> { 1, 2 }, request.UserIds);
        Assert.Equal(new List<Channel> { channel, null! }, request.Channels);
        Assert.Equal(("Hi", "Body"), (request.Title, request.Message));
    }

    [Fact]
    public void EmailRequestReadsUsersAddressesSubjectAndMessage()
    {
        var request = EmailRequest.ParseRequest("&users=3;&emailAddresses=a@mail.example,b@mail.example;&subject=S;&message=M");

        Assert.Equal(new List<int> { 3 }, request.UserIds);
        Assert.Equal(new List<string> { "a@mail.example", "b@mail.example" }, request.EmailAddresses);
        Assert.Equal(("S", "M"), (request.Subject, request.Message));
    }

    [Fact]
    public void TextRequestWithoutUsersLeavesThemNull()
    {
        var request = TextRequest.ParseRequest("&phoneNumbers=5550100199;&message=M");

        // With no users segment, UserIds stays null rather than becoming an empty list.
        Assert.Null(request.UserIds);
        Assert.Equal(new List<string> { "5550100199" }, request.PhoneNumbers);
        Assert.Equal("M", request.Message);
    }

    [Theory]
    [InlineData(NotificationTypes.TaskCreated, NotificationItemTypes.Task)]
    [InlineData(NotificationTypes.NeedsAttention, NotificationItemTypes.Robot)]
    [InlineData(NotificationTypes.PriceQuoteApprovedByClient, NotificationItemTypes.Agreement)]
    [InlineData(NotificationTypes.RevenueTracking, NotificationItemTypes.None)]
    public void GetItemTypeMapsEachKind(NotificationTypes type, NotificationItemTypes expected)
    {
        // TaskCreated maps to Task, NeedsAttention to Robot and PriceQuoteApprovedByClient to
        // Agreement. RevenueTracking has no item, so it maps to None.
        Assert.Equal(expected, type.GetItemType());
    }

    [Fact]
    public void ArgumentStringDecryptsToTheValuesSetAndLeavesOutEmptyText()
    {
        var request = new NotificationRequest
        {
            NotificationType = NotificationTypes.RobotHidden,
            ClientContactIds = new List<int> { 3, 7 },
            UserIds = null,
            ChannelIds = new List<int> { 4 },
            TypeIds = new List<int>(),
            Subject = "",
            CreatedBy = 9,
            RelatedItem = "Robot A",
            RelatedItemType = RelatedItemTypes.Robot,
        };

        // Parsing the built string with the same query parser the API side relies on checks that
        // the encrypted values survive URL encoding.
        var query = HttpUtility.ParseQueryString(request.BuildArgumentString());

        // Enum values are sent as their numbers.
        Assert.Equal("22", Crypto.Decrypt(query["notificationtype"]));
        Assert.Equal("3,7", Crypto.Decrypt(query["clientcontacts"]));
        // Null and empty id lists both come through as a present but empty value, not as an
        // encrypted one.
        Assert.Equal("", query["users"]);
        Assert.Equal("4", Crypto.Decrypt(query["channels"]));
        Assert.Equal("", query["types"]);
        // The empty Subject and the unset Message are both left out entirely, so the parsed query
        // returns null for them.
        Assert.Null(query["subject"]);
        Assert.Null(query["message"]);
        Assert.Equal("9", Crypto.Decrypt(query["createdby"]));
        Assert.Equal("Robot A", Crypto.Decrypt(query["relateditem"]));
        Assert.Equal("1", Crypto.Decrypt(query["relateditemtype"]));
    }
}
