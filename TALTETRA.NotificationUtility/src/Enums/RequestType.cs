/*
 * Request kinds whose numbers match the first three NotificationMediums members.
 */
namespace TALTETRA.NotificationUtility.Enums
{
    public enum RequestType
    { 
        Hub = 1,
        Email = 2,
        Text = 3
    }
}
