/*
 * Maps each notification type to the kind of item it concerns through one switch. Task and
 * delivery events map to Task, the long run of robot lifecycle events maps to Robot, and client
 * price quote approval maps to Agreement. Everything else falls through to None. The method reads
 * no state, so it can be called from any thread in any order.
 */
namespace TALTETRA.NotificationUtility.Client.Models;

public static class NotificationTypesExtensions
{
    /// <summary>
    /// Never returns User or Client, even though those categories exist. Callers needing them must
    /// add cases here.
    /// </summary>
    public static NotificationItemTypes GetItemType(this NotificationTypes notificationType)
    {
        // This initial None is always overwritten by one of the switch branches, including
        // default.
        var itemType = NotificationItemTypes.None;
        switch (notificationType)
        { 
            // Example: TaskPriorityIncreased, value 8, lands in this group and yields Task.
            case NotificationTypes.UserAssignedToTask:
            case NotificationTypes.UserAddedToTask:
            case NotificationTypes.UserRemovedFromTask:
            case NotificationTypes.TaskPriorityIncreased:
            case NotificationTypes.TaskPriorityDecreased:
            case NotificationTypes.TaskCreated:
                {
                    itemType = NotificationItemTypes.Task;
                    break;
                }
            // NeedsAttention (37) sits in this robot group even though it is declared after the
            // delivery stages.
            case NotificationTypes.SentBackToCRM:
            case NotificationTypes.SentToDelivery:
            case NotificationTypes.SentBackToDelivery:
            case NotificationTypes.AcceptedIntoDocumentation:
            case NotificationTypes.AcceptedIntoConfiguration:
            case NotificationTypes.DocumentationComplete:
            case NotificationTypes.ValidationComplete:
            case NotificationTypes.ConfigurationComplete:
            case NotificationTypes.InternalTestingComplete:
            case NotificationTypes.TestingComplete:
            case NotificationTypes.GoLiveComplete:
            case NotificationTypes.RobotHidden:
            case NotificationTypes.RobotShown:
            case NotificationTypes.RobotArchived:
            case NotificationTypes.RobotUnarchived:
            case NotificationTypes.ChangeControlInitiated:
            case NotificationTypes.ChangeControlCancelled:
            case NotificationTypes.NewIteration:
            case NotificationTypes.UpdatedProjectedDates:
            case NotificationTypes.ConfirmedProjectedDates:
            case NotificationTypes.SetRobotOnHold:
            case NotificationTypes.SetRobotOffHold:
            case NotificationTypes.MarkedInProduction:
            case NotificationTypes.MarkedOutOfProduction:
            case NotificationTypes.NeedsAttention:
                {
                    itemType = NotificationItemTypes.Robot;
                    break;
                }
            // PriceQuoteApprovedByClient is the only type mapped to Agreement.
            case NotificationTypes.PriceQuoteApprovedByClient:
                {
                    itemType = NotificationItemTypes.Agreement;
                    break;
                }
            // Covers Generic, the three production types, RevenueTracking, UnhandledHubException,
            // RobotReporting and DocumentNeedsApproval. It also covers any integer cast to
            // NotificationTypes that matches no member, for example (NotificationTypes)99.
            default:
                {
                    itemType = NotificationItemTypes.None;
                    break;
                }
        }
        return itemType;
    }
}
