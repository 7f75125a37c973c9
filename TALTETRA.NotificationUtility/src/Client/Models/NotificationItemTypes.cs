/*
 * Item categories that GetItemType maps each notification type onto.
 */
namespace TALTETRA.NotificationUtility.Client.Models
{
    public enum NotificationItemTypes
    {
        None = 0,
        Robot = 1,
        User = 2,
        Task = 3,
        Agreement = 4,
        Client = 5
    };
}
