/*
 * Holds settings for reaching the notification endpoint: client id, TLS flag, posting URL and
 * optional proxy credentials. Every property is settable, and only PostingUrl can be set through a
 * constructor.
 */
namespace TALTETRA.NotificationUtility.Models;

using System;

public class NotificationConfiguration
{
    public int? ClientId
    {
        get;
        set;
    }
    public bool UseTls
    { 
        get;
        set;
    }
    public string? PostingUrl
    {
        get;
        set;
    }
    /// <summary>
    /// ProxyUrl is a Uri, while PostingUrl stays a plain string.
    /// </summary>
    public Uri? ProxyUrl
    {
        get;
        set;
    }
    public string? ProxyUsername
    { 
        get;
        set;
    }
    public string? ProxyPassword
    {
        get;
        set;
    }

    /// <summary>
    /// Leaves every property null, and UseTls false.
    /// </summary>
    public NotificationConfiguration()
    { 
    }
    public NotificationConfiguration(string postingUrl)
    {
        PostingUrl = postingUrl;
    }
}
