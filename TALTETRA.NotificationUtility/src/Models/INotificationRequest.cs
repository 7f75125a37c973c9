/*
 * Contract for a request that serializes itself into an argument string.
 */
namespace TALTETRA.NotificationUtility.Models;

internal interface INotificationRequest
{
    #region Methods
    string BuildArgumentString();
    #endregion // Methods
}
