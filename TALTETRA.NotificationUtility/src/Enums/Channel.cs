/*
 * Numbered notification channels starting at one, with no zero member.
 */
namespace TALTETRA.NotificationUtility.Enums;

public enum Channel
{
    Facets = 1,
    QNXT = 2,
    Emerging = 3,
    Encompass = 4,
    BMS = 5,
    DigitalOps = 6,
    HubDevs = 7,
    RevenueTrackers = 8,
}
