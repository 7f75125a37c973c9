/*
 * Contract for a request that exposes its notification type as an integer.
 */
namespace TALTETRA.NotificationUtility;

public interface IRequest
{
    #region Fields and Properties
    int NotificationType { get; }
    #endregion // Fields and Properties
}
