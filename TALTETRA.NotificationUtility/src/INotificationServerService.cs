/*
 * Server-side contract that mirrors the client operations, with two entry points for most of them.
 * The DecryptAnd methods take every argument as an encrypted string. Each non-prefixed twin takes
 * plain typed values (int, DateTime?, the enums). DecryptAndCreateNotification receives one
 * encrypted argument per field that NotificationRequest.BuildArgumentString writes, so the two
 * must change together. Like the client contract, it extends IDisposable.
 */
namespace TALTETRA.NotificationUtility;

using TALTETRA.NotificationUtility.Client.Enums;
using TALTETRA.NotificationUtility.Client.Models;

using System;
using System.Collections.Generic;

public interface INotificationServerService
    : IDisposable
{
    /// <summary>
    /// Every argument is plain text, including targets and the item id and item type.
    /// </summary>
    void AddReceipt(
        string notificationType,
        string message,
        string targets,
        string itemType,
        string itemId
    );
    /// <summary>
    /// The parameters correspond to the argument string keys notificationtype, clientcontacts,
    /// users, channels, types, subject, message, relateditem, relateditemtype and createdby. The
    /// message and subject keys can be absent from that string when the request left them empty.
    /// </summary>
    void DecryptAndCreateNotification(
        string encryptedNotificationType,
        string encryptedClientContacts,
        string encryptedUsers,
        string encryptedChannels,
        string encryptedTypes,
        string encryptedSubject,
        string encryptedMessage,
        string encryptedItemId,
        string encryptedItemTypeId,
        string encryptedCreatedBy
    );
    /// <summary>
    /// Recipient groups arrive as strings rather than lists. Requests join ids with commas, for
    /// example "3,7", before encrypting them.
    /// </summary>
    void CreateNotification(
        NotificationTypes notificationType,
        string clientContacts,
        string users,
        string channels,
        string types,
        string subject,
        string message,
        string? relatedItem,
        RelatedItemTypes relatedItemType,
        int createdBy
    );
    /// <summary>
    /// afterDate stays a string here because it arrives encrypted; the typed overload below takes
    /// DateTime?.
    /// </summary>
    List<Notification> DecryptAndGetHubNotifications(
        string userId,
        string? afterDate = null
    );
    List<Notification> GetHubNotifications(
        int userId, 
        DateTime? afterDate = null
    );
    Notification DecryptAndGetHubNotification(string userNotificationId);
    Notification GetHubNotification(int userNotificationId);
    List<Notification> DecryptAndGetServicePortalNotifications(
        string clientContactId,
        string? afterDate = null
    );
    List<Notification> GetServicePortalNotifications(
        int clientContactId, 
        DateTime? afterDate = null
    );
    List<Notification> DecryptAndGetUnviewedHubNotifications(
        string userId
    );
    List<Notification> GetUnviewedHubNotifications(
        int userId
    );
    List<Notification> DecryptAndGetUnviewedServicePortalNotifications(
        string clientContactId
    );
    List<Notification> GetUnviewedServicePortalNotifications(
        int clientContactId
    );
    List<Channel> GetChannels();
    /// <summary>
    /// These Decrypt variants name their parameter encryptedX, while the read methods above take
    /// plain-named strings that are still decrypted.
    /// </summary>
    int DecryptAndGetUnviewedHubNotificationCount(string encryptedUserId);
    int GetUnviewedHubNotificationCount(int userId);
    int DecryptAndMarkAllHubNotificationsAsViewed(string encryptedUserId);
    int MarkAllHubNotificationsAsViewed(int userId);
    int DecryptAndGetUnviewedServicePortalNotificationCount(string encryptedClientContactId);
    int GetUnviewedServicePortalNotificationCount(int clientContactId);
    int DecryptAndMarkAllServicePortalNotificationsAsViewed(string encryptedClientContactId);
    int MarkAllServicePortalNotificationsAsViewed(int clientContactId);
    int DecryptAndMarkHubNotificationAsViewed(string encryptedUserNotificationId);
    int MarkHubNotificationAsViewed(int userNotificationId);
    int DecryptAndMarkServicePortalNotificationAsViewed(string encryptedClientContactNotificationId);
    int MarkServicePortalNotificationAsViewed(int clientContactNotificationId);
}
