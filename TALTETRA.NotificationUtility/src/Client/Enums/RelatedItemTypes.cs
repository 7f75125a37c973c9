/*
 * Kinds of item a notification can refer to; None is zero.
 */
namespace TALTETRA.NotificationUtility.Client.Enums;

public enum RelatedItemTypes
{
    None = 0,
    Robot = 1,
    MachineName = 2,
}
