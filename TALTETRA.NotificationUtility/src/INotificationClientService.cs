/*
 * Client-side contract for sending notifications and reading or marking them. Sending uses a Try
 * pattern: each method returns success as a bool and passes a text result through its out
 * parameter. Recipients are addressed as client contacts, channels, types or users. Each has a
 * one-id overload and a list overload, and TrySendNotification takes all four lists at once.
 * Reading splits into Hub notifications keyed by user and service portal notifications keyed by
 * client contact. The interface extends IDisposable, so callers must dispose the service.
 */
namespace TALTETRA.NotificationUtility;

using System;
using System.Collections.Generic;

using TALTETRA.NotificationUtility.Client.Enums;
using TALTETRA.NotificationUtility.Client.Models;

public interface INotificationClientService
    : IDisposable
{
    #region Methods
    /// <summary>
    /// relatedItem may be null. relatedItemType tells the receiver how to read it, and None is the
    /// zero value. result carries the text outcome whether or not the call succeeds.
    /// </summary>
    bool TrySendClientContactNotification(
        NotificationTypes notificationType,
        int clientContactId,
        string subject,
        string message,
        string? relatedItem,
        RelatedItemTypes relatedItemType,
        int createdBy,
        out string result
    );
    bool TrySendClientContactNotification(
        NotificationTypes notificationType,
        List<int> clientContactIds,
        string subject,
        string message,
        string? relatedItem,
        RelatedItemTypes relatedItemType,
        int createdBy,
        out string result
    );
    bool TrySendChannelNotification(
        NotificationTypes notificationType,
        int channelId,
        string subject,
        string message,
        string? relatedItem,
        RelatedItemTypes relatedItemType,
        int createdBy,
        out string result
    );
    bool TrySendChannelNotification(
        NotificationTypes notificationType,
        List<int> channelIds,
        string subject,
        string message,
        string? relatedItem,
        RelatedItemTypes relatedItemType,
        int createdBy,
        out string result
    );
    bool TrySendTypeNotification(
        NotificationTypes notificationType,
        int typeId,
        string subject,
        string message,
        string? relatedItem,
        RelatedItemTypes relatedItemType,
        int createdBy,
        out string result
    );
    bool TrySendTypeNotification(
        NotificationTypes notificationType,
        List<int> typeIds,
        string subject,
        string message,
        string? relatedItem,
        RelatedItemTypes relatedItemType,
        int createdBy,
        out string result
    );
    bool TrySendUserNotification(
        NotificationTypes notificationType,
        int userId,
        string subject,
        string message,
        string? relatedItem,
        RelatedItemTypes relatedItemType,
        int createdBy,
        out string result
    );
    bool TrySendUserNotification(
        NotificationTypes notificationType,
        List<int> userIds,
        string subject,
        string message,
        string? relatedItem,
        RelatedItemTypes relatedItemType,
        int createdBy,
        out string result
    );
    /// <summary>
    /// Combines every recipient kind in one call. Each list may be empty when that kind is not
    /// targeted.
    /// </summary>
    bool TrySendNotification(
        NotificationTypes notificationType,
        List<int> clientContactIds,
        List<int> channelIds,
        List<int> typeIds,
        List<int> userIds,
        string subject,
        string message,
        string? relatedItem,
        RelatedItemTypes relatedItemType,
        int createdBy,
        out string result
    );
    /// <summary>
    /// afterDate is optional; leaving it null passes no date bound.
    /// </summary>
    List<Notification> GetHubNotifications(int userId, DateTime? afterDate = null);
    List<Channel> GetChannels();
    List<Notification> GetUnviewedHubNotifications(int userId);
    /// <summary>
    /// Takes a user-notification id, not a user id, unlike the per-user methods above.
    /// </summary>
    Notification GetHubNotification(int userNotificationId);
    List<Notification> GetServicePortalNotifications(int clientContactId, DateTime? afterDate = null);
    int GetUnviewedHubNotificationCount(int userId);
    /// <summary>
    /// Each Mark method returns an int rather than void. Callers should inspect it instead of
    /// assuming success.
    /// </summary>
    int MarkAllHubNotificationsAsViewed(int userId);
    int GetUnviewedServicePortalNotificationCount(int clientContactId);
    int MarkAllServicePortalNotificationsAsViewed(int clientContactId);
    int MarkHubNotificationAsViewed(int userNotificationId);
    int MarkServicePortalNotificationAsViewed(int clientContactNotificationId);
    #endregion // Methods
}
