/*
 * Numbered delivery mediums for a notification, starting at one.
 */
namespace TALTETRA.NotificationUtility.Client.Enums;

public enum NotificationMediums
{
    Hub = 1,
    Email = 2,
    Text = 3,
    ServicePortal = 4,
}
