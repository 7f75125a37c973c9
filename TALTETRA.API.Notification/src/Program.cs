/*
 * Runs a minimal web app that maps GET endpoints under one route group onto a single service
 * instance, built once before any request and shared by every handler. Each handler binds its
 * lambda parameters from query string values by name. A non-nullable string parameter must be
 * present, so a request without it is rejected before the service is called. Nullable ones may be
 * left out and arrive as null. Each handler returns the service result as the JSON reply.
 */
using TALTETRA.NotificationUtility;

// The notification API: serves api/Notification/... from NotificationServerService, taking the
// encrypted query values that NotificationClientService sends.
var builder = WebApplication.CreateBuilder(args);
// The client reads the replies with case-sensitive default options, so names stay as declared.
builder.Services.ConfigureHttpJsonOptions(options => options.SerializerOptions.PropertyNamingPolicy = null);
var app = builder.Build();
var service = NotificationServerService.GetService(app.Configuration.GetConnectionString("Notification")!);

var api = app.MapGroup("/api/Notification");
// The service takes createdby last, after relateditemtype. The lambda lists it before relateditem,
// so the two orders differ and must be matched by name when either side changes.
api.MapGet("/", (string notificationtype, string? clientcontacts, string? users, string? channels, string? types, string? subject, string? message,
        string createdby, string? relateditem, string relateditemtype) =>
    service.DecryptAndCreateNotification(notificationtype, clientcontacts, users, channels, types, subject, message, relateditem, relateditemtype, createdby));
// The channel list needs no query value.
api.MapGet("/GetChannels/", () => service.GetChannels());
// afterdate is optional, so the same route lists either all of a user's notifications or only the
// later ones.
api.MapGet("/GetHubNotifications/", (string userid, string? afterdate) => service.DecryptAndGetHubNotifications(userid, afterdate));
api.MapGet("/GetHubNotification/", (string usernotificationid) => service.DecryptAndGetHubNotification(usernotificationid));
api.MapGet("/GetServicePortalNotifications/", (string clientcontactid, string? afterdate) => service.DecryptAndGetServicePortalNotifications(clientcontactid, afterdate));
api.MapGet("/GetUnviewedHubNotifications/", (string userid) => service.DecryptAndGetUnviewedHubNotifications(userid));
api.MapGet("/GetUnviewedServicePortalNotifications/", (string clientcontactid) => service.DecryptAndGetUnviewedServicePortalNotifications(clientcontactid));
api.MapGet("/GetUnviewedHubNotificationCount/", (string userid) => service.DecryptAndGetUnviewedHubNotificationCount(userid));
api.MapGet("/MarkAllHubNotificationsAsViewed/", (string userid) => service.DecryptAndMarkAllHubNotificationsAsViewed(userid));
api.MapGet("/GetUnviewedServicePortalNotificationCount/", (string clientcontactid) => service.DecryptAndGetUnviewedServicePortalNotificationCount(clientcontactid));
api.MapGet("/MarkAllServicePortalNotificationsAsViewed/", (string clientcontactid) => service.DecryptAndMarkAllServicePortalNotificationsAsViewed(clientcontactid));
api.MapGet("/MarkHubNotificationAsViewed/", (string usernotificationid) => service.DecryptAndMarkHubNotificationAsViewed(usernotificationid));
api.MapGet("/MarkServicePortalNotificationAsViewed/", (string clientcontactnotificationid) => service.DecryptAndMarkServicePortalNotificationAsViewed(clientcontactnotificationid));

// Blocks and serves requests until the host is shut down.
app.Run();
