/*
 * Stores notifications in a database and answers queries about them, either for internal users
 * ("hub" rows) or for client contacts ("service portal" rows). Callers get one shared instance
 * through GetService, which keeps the connection string. Every method opens its own data store
 * connection with that string, inside a using block. CreateNotification works out recipients from
 * users, channels and channel types, writes one Notification row and then one row per client
 * contact. It then sends each user their copy through the medium and time window their preferences
 * allow. The DecryptAnd methods decrypt and parse their string arguments, then call the matching
 * plain method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TALTETRA.API.SmsSender;
using TALTETRA.API.SmtpSender;
using TALTETRA.DataStoreService;
using TALTETRA.EncryptionUtility;
using TALTETRA.NotificationUtility.Client.Enums;
using TALTETRA.NotificationUtility.Client.Models;

namespace TALTETRA.NotificationUtility
{
	using DataStoreService = global::TALTETRA.DataStoreService.DataStoreService;
	using EncryptionUtility = global::TALTETRA.EncryptionUtility.EncryptionUtility;

	/// <summary>
	/// One instance is shared through the static _service field. Dispose clears that field together
	/// with the static lists, so the next GetService call builds a fresh instance.
	/// </summary>
	public class NotificationServerService : INotificationServerService, IDisposable
	{
		/// <summary>
		/// Set lazily by GetService and reset only by Dispose.
		/// </summary>
		private static INotificationServerService _service;

		/// <summary>
		/// Passed to DataStoreService.Create on every database call, so each operation opens and
		/// disposes its own connection.
		/// </summary>
		private string ConnectionString { get; set; }
		/// <summary>
		/// Static and shared by all instances; Dispose sets it to null.
		/// </summary>
		public static List<Type> Types;
		public static List<Channel> Channels;

		/// <summary>
		/// Takes the connection string from the NOTIFICATION_CONNECTION_STRING environment
		/// variable. Once an instance exists, the value no longer matters.
		/// </summary>
		public static INotificationServerService GetService()
		{
			return GetService(Environment.GetEnvironmentVariable("NOTIFICATION_CONNECTION_STRING"));
		}

		/// <summary>
		/// The connectionString argument only matters on the first call, when _service is still
		/// null. Later calls return the existing instance and ignore it until Dispose clears the
		/// field.
		/// </summary>
		public static INotificationServerService GetService(string connectionString)
		{
			try
			{
				if (_service == null)
				{
					_service = new NotificationServerService(connectionString);
				}
			}
			catch (Exception ex)
			{
				// Any constructor failure comes back as a plain Exception carrying only the
				// prefixed message text.
				throw new Exception("NotificationService - GetService: " + ex.Message);
			}
			return _service;
		}

		public NotificationServerService(string connectionString)
		{
			ConnectionString = connectionString;
		}

		#region Notification Utility Functions

		/// <summary>
		/// Notification type, subject, message, related item type and creator are always decrypted,
		/// and the three numeric ones must parse as int, or int.Parse throws. Related item,
		/// contacts, users, types and channels may be blank. Those become empty strings and are
		/// never passed to Decrypt.
		/// </summary>
		public void DecryptAndCreateNotification(string encryptedNotificationType, string encryptedClientContacts, string encryptedUsers, string encryptedChannels, string encryptedTypes, string encryptedSubject,
			string encryptedMessage, string encryptedRelatedItem, string encryptedRelatedItemTypeId, string encryptedCreatedBy)
		{
			// The decrypted text is cast straight to the enum, so an integer the enum does not
			// define still passes through and is written as that number.
			var notificationType = (NotificationTypes) int.Parse(EncryptionUtility.Decrypt(encryptedNotificationType));
			var subject = EncryptionUtility.Decrypt(encryptedSubject);
			var message = EncryptionUtility.Decrypt(encryptedMessage);
			var relatedItem = !string.IsNullOrWhiteSpace(encryptedRelatedItem) ? EncryptionUtility.Decrypt(encryptedRelatedItem) : String.Empty;
			var relatedItemTypeId = (RelatedItemTypes)int.Parse(EncryptionUtility.Decrypt(encryptedRelatedItemTypeId));
			var createdBy = int.Parse(EncryptionUtility.Decrypt(encryptedCreatedBy));
			var clientContacts = !string.IsNullOrWhiteSpace(encryptedClientContacts) ? EncryptionUtility.Decrypt(encryptedClientContacts) : string.Empty;
			var users = !string.IsNullOrWhiteSpace(encryptedUsers) ? EncryptionUtility.Decrypt(encryptedUsers) : string.Empty;
			var types = !string.IsNullOrWhiteSpace(encryptedTypes) ? EncryptionUtility.Decrypt(encryptedTypes) : string.Empty;
			var channels = !string.IsNullOrWhiteSpace(encryptedChannels) ? EncryptionUtility.Decrypt(encryptedChannels) : string.Empty;

			CreateNotification(notificationType, clientContacts, users, channels, types, subject, message, relatedItem, relatedItemTypeId, createdBy);
		}

		/// <summary>
		/// Recipients come from four inputs. Client contacts are a comma-separated id list. Users
		/// come from an id list, plus everyone subscribed to the listed channels. Channels are the
		/// listed channel ids plus the channels found for the listed channel type ids. If nothing
		/// yields a user or a contact, nothing is written.
		/// </summary>
		public void CreateNotification(NotificationTypes notificationType, string clientContacts, string users, string channels, string types, string subject, string message, string relatedItem, RelatedItemTypes relatedItemTypeId, int createdBy)
		{
			try
			{
				var clientContactList = new List<int>();
				if (!string.IsNullOrWhiteSpace(clientContacts))
				{
					// int.Parse accepts surrounding spaces, so "1, 2" gives [1, 2], but an empty
					// piece such as in "1,,2" or "1,2," throws FormatException. Contact ids are
					// not deduplicated, so "5,5" produces two ClientContactNotification rows for
					// contact 5.
					var clientContactSplit = clientContacts.Split(',').Select(u => int.Parse(u)).ToList();
					clientContactList.AddRange(clientContactSplit);
				}

				var userList = new List<int>();
				var userSplit = new List<int>();
				var channelSplit = new List<int>();
				var typeSplit = new List<int>();

				if (!string.IsNullOrWhiteSpace(users))
				{
					userSplit = users.Split(',').Select(u => int.Parse(u)).ToList();
					userList.AddRange(userSplit);
				}

				if (!string.IsNullOrWhiteSpace(types))
				{
					typeSplit = types.Split(',').Select(t => int.Parse(t)).ToList();
					// Re-joining the parsed ints means only digits and commas reach the IN list.
					// For example, " 3, 4" becomes "3,4".
					var typeString = string.Join(",", typeSplit);

					using (var dataService = DataStoreService.Create(ConnectionString))
					{
						// Maps each channel type id to its channel ids. The results are collected
						// into channelSplit, and the explicit channels are added after them.
						var channelReader = dataService.Select("SELECT ChannelId FROM Notifications.ChannelType WHERE ChannelTypeId IN (" + typeString + ")");

						while (channelReader.HasRows && channelReader.Read())
						{
							channelSplit.Add(int.Parse(channelReader["ChannelId"].ToString()));
						}
					}
				}

				if (!string.IsNullOrWhiteSpace(channels))
				{
					var channelList = channels.Split(',').Select(c => int.Parse(c)).ToList();
					channelSplit.AddRange(channelList);
				}

				// Without this check, an empty channelSplit would produce an empty IN () list, so
				// the lookup only runs when there is at least one channel.
				if (channelSplit.Count > 0)
				{
					var channelString = string.Join(",", channelSplit);

					using (var dataService = DataStoreService.Create(ConnectionString))
					{
						using (var userReader = dataService.Select("SELECT UserId FROM Notifications.ChannelUser WHERE NotificationChannelId IN (" + channelString + ")"))
						{

							while (userReader.HasRows && userReader.Read())
							{
								userList.Add(int.Parse(userReader["UserId"].ToString()));
							}
						}
					}
				}

				// A user both listed directly and subscribed to a channel, or subscribed to two
				// channels, is kept once here. This makes each user get at most one pass through
				// the preference loop.
				userList = userList.Distinct().ToList();

				// Returning before the insert means a request with no resolvable recipients leaves
				// no orphan Notification row.
				if (userList.Count == 0 && clientContactList.Count == 0)
				{
					return;
				}

				// One connection serves every remaining insert and preference query for this
				// notification. It is disposed when the try block exits.
				using var dataService1 = DataStoreService.Create(ConnectionString);

				// String values are wrapped in single quotes with each quote doubled, so "Bob's"
				// becomes 'Bob''s'. A null subject, message or item interpolates as nothing,
				// giving an empty literal ''. The creation time is UTC, formatted as yyyy-MM-dd
				// HH:mm:ss.
				var insertNotification = $"INSERT INTO [Notifications].[Notification] (NotificationTypeId, Title, Message, Item, ItemTypeId, CreatedDate, CreatedBy) " +
				                         $"VALUES ({(int)notificationType}, '{subject?.Replace("'", "''")}', '{message?.Replace("'", "''")}', '{relatedItem?.Replace("'", "''")}', {(int)relatedItemTypeId}, '{DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss")}', {createdBy});";

				// The value returned by Insert is used as the new NotificationId for all child
				// rows. The code treats -1 as failure.
				var notificationId = dataService1.Insert(insertNotification);

				if (notificationId == -1)
				{
					throw new Exception("Failed to add Notification: SQL statement - " + insertNotification);
				}

				// Every client contact gets a row regardless of preferences. Contacts are not run
				// through the day, time or medium checks that users are.
				foreach (var contactId in clientContactList)
				{
					var insertContact = $"INSERT INTO [Notifications].[ClientContactNotification] (ClientContactId, NotificationId, CreatedDate) " +
					                    $"VALUES ({contactId}, {notificationId}, '{DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss")}');";

					var notificationResult = dataService1.Insert(insertContact);

					if (notificationResult == -1)
					{
						throw new Exception("Failed to add ClientContactNotification: SQL statement - " + insertContact);
					}
				}

				// A user with no Preference rows gets nothing at all. A user with several rows is
				// handled once per row, so two passing Email rows send two emails.
				foreach (var userId in userList)
				{
					var preferences = new List<Object>();

					// Each row becomes an anonymous object. The bool columns must read as text
					// bool.Parse accepts, and the time columns as text TimeSpan.Parse accepts.
					using (var preferenceReader  = dataService1.Select("SELECT * FROM Notifications.Preference WHERE UserId = " + userId))
					{
						while (preferenceReader.HasRows && preferenceReader.Read())
						{
							var preference = new
							{
								UserId = int.Parse(preferenceReader["UserId"].ToString()),
								NotificationMediumId = int.Parse(preferenceReader["NotificationMediumId"].ToString()),
								SendSunday = bool.Parse(preferenceReader["SendSunday"].ToString()),
								SendMonday = bool.Parse(preferenceReader["SendMonday"].ToString()),
								SendTuesday = bool.Parse(preferenceReader["SendTuesday"].ToString()),
								SendWednesday = bool.Parse(preferenceReader["SendWednesday"].ToString()),
								SendThursday = bool.Parse(preferenceReader["SendThursday"].ToString()),
								SendFriday = bool.Parse(preferenceReader["SendFriday"].ToString()),
								SendSaturday = bool.Parse(preferenceReader["SendSaturday"].ToString()),
								AvailabilityStartTime = TimeSpan.Parse(preferenceReader["AvailabilityStartTime"].ToString()),
								AvailabilityEndTime = TimeSpan.Parse(preferenceReader["AvailabilityEndTime"].ToString())
							};

							preferences.Add(preference);
						}
					}

					// The elements are anonymous types held as object, so dynamic is what lets the
					// loop read their properties at run time.
					foreach (dynamic preference in preferences)
					{
						// All day and time checks use UTC, not the user's local time.
						var dayOfWeek = DateTime.UtcNow.DayOfWeek;
						
						// A case matches only when today is that day and the flag for that day is
						// false. For example, on a Tuesday with SendTuesday false, the preference
						// is skipped. With SendTuesday true, no case matches and execution falls
						// past the switch.
						switch (dayOfWeek)
						{
							case DayOfWeek.Sunday when !preference.SendSunday:
							case DayOfWeek.Monday when !preference.SendMonday:
							case DayOfWeek.Tuesday when !preference.SendTuesday:
							case DayOfWeek.Wednesday when !preference.SendWednesday:
							case DayOfWeek.Thursday when !preference.SendThursday:
							case DayOfWeek.Friday when !preference.SendFriday:
							case DayOfWeek.Saturday when !preference.SendSaturday:
								continue;
						}

						var timeOfDay = DateTime.UtcNow.TimeOfDay;

						// Both ends of the window count as inside. With 08:00 to 17:00, a time of
						// 17:00:00 passes but 17:00:01 is skipped. The comparison is a plain
						// less-than or greater-than test on the time of day.
						if (timeOfDay < preference.AvailabilityStartTime || timeOfDay > preference.AvailabilityEndTime)
						{
							continue;
						}

						// Only the Hub medium writes a UserNotification row, which is what the hub
						// queries below read. Email and Text send right away and store no per-user
						// row. Any other medium id matches no branch and is ignored.
						if (preference.NotificationMediumId == (int) NotificationMediums.Hub)
						{
							var insertUser = "INSERT INTO [Notifications].[UserNotification] (UserId, NotificationId, NotificationMediumId, CreatedDate) " +
							                 $"VALUES ({userId}, {notificationId}, {preference.NotificationMediumId}, '{DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss")}');";

							var notificationResult = dataService1.Insert(insertUser);

							if (notificationResult == -1)
							{
								throw new Exception("Failed to add UserNotification: SQL statement - " + insertUser);
							}
						}
						else if (preference.NotificationMediumId == (int)NotificationMediums.Email)
						{
							// The request holds only this one user, so email addresses are looked
							// up and sent per user and per preference row.
							var emailRequest = new EmailRequest
							{
								UserIds = new List<int>
								{
									userId
								},
								Subject = subject,
								Message = message
							};

							SendEmailNotification(emailRequest);
						}
						else if (preference.NotificationMediumId == (int)NotificationMediums.Text)
						{
							// As with email, one request per user, and only the message is sent,
							// without the subject.
							var textRequest = new TextRequest
							{
								UserIds = new List<int>
								{
									userId
								},
								Message = message
							};

							SendTextNotification(textRequest);
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Every failure above, including ones from the send methods, reaches the caller as
				// a new Exception with this prefix and the original message text only.
				throw new Exception("NotificationService - CreateNotification: " + ex.Message);
			}
		}

		/// <summary>
		/// Reads every channel row. The nullable columns OperationTeamId, ClientId, RobotId,
		/// ModifiedDate and ModifiedBy become null when the database holds DBNull.
		/// </summary>
		public List<Channel> GetChannels()
		{
			var channels = new List<Channel>();

			using (var dataService = DataStoreService.Create(ConnectionString))
			{
				var channelReader = dataService.Select("SELECT * FROM [Notifications].[Channel]");

				while (channelReader.Read())
				{
					var channel = new Channel();

					channel.Id = int.Parse(channelReader["NotificationChannelId"].ToString());
					channel.Name = channelReader["Name"].ToString();
					channel.OperationsTeamId = channelReader["OperationTeamId"] != DBNull.Value ? int.Parse(channelReader["OperationTeamId"].ToString()) : null;
					channel.ClientId = channelReader["ClientId"] != DBNull.Value ? int.Parse(channelReader["ClientId"].ToString()) : null;
					channel.RobotId = channelReader["RobotId"] != DBNull.Value ? int.Parse(channelReader["RobotId"].ToString()) : null;
					channel.CreatedDate = DateTime.Parse(channelReader["CreatedDate"].ToString());
					channel.CreatedBy = int.Parse(channelReader["CreatedBy"].ToString());
					channel.ModifiedDate = channelReader["ModifiedDate"] != DBNull.Value ? DateTime.Parse(channelReader["ModifiedDate"].ToString()) : null;
					channel.ModifiedBy = channelReader["ModifiedBy"] != DBNull.Value ? int.Parse(channelReader["ModifiedBy"].ToString()) : null;

					channels.Add(channel);
				}
			}

			return channels;
		}

		/// <summary>
		/// A blank afterDate argument means no date filter. Otherwise the decrypted text must parse
		/// as a DateTime.
		/// </summary>
		public List<Notification> DecryptAndGetHubNotifications(string encryptedUserId, string encryptedAfterDate = null)
		{
			DateTime? afterDate = string.IsNullOrWhiteSpace(encryptedAfterDate) ? null : DateTime.Parse(EncryptionUtility.Decrypt(encryptedAfterDate));
			int userId = int.Parse(EncryptionUtility.Decrypt(encryptedUserId));
			return GetHubNotifications(userId, afterDate);
		}

		/// <summary>
		/// Returns every hub row for the user, joined with its Notification. When afterDate has a
		/// value other than DateTime.MinValue, a condition on n.Date is added, so MinValue behaves
		/// like null.
		/// </summary>
		public List<Notification> GetHubNotifications(int userId, DateTime? afterDate = null)
		{
			var notifications = new List<Notification>();

			using (var dataService = DataStoreService.Create(ConnectionString))
			{
				var reader = dataService.Select("SELECT n.NotificationId, UserNotificationid, Title, Message, u.CreatedDate, CreatedBy, Item, ItemTypeId, IsViewed, ViewedDate, NotificationMediumId " +
												"FROM [Notifications].[UserNotification] u JOIN [Notifications].[Notification] n on u.NotificationId = n.NotificationId where u.UserId = " + userId + $" {(afterDate.HasValue && afterDate.Value != DateTime.MinValue ? $" AND n.Date >= '{afterDate.Value:yyyy-MM-dd HH:mm:ss}'" : String.Empty)}");

				while (reader.Read())
				{
					var notification = new Notification();

					// CreatedBy and ViewedDate map DBNull to null. ItemTypeId maps DBNull to 0.
					// The remaining columns are parsed directly and throw if they are null or
					// malformed.
					notification.Id = int.Parse(reader["NotificationId"].ToString());
					notification.UserNotificationId = int.Parse(reader["UserNotificationId"].ToString());
					notification.Title = reader["Title"].ToString();
					notification.Message = reader["Message"].ToString();
					notification.CreatedDate = DateTime.Parse(reader["CreatedDate"].ToString());
					notification.CreatedBy = reader["CreatedBy"] != DBNull.Value ? int.Parse(reader["CreatedBy"].ToString()) : null;
					notification.RelatedItem = reader["Item"].ToString();
					notification.RelatedItemTypeId = reader["ItemTypeId"] != DBNull.Value ? int.Parse(reader["ItemTypeId"].ToString()) : 0;
					notification.IsViewed = bool.Parse(reader["IsViewed"].ToString());
					notification.ViewedDate = reader["ViewedDate"] != DBNull.Value ? DateTime.Parse(reader["ViewedDate"].ToString()) : null;
					notification.NotificationMediumId = int.Parse(reader["NotificationMediumId"].ToString());

					notifications.Add(notification);
				}
			}

			return notifications;
		}
		
		/// <summary>
		/// The decrypted text must be an integer id of a UserNotification row, not of a
		/// Notification row.
		/// </summary>
		public Notification DecryptAndGetHubNotification(string encryptedUserNotificationId)
		{
			int userNotificationId = int.Parse(EncryptionUtility.Decrypt(encryptedUserNotificationId));
			return GetHubNotification(userNotificationId);
		}
		
		/// <summary>
		/// Returns null when no row matches. Only the first row is read, since UserNotificationId
		/// identifies a single row.
		/// </summary>
		public Notification GetHubNotification(int userNotificationId)
		{
			Notification notification = null;

			using (var dataService = DataStoreService.Create(ConnectionString))
			{
				var reader = dataService.Select("SELECT n.NotificationId, UserNotificationid, Title, Message, u.CreatedDate, CreatedBy, Item, ItemTypeId, IsViewed, ViewedDate, NotificationMediumId " +
				                                "FROM [Notifications].[UserNotification] u JOIN [Notifications].[Notification] n on u.NotificationId = n.NotificationId where u.UserNotificationId = " + userNotificationId);

				if (reader.Read())
				{
					notification = new Notification();

					notification.Id = int.Parse(reader["NotificationId"].ToString());
					notification.UserNotificationId = int.Parse(reader["UserNotificationId"].ToString());
					notification.Title = reader["Title"].ToString();
					notification.Message = reader["Message"].ToString();
					notification.CreatedDate = DateTime.Parse(reader["CreatedDate"].ToString());
					notification.CreatedBy = reader["CreatedBy"] != DBNull.Value ? int.Parse(reader["CreatedBy"].ToString()) : null;
					notification.RelatedItem = reader["Item"].ToString();
					notification.RelatedItemTypeId = reader["ItemTypeId"] != DBNull.Value ? int.Parse(reader["ItemTypeId"].ToString()) : 0;
					notification.IsViewed = bool.Parse(reader["IsViewed"].ToString());
					notification.ViewedDate = reader["ViewedDate"] != DBNull.Value ? DateTime.Parse(reader["ViewedDate"].ToString()) : null;
					notification.NotificationMediumId = int.Parse(reader["NotificationMediumId"].ToString());
				}
			}

			return notification;
		}

		public List<Notification> DecryptAndGetServicePortalNotifications(string encryptedClientContactId, string encryptedAfterDate = null)
		{
			DateTime? afterDate = string.IsNullOrWhiteSpace(encryptedAfterDate) ? null : DateTime.Parse(EncryptionUtility.Decrypt(encryptedAfterDate));
			int clientContactId = int.Parse(EncryptionUtility.Decrypt(encryptedClientContactId));
			return GetServicePortalNotifications(clientContactId, afterDate);
		}

		/// <summary>
		/// Works like GetHubNotifications but reads ClientContactNotification rows. Here any
		/// afterDate value, DateTime.MinValue included, adds the date condition.
		/// </summary>
		public List<Notification> GetServicePortalNotifications(int clientContactId, DateTime? afterDate = null)
		{
			var notifications = new List<Notification>();

			using (var dataService = DataStoreService.Create(ConnectionString))
			{
				var reader = dataService.Select("SELECT n.NotificationId, ClientContactNotificationId, Title, Message, u.CreatedDate, CreatedBy, Item, ItemTypeId, IsViewed, ViewedDate, NotificationMediumId " +
												"FROM [Notifications].[ClientContactNotification] u JOIN [Notifications].[Notification] n on u.NotificationId = n.NotificationId where u.ClientContactId = " + clientContactId + $" {(afterDate.HasValue ? $" AND n.Date >= '{afterDate.Value:yyyy-MM-dd HH:mm:ss}'" : String.Empty)}");

				while (reader.Read())
				{
					var notification = new Notification();

					notification.Id = int.Parse(reader["NotificationId"].ToString());
					// UserNotificationId stays unset on these results. Callers use
					// ClientContactNotificationId instead.
					notification.ClientContactNotificationId = int.Parse(reader["ClientContactNotificationId"].ToString());
					notification.Title = reader["Title"].ToString();
					notification.Message = reader["Message"].ToString();
					notification.CreatedDate = DateTime.Parse(reader["CreatedDate"].ToString());
					notification.CreatedBy = reader["CreatedBy"] != DBNull.Value ? int.Parse(reader["CreatedBy"].ToString()) : null;
					notification.RelatedItem = reader["Item"].ToString();
					notification.RelatedItemTypeId = reader["ItemTypeId"] != DBNull.Value ? int.Parse(reader["ItemTypeId"].ToString()) : 0;
					notification.IsViewed = bool.Parse(reader["IsViewed"].ToString());
					notification.ViewedDate = reader["ViewedDate"] != DBNull.Value ? DateTime.Parse(reader["ViewedDate"].ToString()) : null;
					notification.NotificationMediumId = int.Parse(reader["NotificationMediumId"].ToString());

					notifications.Add(notification);
				}
			}

			return notifications;
		}

		public List<Notification> DecryptAndGetUnviewedHubNotifications(string encryptedUserId)
		{
			int userId = int.Parse(EncryptionUtility.Decrypt(encryptedUserId));
			return GetUnviewedHubNotifications(userId);
		}

		/// <summary>
		/// Only rows with IsViewed = 0 are returned. HasRows is checked before every Read, so an
		/// empty result ends the loop at once.
		/// </summary>
		public List<Notification> GetUnviewedHubNotifications(int userId)
		{
			var notifications = new List<Notification>();

			using (var dataService = DataStoreService.Create(ConnectionString))
			{
				var reader = dataService.Select("SELECT n.NotificationId, UserNotificationId, Title, Message, u.CreatedDate, CreatedBy, Item, ItemTypeId, IsViewed, ViewedDate, NotificationMediumId " +
												"FROM [Notifications].[UserNotification] u JOIN [Notifications].[Notification] n on u.NotificationId = n.NotificationId where u.UserId = " + userId +
												" and IsViewed = 0");

				while (reader.HasRows && reader.Read())
				{
					var notification = new Notification();

					notification.Id = int.Parse(reader["NotificationId"].ToString());
					notification.UserNotificationId = int.Parse(reader["UserNotificationId"].ToString());
					notification.Title = reader["Title"].ToString();
					notification.Message = reader["Message"].ToString();
					notification.CreatedDate = DateTime.Parse(reader["CreatedDate"].ToString());
					notification.CreatedBy = reader["CreatedBy"] != DBNull.Value ? int.Parse(reader["CreatedBy"].ToString()) : null;
					notification.RelatedItem = reader["Item"].ToString();
					notification.RelatedItemTypeId = reader["ItemTypeId"] != DBNull.Value ? int.Parse(reader["ItemTypeId"].ToString()) : 0;
					notification.IsViewed = bool.Parse(reader["IsViewed"].ToString());
					notification.ViewedDate = reader["ViewedDate"] != DBNull.Value ? DateTime.Parse(reader["ViewedDate"].ToString()) : null;
					notification.NotificationMediumId = int.Parse(reader["NotificationMediumId"].ToString());
					notifications.Add(notification);
				}
			}

			return notifications;
		}

		public List<Notification> DecryptAndGetUnviewedServicePortalNotifications(string encryptedClientContactId)
		{
			int clientContactId = int.Parse(EncryptionUtility.Decrypt(encryptedClientContactId));
			return GetUnviewedServicePortalNotifications(clientContactId);
		}

		/// <summary>
		/// The client contact counterpart of GetUnviewedHubNotifications. It returns unviewed
		/// ClientContactNotification rows with the same column mapping.
		/// </summary>
		public List<Notification> GetUnviewedServicePortalNotifications(int clientContactId)
		{
			var notifications = new List<Notification>();

			using (var dataService = DataStoreService.Create(ConnectionString))
			{
				var reader = dataService.Select("SELECT n.NotificationId, ClientContactNotificationId, Title, Message, u.CreatedDate, CreatedBy, Item, ItemTypeId, IsViewed, ViewedDate, NotificationMediumId " +
												"FROM [Notifications].[ClientContactNotification] u JOIN [Notifications].[Notification] n on u.NotificationId = n.NotificationId where u.ClientContactId = " + clientContactId +
												" and IsViewed = 0");

				while (reader.HasRows && reader.Read())
				{
					var notification = new Notification();

					notification.Id = int.Parse(reader["NotificationId"].ToString());
					notification.ClientContactNotificationId = int.Parse(reader["ClientContactNotificationId"].ToString());
					notification.Title = reader["Title"].ToString();
					notification.Message = reader["Message"].ToString();
					notification.CreatedDate = DateTime.Parse(reader["CreatedDate"].ToString());
					notification.CreatedBy = reader["CreatedBy"] != DBNull.Value ? int.Parse(reader["CreatedBy"].ToString()) : null;
					notification.RelatedItem = reader["Item"].ToString();
					notification.RelatedItemTypeId = reader["ItemTypeId"] != DBNull.Value ? int.Parse(reader["ItemTypeId"].ToString()) : 0;
					notification.IsViewed = bool.Parse(reader["IsViewed"].ToString());
					notification.ViewedDate = reader["ViewedDate"] != DBNull.Value ? DateTime.Parse(reader["ViewedDate"].ToString()) : null;
					notification.NotificationMediumId = int.Parse(reader["NotificationMediumId"].ToString());
					notifications.Add(notification);
				}
			}

			return notifications;
		}

		public int DecryptAndGetUnviewedHubNotificationCount(string encryptedUserId)
		{
			int userId = int.Parse(EncryptionUtility.Decrypt(encryptedUserId));
			return GetUnviewedHubNotificationCount(userId);
		}

		/// <summary>
		/// COUNT returns one row even when nothing matches. The default of 0 only applies if no row
		/// comes back at all.
		/// </summary>
		public int GetUnviewedHubNotificationCount(int userId)
		{
			var count = 0;

			using (var dataService = DataStoreService.Create(ConnectionString))
			{
				var selectString = "SELECT COUNT(1) AS Count FROM Notifications.UserNotification " +
				                   $" WHERE UserId = {userId} AND IsViewed = 0";

				var reader = dataService.Select(selectString);

				if (reader.HasRows && reader.Read())
				{
					count = int.Parse(reader["Count"].ToString());
				}
			}

			return count;
		}

		public int DecryptAndMarkAllHubNotificationsAsViewed(string encryptedUserId)
		{
			int userId = int.Parse(EncryptionUtility.Decrypt(encryptedUserId));
			return MarkAllHubNotificationsAsViewed(userId);
		}

		/// <summary>
		/// Updates every row for the user, not only unviewed ones, so rows already viewed get their
		/// ViewedDate reset to now. The return value is whatever Update reports.
		/// </summary>
		public int MarkAllHubNotificationsAsViewed(int userId)
		{
			using (var ds = DataStoreService.Create(ConnectionString))
			{
				var updateIsViewed = "UPDATE Notifications.UserNotification SET IsViewed = 1, ViewedDate = GETUTCDATE() " +
									 $"WHERE UserId = {userId}";

				return ds.Update(updateIsViewed);
			}
		}
		public int DecryptAndGetUnviewedServicePortalNotificationCount(string encryptedClientContactId)
		{
			int clientContactId = int.Parse(EncryptionUtility.Decrypt(encryptedClientContactId));
			return GetUnviewedServicePortalNotificationCount(clientContactId);
		}

		/// <summary>
		/// Same as the hub count, but for ClientContactNotification rows.
		/// </summary>
		public int GetUnviewedServicePortalNotificationCount(int clientContactId)
		{
			var count = 0;

			using (var dataService = DataStoreService.Create(ConnectionString))
			{
				var selectString = "SELECT COUNT(1) AS Count FROM Notifications.ClientContactNotification " +
				                   $" WHERE ClientContactId = {clientContactId} AND IsViewed = 0";

				var reader = dataService.Select(selectString);

				if (reader.HasRows && reader.Read())
				{
					count = int.Parse(reader["Count"].ToString());
				}
			}

			return count;
		}

		public int DecryptAndMarkAllServicePortalNotificationsAsViewed(string encryptedClientContactId)
		{
			int clientContactId = int.Parse(EncryptionUtility.Decrypt(encryptedClientContactId));
			return MarkAllServicePortalNotificationsAsViewed(clientContactId);
		}

		/// <summary>
		/// Like MarkAllHubNotificationsAsViewed, every row for the contact is stamped with the
		/// current UTC time, including rows already viewed.
		/// </summary>
		public int MarkAllServicePortalNotificationsAsViewed(int clientContactId)
		{
			using (var ds = DataStoreService.Create(ConnectionString))
			{
				var updateIsViewed = "UPDATE Notifications.ClientContactNotification SET IsViewed = 1, ViewedDate = GETUTCDATE() " +
				                     $"WHERE ClientContactId = {clientContactId}";

				return ds.Update(updateIsViewed);
			}
		}

		public int DecryptAndMarkHubNotificationAsViewed(string encryptedUserNotificationId)
		{
			int userNotificationId = int.Parse(EncryptionUtility.Decrypt(encryptedUserNotificationId));
			return MarkHubNotificationAsViewed(userNotificationId);
		}

		/// <summary>
		/// Marks one UserNotification row by its own id. An id that matches no row changes nothing.
		/// </summary>
		public int MarkHubNotificationAsViewed(int userNotificationId)
		{
			using (var ds = DataStoreService.Create(ConnectionString))
			{
				var updateIsViewed = "UPDATE Notifications.UserNotification SET IsViewed = 1, ViewedDate = GETUTCDATE() " +
				                     $"WHERE UserNotificationId = {userNotificationId}";

				return ds.Update(updateIsViewed);
			}
		}

		public int DecryptAndMarkServicePortalNotificationAsViewed(string encryptedClientContactNotificationId)
		{
			int clientContactNotificationId = int.Parse(EncryptionUtility.Decrypt(encryptedClientContactNotificationId));
			return MarkServicePortalNotificationAsViewed(clientContactNotificationId);
		}

		/// <summary>
		/// Marks one ClientContactNotification row by its own id.
		/// </summary>
		public int MarkServicePortalNotificationAsViewed(int clientContactNotificationId)
		{
			using (var ds = DataStoreService.Create(ConnectionString))
			{
				var updateIsViewed = "UPDATE Notifications.ClientContactNotification SET IsViewed = 1, ViewedDate = GETUTCDATE() " +
				                     $"WHERE ClientContactNotificationId = {clientContactNotificationId}";

				return ds.Update(updateIsViewed);
			}
		}

		/// <summary>
		/// Writes a free-text receipt. Every value, itemId included, is stored as a quoted string
		/// with quotes doubled, and a null argument becomes an empty string literal. A -1 from
		/// Insert is raised as an exception carrying the statement text.
		/// </summary>
		public void AddReceipt(string notificationType, string message, string targets, string itemType, string itemId)
		{
			using (var dataService = DataStoreService.Create(ConnectionString))
			{
				string insert = $"INSERT INTO Notifications.NotificationReceipt (NotificationType, Message, Targets, ItemType, ItemID) " +
								$"VALUES ('{notificationType?.Replace("'", "''")}', '{message?.Replace("'", "''")}', '{targets?.Replace("'", "''")}', '{itemType?.Replace("'", "''")}', '{itemId?.Replace("'", "''")}');";

				if (dataService.Insert(insert) == -1)
				{
					throw new Exception("Failed to add Notification Receipt: SQL statement - " + insert);
				}
			}
		}

		#endregion

		private void SendHubNotification(HubRequest hubRequest)
		{
			using (var dataService = DataStoreService.Create(ConnectionString))
			{
				var insert = $"INSERT INTO [Notifications].[Notification] (NotificationTypeId, ItemId, Title, Message, Date) " +
								$"VALUES ({hubRequest.Type.Id}, NULL, '{hubRequest.Title?.Replace("'", "''")}', '{hubRequest.Message.Replace("'", "''")}', GETUTCDATE());";

				var identity = dataService.Insert(insert);

				foreach (var id in hubRequest.UserIds ?? Enumerable.Empty<int>())
				{
					insert = $"INSERT INTO [Notifications].[UserNotification] ([UserId], [NotificationId]) VALUES ({id}, {identity});";
					dataService.Insert(insert);
				}

				foreach (var channel in hubRequest.Channels ?? Enumerable.Empty<Channel>())
				{
					insert = "INSERT INTO [Notifications].[UserNotification] (UserId, NotificationId) " +
							 $"SELECT DISTINCT([UserId]), {identity} " +
							 "FROM [Notifications].[ChannelUser] " +
							 $"WHERE [NotificationChannelId] = {channel.Id};";

					dataService.Insert(insert);
				}
			}
		}

		/// <summary>
		/// SMTP credentials and host come from environment variables, with a fixed fallback host,
		/// port 587 and a fixed sender. Recipients are the addresses found for the given user ids
		/// plus any explicit EmailAddresses. One email is sent per address, and duplicates are not
		/// removed.
		/// </summary>
		private void SendEmailNotification(EmailRequest emailRequest)
		{
			var configuration = new EmailSmtpConfiguration
			{
				Username = Environment.GetEnvironmentVariable("SMTP_USERNAME"),
				Password = Environment.GetEnvironmentVariable("SMTP_PASSWORD"),
				Host = Environment.GetEnvironmentVariable("SMTP_HOST") ?? "email-smtp.us-east-1.amazonaws.com",
				Port = 587,
				Sender = "notifications@mail.example",
			};

			var emails = new List<string>();

			if (emailRequest.UserIds != null && emailRequest.UserIds.Any())
			{
				using (var dataService = DataStoreService.Create(ConnectionString))
				{
					var selectString = "SELECT EmailAddress FROM dbo.Users WHERE Id = " + string.Join(" OR Id = ", emailRequest.UserIds) + " AND IsWithTALTETRA = 1";

					var reader = dataService.Select(selectString);

					// Read is called before HasRows, so the loop ends as soon as Read returns
					// false.
					while (reader.Read() && reader.HasRows)
					{
						emails.Add(reader["EmailAddress"].ToString());
					}
				}
			}

			// A null EmailAddresses list is treated as empty.
			foreach (var emailAddress in emailRequest.EmailAddresses ?? new List<string>())
			{
				emails.Add(emailAddress);
			}

			var emailService = new EmailService(configuration);

			foreach (var emailAddress in emails)
			{
				emailService.SendEmail(emailAddress, new Email
				{
					Subject = emailRequest.Subject,
					Body = emailRequest.Message
				});
			}
		}

		/// <summary>
		/// Phone numbers come from the CellPhone column for the given user ids plus any explicit
		/// PhoneNumbers. Each number gets its own SendMessage call with the same message text.
		/// </summary>
		private void SendTextNotification(TextRequest textRequest)
		{
			var smsList = new List<string>();

			if (textRequest.UserIds != null && textRequest.UserIds.Any())
			{
				using (var dataService = DataStoreService.Create(ConnectionString))
				{
					var selectString = "SELECT CellPhone FROM dbo.Users WHERE Id = " + string.Join(" OR Id = ", textRequest.UserIds) + " AND IsWithTALTETRA = 1";

					var reader = dataService.Select(selectString);

					while (reader.Read() && reader.HasRows)
					{
						smsList.Add(reader["CellPhone"].ToString());
					}
				}
			}

			foreach (var phone in textRequest.PhoneNumbers ?? new List<string>())
			{
				smsList.Add(phone);
			}

			// The SMS sender's access and secret keys are read from environment variables on every
			// call.
			var smsService = new SmsService(new TALTETRA.API.SmsSender.Models.SmsConfiguration
			{
				AccessKey = Environment.GetEnvironmentVariable("AWS_ACCESS_KEY_ID"),
				SecretKey = Environment.GetEnvironmentVariable("AWS_SECRET_ACCESS_KEY")
			});

			foreach (var sms in smsList)
			{
				smsService.SendMessage(sms, textRequest.Message);
			}
		}

		/// <summary>
		/// Clears the shared singleton and the static lists. Any code still holding the old
		/// instance can keep using it, since its connection string is untouched.
		/// </summary>
		public void Dispose()
		{
			_service = null;
			Types = null;
			Channels = null;
		}
	}
}
