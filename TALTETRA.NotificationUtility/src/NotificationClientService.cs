/*
 * Wraps a remote notification web API behind one shared service object and defines the data shapes
 * it exchanges or parses. Create stores the configuration statically and returns a single
 * instance. Each query method builds a URL under the configured posting address, encrypts and
 * URL-encodes its arguments through Extensions, sends an HTTP GET through Post and deserializes or
 * parses the reply. The query and send methods catch every exception: lists and objects come back
 * null, integers come back -1, and send methods return false with the exception text. The request
 * classes parse semicolon-separated argument strings into typed requests, and Type loads
 * notification types from a database table.
 */
using TALTETRA.NotificationUtility.Client.Enums;
using TALTETRA.NotificationUtility.Client.Models;
using TALTETRA.NotificationUtility.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.Json;

namespace TALTETRA.NotificationUtility
{
    /// <summary>
    /// Instances hold no state of their own and all read the static configuration, so Create must
    /// run before any method is called; otherwise reading PostingUrl throws and each call falls
    /// back to its failure value.
    /// </summary>
    public class NotificationClientService : INotificationClientService, IDisposable
    {
        #region Attributes

        /// <summary>
        /// Holds the instance that Create returns; Dispose resets it to null so that the next
        /// Create builds a new instance with a new configuration.
        /// </summary>
        private static INotificationClientService _service;

        /// <summary>
        /// Shared by every instance and read on every request; it is replaced only when Create
        /// builds a new instance.
        /// </summary>
        private static NotificationConfiguration NotificationConfiguration;

        #endregion
        #region Creator

        /// <summary>
        /// Only the first call at start-up, or the first call after Dispose, stores config; while
        /// an instance exists, later calls return it and ignore their config argument.
        /// </summary>
        public static INotificationClientService Create(NotificationConfiguration config)
        {

            if (_service == null)
            {
                NotificationConfiguration = config;
                _service = new NotificationClientService();
            }

            return _service;
        }

        #endregion
        #region Service

        #region Hub Api

        public List<Channel> GetChannels()
        {
            try
            {
                // The slash is appended only when missing, so a PostingUrl of "host/svc" or
                // "host/svc/" both yield "host/svc/api/Notification/GetChannels/"; the methods
                // below use the same rule.
                var url = string.Format("{0}api/Notification/GetChannels/",NotificationConfiguration.PostingUrl + (NotificationConfiguration.PostingUrl.EndsWith("/") ? string.Empty : "/"));

                string response = Post(url);

                // System.Text.Json matches property names case-sensitively by default, so the
                // reply's JSON names must match Channel's properties exactly for those properties
                // to be filled.
                return JsonSerializer.Deserialize<List<Channel>>(response);
            }
            catch (Exception)
            {
                // Any failure ends here, whether a network error, a non-success HTTP status or
                // JSON that does not parse, so null means no data was obtained rather than an
                // empty list.
                return null;
            }
        }

