/*
 * Numbered kinds of notification. What travels between client and server is the numeric value, not
 * the member's position: NotificationRequest casts the type to int before encrypting it.
 * GetItemType in NotificationTypesExtensions sorts these values into item categories.
 */
namespace TALTETRA.NotificationUtility.Client.Models;

public enum NotificationTypes
{
    Generic = 1,
    ProductionRunning = 2,
    ProductionComplete = 3,
    NoProduction = 4,
    UserAssignedToTask = 5,
    UserAddedToTask = 6,
    UserRemovedFromTask = 7,
    TaskPriorityIncreased = 8,
    TaskPriorityDecreased = 9,
    TaskCreated = 10,
    SentBackToCRM = 11,
    SentToDelivery = 12,
    SentBackToDelivery = 13,
    AcceptedIntoDocumentation = 14,
    AcceptedIntoConfiguration = 15,
    DocumentationComplete = 16,
    ValidationComplete = 17,
    ConfigurationComplete = 18,
    InternalTestingComplete = 19,
    TestingComplete = 20,
    GoLiveComplete = 21,
    RobotHidden = 22,
    RobotShown = 23,
    RobotArchived = 24,
    RobotUnarchived = 25,
    ChangeControlInitiated = 26,
    ChangeControlCancelled = 27,
    NewIteration = 28,
    UpdatedProjectedDates = 29,
    ConfirmedProjectedDates = 30,
    SetRobotOnHold = 31,
    SetRobotOffHold = 32,
    MarkedInProduction = 33,
    MarkedOutOfProduction = 34,
    /// <summary>
    /// Values 35 to 37 are declared out of numeric order. Moving these lines changes nothing, but
    /// changing a number changes what the other side decodes.
    /// </summary>
    NeedsAttention = 37,
    RevenueTracking = 38,
    PriceQuoteApprovedByClient = 36,
    UnhandledHubException = 35,
    RobotReporting = 39,
    DocumentNeedsApproval = 40
}