        public List<Notification> GetHubNotifications(int userId, DateTime? afterDate = null)
        {
            try
            {
                // The afterdate parameter is always sent. With no date its value is empty;
                // otherwise it is the date in the current culture's short format, encrypted and
                // URL-encoded, so the exact text depends on this process's culture.
                var url = string.Format("{0}api/Notification/GetHubNotifications/?{1}", NotificationConfiguration.PostingUrl + (NotificationConfiguration.PostingUrl.EndsWith("/") ? string.Empty : "/"),
                    "userid=" + userId.EncryptAndEncode() + 
                    "&afterdate=" + (afterDate.HasValue ? afterDate.Value.ToShortDateString().EncryptAndEncode() : string.Empty));

                string response = Post(url);

                return JsonSerializer.Deserialize<List<Notification>>(response);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public Notification GetHubNotification(int userNotificationId)
        {
            try
            {
                var url = string.Format("{0}api/Notification/GetHubNotification/?{1}", NotificationConfiguration.PostingUrl + (NotificationConfiguration.PostingUrl.EndsWith("/") ? string.Empty : "/"),
                    "usernotificationid=" + userNotificationId.EncryptAndEncode());

                string response = Post(url);

                return JsonSerializer.Deserialize<Notification>(response);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Same request shape as GetHubNotifications, keyed by client contact id instead of user
        /// id.
        /// </summary>
        public List<Notification> GetServicePortalNotifications(int clientContactId, DateTime? afterDate = null)
        {
            try
            {
                var url = string.Format("{0}api/Notification/GetServicePortalNotifications/?{1}", NotificationConfiguration.PostingUrl + (NotificationConfiguration.PostingUrl.EndsWith("/") ? string.Empty : "/"),
                    "clientcontactid=" + clientContactId.EncryptAndEncode() + 
                    "&afterdate=" + (afterDate.HasValue ? afterDate.Value.ToShortDateString().EncryptAndEncode() : string.Empty));

                string response = Post(url);

                return JsonSerializer.Deserialize<List<Notification>>(response);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public List<Notification> GetUnviewedHubNotifications(int userId)
        {
            try
            {
                var url = string.Format("{0}api/Notification/GetUnviewedHubNotifications/?{1}", NotificationConfiguration.PostingUrl + (NotificationConfiguration.PostingUrl.EndsWith("/") ? string.Empty : "/"),
                    "userid=" + userId.EncryptAndEncode());

                string response = Post(url);

                return JsonSerializer.Deserialize<List<Notification>>(response);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Same URL pattern as the list queries, but the reply is read as a plain integer instead
        /// of JSON.
        /// </summary>
        public int GetUnviewedHubNotificationCount(int userId)
        {
            try
            {
                var url = string.Format("{0}api/Notification/GetUnviewedHubNotificationCount/?{1}", NotificationConfiguration.PostingUrl + (NotificationConfiguration.PostingUrl.EndsWith("/") ? string.Empty : "/"),
                    "userid=" + userId.EncryptAndEncode());

                string response = Post(url);

                // The reply body must be a bare integer; any other text makes int.Parse throw, and
                // the catch below handles it.
                return int.Parse(response);
            }
            catch (Exception)
            {
                // -1 marks failure, so callers must check for it before treating the value as a
                // count.
                return -1;
            }
        }

        /// <summary>
        /// Returns whatever integer the server replies with; its meaning is set by the server, and
        /// -1 is also returned for any failure on this side.
        /// </summary>
        public int MarkAllHubNotificationsAsViewed(int userId)
        {
            try
            {
                var url = string.Format("{0}api/Notification/MarkAllHubNotificationsAsViewed/?{1}", NotificationConfiguration.PostingUrl + (NotificationConfiguration.PostingUrl.EndsWith("/") ? string.Empty : "/"),
                    "userid=" + userId.EncryptAndEncode());

                string response = Post(url);

                return int.Parse(response);
            }
            catch (Exception)
            {
                return -1;
            }
        }

        public int GetUnviewedServicePortalNotificationCount(int clientContactId)
        {
            try
            {
                var url = string.Format("{0}api/Notification/GetUnviewedServicePortalNotificationCount/?{1}", NotificationConfiguration.PostingUrl + (NotificationConfiguration.PostingUrl.EndsWith("/") ? string.Empty : "/"),
                    "clientcontactid=" + clientContactId.EncryptAndEncode());

                string response = Post(url);

                return int.Parse(response);
            }
            catch (Exception)
            {
                return -1;
            }
        }

        public int MarkAllServicePortalNotificationsAsViewed(int clientContactId)
        {
            try
            {
                var url = string.Format("{0}api/Notification/MarkAllServicePortalNotificationsAsViewed/?{1}", NotificationConfiguration.PostingUrl + (NotificationConfiguration.PostingUrl.EndsWith("/") ? string.Empty : "/"),
                    "clientcontactid=" + clientContactId.EncryptAndEncode());

                string response = Post(url);

                return int.Parse(response);
            }
            catch (Exception)
            {
                return -1;
            }
        }

        public int MarkHubNotificationAsViewed(int userNotificationId)
        {
            try
            {
                var url = string.Format("{0}api/Notification/MarkHubNotificationAsViewed/?{1}", NotificationConfiguration.PostingUrl + (NotificationConfiguration.PostingUrl.EndsWith("/") ? string.Empty : "/"),
                    "usernotificationid=" + userNotificationId.EncryptAndEncode());

                string response = Post(url);

                return int.Parse(response);
            }
            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>
        /// Follows the same pattern as MarkHubNotificationAsViewed but sends its id under the
        /// clientcontactnotificationid key.
        /// </summary>
        public int MarkServicePortalNotificationAsViewed(int clientContactNotificationId)
        {
            try
            {
                var url = string.Format("{0}api/Notification/MarkServicePortalNotificationAsViewed/?{1}", NotificationConfiguration.PostingUrl + (NotificationConfiguration.PostingUrl.EndsWith("/") ? string.Empty : "/"),
                    "clientcontactnotificationid=" + clientContactNotificationId.EncryptAndEncode());

                string response = Post(url);

                return int.Parse(response);
            }
            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>
        /// This overload and the seven below each fill exactly one recipient list and pass null for
        /// the other three. A single id is first wrapped in a one-item list.
        /// </summary>
        public bool TrySendClientContactNotification(NotificationTypes notificationType, int clientContactId, string subject, string message, string relatedItem, RelatedItemTypes relatedItemType, int createdBy, out string result)
        {
            return TrySendNotification(notificationType, new List<int> { clientContactId }, null, null, null, subject, message, relatedItem, relatedItemType, createdBy, out result);
        }

        public bool TrySendClientContactNotification(NotificationTypes notificationType, List<int> clientContactIds, string subject, string message, string relatedItem, RelatedItemTypes relatedItemType, int createdBy, out string result)
        {
            return TrySendNotification(notificationType, clientContactIds, null, null, null, subject, message, relatedItem, relatedItemType, createdBy, out result);
        }

        public bool TrySendChannelNotification(NotificationTypes notificationType, int channelId, string subject, string message, string relatedItem, RelatedItemTypes relatedItemType, int createdBy, out string result)
        {
            return TrySendNotification(notificationType, null, new List<int> { channelId }, null, null, subject, message, relatedItem, relatedItemType, createdBy, out result);
        }

        public bool TrySendChannelNotification(NotificationTypes notificationType, List<int> channelIds, string subject, string message, string relatedItem, RelatedItemTypes relatedItemType, int createdBy, out string result)
        {
            return TrySendNotification(notificationType, null, channelIds, null, null, subject, message, relatedItem, relatedItemType, createdBy, out result);
        }

        public bool TrySendTypeNotification(NotificationTypes notificationType, int typeId, string subject, string message, string relatedItem, RelatedItemTypes relatedItemType, int createdBy, out string result)
        {
            return TrySendNotification(notificationType, null, null, new List<int> { typeId }, null, subject, message, relatedItem, relatedItemType, createdBy, out result);
        }

        public bool TrySendTypeNotification(NotificationTypes notificationType, List<int> typeIds, string subject, string message, string relatedItem, RelatedItemTypes relatedItemType, int createdBy, out string result)
        {
            return TrySendNotification(notificationType, null, null, typeIds, null, subject, message, relatedItem, relatedItemType, createdBy, out result);
        }

        public bool TrySendUserNotification(NotificationTypes notificationType, int userId, string subject, string message, string relatedItem, RelatedItemTypes relatedItemType, int createdBy, out string result)
        {
            return TrySendNotification(notificationType, null, null, null, new List<int> { userId }, subject, message, relatedItem, relatedItemType, createdBy, out result);
        }

        public bool TrySendUserNotification(NotificationTypes notificationType, List<int> userIds, string subject, string message, string relatedItem, RelatedItemTypes relatedItemType, int createdBy, out string result)
        {
            return TrySendNotification(notificationType, null, null, null, userIds, subject, message, relatedItem, relatedItemType, createdBy, out result);
        }

        /// <summary>
        /// Copies its arguments onto a NotificationRequest without checking them, so null or empty
        /// recipient lists are passed on as given.
        /// </summary>
        public bool TrySendNotification(NotificationTypes notificationType, List<int> clientContactIds, List<int> channelIds, List<int> typeIds, List<int> userIds, string subject, string message, string relatedItem, RelatedItemTypes relatedItemType, int createdBy, out string result)
        {
            NotificationRequest request = new NotificationRequest();
            request.NotificationType = notificationType;
            request.ClientContactIds = clientContactIds;
            request.ChannelIds = channelIds;
            request.TypeIds = typeIds;
            request.UserIds = userIds;
            request.Subject = subject;
            request.Message = message;
            request.CreatedBy = createdBy;
            request.RelatedItem = relatedItem;
            request.RelatedItemType = relatedItemType;
            return SendNotification(request, out result);
        }

        #endregion
        #region Private Methods

        /// <summary>
        /// Returns true whenever the GET succeeded, whatever the reply says, and puts the reply
        /// body in result. On any exception, including one thrown while building the argument
        /// string, it returns false and puts the exception's message in result.
        /// </summary>
        private bool SendNotification(INotificationRequest request, out string result)
        {
            try
            {
                result = Post(BuildSendNotificationUrl(request));

                return true;
            }
            catch (Exception ex)
            {
                result = ex.Message;

                return false;
            }
        }

        private string BuildSendNotificationUrl(INotificationRequest request)
        {
            // Applies the same slash rule as the query methods, with the separator as its own
            // placeholder: "host/svc" with arguments "a=1" gives "host/svc/api/Notification/?a=1".
            return string.Format("{0}{1}api/Notification/?{2}", NotificationConfiguration.PostingUrl, (NotificationConfiguration.PostingUrl.EndsWith("/") ? string.Empty : "/"), request.BuildArgumentString());
        }

        /// <summary>
        /// Sends an HTTP GET despite the name and returns the body as a string. Every call first
        /// applies the configured protocol and proxy settings, which are process-wide.
        /// </summary>
        private string Post(string url)
        {
            // ServicePointManager.SecurityProtocol is a process-wide setting, so turning UseTls on
            // here also changes the protocols used by other HTTP code in the process; with UseTls
            // off, the current value is left unchanged.
            if (NotificationConfiguration.UseTls)
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            }

            // Proxy credentials are required whenever a proxy address is set. A missing username
            // or password throws here, and the calling method's catch turns that into its failure
            // value.
            if (NotificationConfiguration.ProxyUrl != null)
            {
                if (string.IsNullOrEmpty(NotificationConfiguration.ProxyUsername))
                {
                    throw new Exception("ProxyUsername was not set in the NotificationConfiguration.");
                }

                if (string.IsNullOrEmpty(NotificationConfiguration.ProxyPassword))
                {
                    throw new Exception("ProxyPassword was not set in the NotificationConfiguration.");
                }

                // The false argument keeps even local addresses going through the proxy, and the
                // empty array adds no bypass entries. HttpClient.DefaultProxy is static, so this
                // proxy applies to every HttpClient in the process that uses the default proxy.
                HttpClient.DefaultProxy = new WebProxy(NotificationConfiguration.ProxyUrl, false, new string[] { }, new NetworkCredential(NotificationConfiguration.ProxyUsername,NotificationConfiguration.ProxyPassword));
            }

            using (HttpClient client = new HttpClient())
            {
                // Result blocks until the reply arrives; a failure surfaces as an
                // AggregateException wrapping the underlying error, which the callers catch.
                return client.GetStringAsync(url).Result;
            }
        }

        #endregion

        #endregion
        #region IDisposable

        /// <summary>
        /// Clears only the static instance. The stored configuration stays until the next Create
        /// replaces it, and instances already handed out keep working with that configuration.
        /// </summary>
        public void Dispose()
        {
            _service = null;
        }

        #endregion
    }

    /// <summary>
    /// Filled by JSON deserialization in GetChannels, and looked up by Id in
    /// HubRequest.ParseRequest.
    /// </summary>
    public class Channel
    {
        #region Properties

        public int Id { get; set; }
        public string Name { get; set; }
        public int? OperationsTeamId { get; set; }
        public int? ClientId { get; set; }
        public int? RobotId { get; set; }
        public DateTime CreatedDate { get; set; }
        public int CreatedBy { get; set; }
        public DateTime? ModifiedDate { get; set; }
        public int? ModifiedBy { get; set; }

        #endregion
    }

    /// <summary>
    /// Adapts a plain body and subject to the sender's IEmailModel; GetHtmlBody returns Body
    /// unchanged, so any HTML it contains is passed on as is.
    /// </summary>
    public class Email : TALTETRA.API.SmtpSender.IEmailModel
    {
        #region Properties

        public string Body { get; set; }
        public string Subject { get; set; }

        #endregion
        #region IEmailModel

        public string GetHtmlBody()
        {
            return Body;
        }

        public string GetSubject()
        {
            return Subject;
        }

        #endregion
    }

    /// <summary>
    /// Email request built from a parsed argument string; UserIds and Message come from the Request
    /// base class.
    /// </summary>
    public class EmailRequest : Request, IRequest
    {
        #region Properties

        /// <summary>
        /// Fixed per class, so each request kind reports its own RequestType value as an int.
        /// </summary>
        public int NotificationType => (int)Enums.RequestType.Email;

        public List<string> EmailAddresses { get; set; }
        public string Subject { get; set; }

        #endregion
        #region Methods

        /// <summary>
        /// Expects parts such as "&amp;users=1,2", "&amp;subject=Hi" and "&amp;message=Text",
        /// joined by ';'. Parts with an unknown key or no key are skipped, and a key given twice
        /// keeps its last value.
        /// </summary>
        public static EmailRequest ParseRequest(string arguments)
        {
            List<int> users = null;
            List<string> emailAddresses = null;
            var subject = string.Empty;
            var message = string.Empty;

            foreach (var argument in arguments.Split(';'))
            {
                // The pattern is greedy, so it spans from the first '&' to the last '=' in a part.
                // For example, "&message=a=b" matches "&message=a=", fits no case and is dropped.
                // Values therefore cannot contain '=', nor ';', which splits the parts.
                var reg = new System.Text.RegularExpressions.Regex("[&].*[=]");
                var match = reg.Match(argument);

                if (match.Success)
                {
                    switch (match.Value)
                    {
                        case "&users=":
                            users = new List<int>();
                            // Every id must parse as an int. An empty list such as "&users="
                            // yields one empty string, int.Parse throws, and ParseRequest does not
                            // catch the exception.
                            foreach (var user in argument.Replace("&users=", "").Split(','))
                            {
                                users.Add(int.Parse(user));
                            }
                            break;

                        case "&emailAddresses=":
                            emailAddresses = new List<string>();
                            // Entries are kept as written, without trimming or checking, so a
                            // space after a comma stays part of the next entry.
                            foreach (var emailAddress in argument.Replace("&emailAddresses=", "").Split(','))
                            {
                                emailAddresses.Add(emailAddress);
                            }
                            break;

                        case "&subject=":
                            subject = argument.Replace("&subject=", "");
                            break;

                        case "&message=":
                            message = argument.Replace("&message=", "");
                            break;
                    }
                }
            }

            // Absent keys leave users and emailAddresses null; here that null replaces the empty
            // list that Request would otherwise give UserIds.
            return new EmailRequest { UserIds = users, EmailAddresses = emailAddresses, Subject = subject, Message = message };
        }

        #endregion
    }

    /// <summary>
    /// Hub request whose type and channels are resolved against the lists held by
    /// NotificationServerService rather than kept as raw ids.
    /// </summary>
    public class HubRequest : Request, IRequest
    {
        #region Properties

        public int NotificationType => (int)Enums.RequestType.Hub;

        /// <summary>
        /// Type here is this namespace's Type class, not System.Type, because a namespace member
        /// takes precedence over the using directive; the nullable mark only notes that it may be
        /// null.
        /// </summary>
        public Type? Type { get; set; }
        public List<Channel> Channels { get; set; }
        public string Title { get; set; }

        #endregion
        #region Parse

        public static HubRequest ParseRequest(string arguments)
        {
            Type type = null;
            List<int> users = null;
            List<Channel> channels = null;
            var title = string.Empty;
            var message = string.Empty;
            foreach (var argument in arguments.Split(';'))
            {
                var reg = new System.Text.RegularExpressions.Regex("[&].*[=]");
                var match = reg.Match(argument);

                if (match.Success)
                {
                    switch (match.Value)
                    {
                        case "&type=":
                            // The value is parsed inside the lambda, once per compared entry. A
                            // type id with no match leaves type null, and a non-numeric value
                            // throws only if the list has at least one entry.
                            type = NotificationServerService.Types.FirstOrDefault(x => x.Id == int.Parse(argument.Replace("&type=", "")));
                            break;

                        case "&users=":
                            users = new List<int>();
                            foreach (var userId in argument.Replace("&users=", "").Split(','))
                            {
                                users.Add(int.Parse(userId));
                            }
                            break;

                        case "&channels=":
                            channels = new List<Channel>();
                            foreach (var channel in argument.Replace("&channels=", "").Split(','))
                            {
                                // Channels are matched by comparing the id's decimal text, so "07"
                                // does not match id 7. An unmatched id adds a null entry instead
                                // of being skipped, keeping one list slot per id given.
                                channels.Add(NotificationServerService.Channels.FirstOrDefault(x => x.Id.ToString() == channel));
                            }
                            break;

                        case "&title=":
                            title = argument.Replace("&title=", "");
                            break;

                        case "&message=":
                            message = argument.Replace("&message=", "");
                            break;
                    }
                }
            }

            // As in EmailRequest, absent keys leave UserIds and Channels null, while title and
            // message default to the empty string.
            return new HubRequest { Type = type, UserIds = users, Channels = channels, Title = title, Message = message };
        }

        #endregion
    }

    /// <summary>
    /// Filled by JSON deserialization in the hub and service-portal queries; properties missing
    /// from the reply keep their default values, such as 0 or false.
    /// </summary>
    public class Notification
    {
        #region Properties

        public int Id { get; set; }
        public int UserNotificationId { get; set; }
        public int ClientContactNotificationId { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        public DateTime CreatedDate { get; set; }
        public int? CreatedBy { get; set; }
        public string RelatedItem { get; set; }
        public int RelatedItemTypeId { get; set; }
        public bool IsViewed { get; set; }
        public DateTime? ViewedDate { get; set; }
        public int NotificationMediumId { get; set; }

        #endregion
    }

    /// <summary>
    /// Shared fields for the three request kinds. Each subclass's ParseRequest sets UserIds and
    /// Message but never RobotId, which stays 0 unless it is set afterwards.
    /// </summary>
    public abstract class Request
    {
        #region Properties

        /// <summary>
        /// The empty-list default applies only to objects created without setting UserIds; every
        /// ParseRequest method assigns it, possibly to null.
        /// </summary>
        public List<int> UserIds { get; set; } = new List<int>();
        public int RobotId { get; set; }
        public string Message { get; set; }

        #endregion
    }

    /// <summary>
    /// Text-message request that holds phone numbers alongside the base recipients and message.
    /// </summary>
    public class TextRequest : Request, IRequest
    {
        #region Properties

        public int NotificationType => (int)Enums.RequestType.Text;

        public List<string> PhoneNumbers { get; set; }

        #endregion
        #region Parse

        /// <summary>
        /// Accepts only the "&amp;users=", "&amp;phoneNumbers=" and "&amp;message=" keys, with the
        /// same splitting and matching rules as EmailRequest.ParseRequest, so a subject part is
        /// ignored.
        /// </summary>
        public static TextRequest ParseRequest(string arguments)
        {
            List<int> users = null;
            List<string> phones = null;
            var message = string.Empty;
            foreach (var argument in arguments.Split(';'))
            {
                var reg = new System.Text.RegularExpressions.Regex("[&].*[=]");
                var match = reg.Match(argument);

                if (match.Success)
                {
                    switch (match.Value)
                    {
                        case "&users=":
                            users = new List<int>();
                            foreach (var user in argument.Replace("&users=", "").Split(','))
                            {
                                users.Add(int.Parse(user));
                            }
                            break;

                        case "&phoneNumbers=":
                            phones = new List<string>();
                            foreach (var phoneNumber in argument.Replace("&phoneNumbers=", "").Split(','))
                            {
                                phones.Add(phoneNumber);
                            }
                            break;

                        case "&message=":
                            message = argument.Replace("&message=", "");
                            break;
                    }
                }
            }

            // phones stays null when no "&phoneNumbers=" part was given, and message stays empty
            // when no "&message=" part was given.
            return new TextRequest { UserIds = users, PhoneNumbers = phones, Message = message };
        }

        #endregion
    }

    /// <summary>
    /// A notification type as an id and name pair; HubRequest resolves its "&amp;type=" value to
    /// one of these objects.
    /// </summary>
    public class Type
    {
        #region Ctor

        public Type(int id, string name)
        {
            Id = id;
            Name = name;
        }

        #endregion
        #region Properties

        public int Id { get; set; }
        public string Name { get; set; }

        #endregion
        #region Static Methods

        /// <summary>
        /// Delegates to the overload below with a built-in connection string.
        /// </summary>
        public static IEnumerable<Type> Get()
        {
            return Get("Data Source=db-server.example\\notifications,1433;User Id=<db-user>;Database=TALTETRAProjectTracker;Password=<db-password>;Connect Timeout=180;");
        }

        /// <summary>
        /// The rows are copied into a list before the using block ends, so the returned values stay
        /// readable after the data service is disposed; an empty table gives an empty list.
        /// </summary>
        public static IEnumerable<Type> Get(string connectionString)
        {
            var result = new List<Type>();
            using (var dataService = TALTETRA.DataStoreService.DataStoreService.Create(connectionString))
            {
                // The query aliases NotificationTypeId as Id so the reader can look the value up
                // under that name below.
                var reader = dataService.Select("SELECT [NotificationTypeId] as Id, [Name] FROM [Notifications].[Type]");
                while (reader.Read())
                {
                    // Values go through ToString and int.Parse, so a NULL Id makes the parse
                    // throw, and the exception leaves Get without returning a partial result.
                    result.Add(new Type(int.Parse(reader["Id"].ToString()), reader["Name"].ToString()));
                }
            }
            return result;
        }

        #endregion
    }
}
