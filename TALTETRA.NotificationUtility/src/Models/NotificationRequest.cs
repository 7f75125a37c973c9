/*
 * Collects one notification's recipients, content and related item, then serializes them into a
 * query-style argument string. Each value is encrypted with EncryptionUtility and then
 * URL-encoded, and the pairs are joined with ampersands. The server's DecryptAndCreateNotification
 * has to split and decrypt this same layout, so key names and encoding must stay in step with it.
 * Recipient lists are comma-joined before encryption, so the receiver sees one ciphertext per
 * recipient kind rather than one per id.
 */
namespace TALTETRA.NotificationUtility.Models;

using TALTETRA.NotificationUtility.Client.Enums;
using TALTETRA.NotificationUtility.Client.Models;

using System;
using System.Collections.Generic;
using System.Linq;

using TALTETRA.EncryptionUtility;

public class NotificationRequest : INotificationRequest
{
    #region Fields and Properties
    /// <summary>
    /// Each list starts empty rather than null. The null checks below only matter if a caller
    /// assigns null explicitly.
    /// </summary>
    public List<int> TypeIds { get; set; } = new List<int>();
    public List<int> ChannelIds { get; set; } = new List<int>();
    public List<int> UserIds { get; set; } = new List<int>();
    public List<int> ClientContactIds { get; set; } = new List<int>();
    /// <summary>
    /// Sent as its integer value, so this enum's numbers, not its names, define the wire format.
    /// </summary>
    public NotificationTypes NotificationType { get; set; }
    public string? Subject { get; set; }
    public string? Message { get; set; }
    public int CreatedBy { get; set; }
    /// <summary>
    /// Free text. A null, empty or whitespace-only value is sent as an empty relateditem key.
    /// </summary>
    public string? RelatedItem { get; set; }
    public RelatedItemTypes RelatedItemType { get; set; }
    #endregion // Fields and Properties

    #region Constructors
    public NotificationRequest()
    { }
    #endregion // Constructors

    #region Methods
    /// <summary>
    /// Builds an argument string for a request
    /// based on the given request's ArgumentList
    /// 
    /// Note - the format of the argument string
    /// is expected to match whatever DecryptAndCreateNotification
    /// expects to get, so make sure to change
    /// everything together.
    /// </summary>
    /// <returns>An argument string in the form { argumentname50=argument value&argumentname51=argument value }</returns>
    public string BuildArgumentString()
    {
        // Built by repeated concatenation. The key order is fixed: notificationtype,
        // clientcontacts, users, channels, types, then message and subject when present,
        // createdby, relateditem, relateditemtype.
        string argument = string.Empty;

        // Encrypts first and URL-encodes the ciphertext second, so any &, = or + in the encrypted
        // text cannot break the key=value pairs. The type goes out as a number; TaskCreated, for
        // example, is encrypted as "10".
        argument += string.Format(
            "notificationtype={0}",
            System.Web.HttpUtility.UrlEncode(
                EncryptionUtility.Encrypt(
                    ((int)NotificationType).ToString()
                )
            )
        );
        
        // A null or empty list still emits the key with no value, so the clientcontacts key is
        // always present.
        if (ClientContactIds != null 
            && ClientContactIds.Count > 0)
        {
            var stringList = new List<string>();
            foreach (var id in ClientContactIds)
            {
                stringList.Add(id.ToString());
            }
            // Ids are joined in list order and duplicates are kept. For [3, 7, 3] the plaintext
            // encrypted here is "3,7,3".
            argument += string.Format(
                "&clientcontacts={0}",
                System.Web.HttpUtility.UrlEncode(
                    EncryptionUtility.Encrypt(
                        string.Join(
                            ",",
                            stringList
                        )
                    )
                )
            );
        }
        else
        {
            // An empty value here is not encrypted. The receiver must tell an empty field from an
            // encrypted one before decrypting.
            argument += "&clientcontacts=";
        }

        // Uses the same empty-key rule and comma joining as the client contact list.
        if (UserIds != null
            && UserIds.Count > 0)
        {
            var stringList = new List<string>();
            foreach (var id in UserIds)
            {
                stringList.Add(id.ToString());
            }
            argument += string.Format(
                "&users={0}",
                System.Web.HttpUtility.UrlEncode(
                    EncryptionUtility.Encrypt(
                        string.Join(
                            ",",
                            stringList
                        )
                    )
                )
            );
        }
        else
        {
            argument += "&users=";
        }

        // Channel ids follow the same layout.
        if (ChannelIds != null
            && ChannelIds.Count > 0)
        {
            var stringList = new List<string>();
            foreach (var id in ChannelIds)
            {
                stringList.Add(id.ToString());
            }
            argument += string.Format(
                "&channels={0}",
                System.Web.HttpUtility.UrlEncode(
                    EncryptionUtility.Encrypt(
                        string.Join(
                            ",",
                            stringList
                        )
                    )
                )
            );
        }
        else
        {
            argument += "&channels=";
        }

        // Type ids follow the same layout, and are the last list key written.
        if (TypeIds != null
            && TypeIds.Count > 0)
        {
            var stringList = new List<string>();
            foreach (var id in TypeIds)
            {
                stringList.Add(id.ToString());
            }
            argument += string.Format(
                "&types={0}",
                System.Web.HttpUtility.UrlEncode(
                    EncryptionUtility.Encrypt(
                        string.Join(
                            ",",
                            stringList
                        )
                    )
                )
            );
        }
        else
        {
            argument += "&types=";
        }

        // Unlike the lists, message is left out entirely when null or empty, so the receiver
        // cannot count on the key existing.
        if (!String.IsNullOrEmpty(Message))
        {
            argument += string.Format(
                "&message={0}",
                System.Web.HttpUtility.UrlEncode(
                    EncryptionUtility.Encrypt(
                        Message
                    )
                )
            );
        }

        // Subject follows the same rule as message. It is written after message even though
        // DecryptAndCreateNotification lists subject first, so any parser must match by key, not
        // by position.
        if (!String.IsNullOrEmpty(Subject))
        {
            argument += string.Format(
                "&subject={0}",
                System.Web.HttpUtility.UrlEncode(
                    EncryptionUtility.Encrypt(
                        Subject
                    )
                )
            );
        }

        // Always written, even when CreatedBy is 0. Zero is encrypted as "0" rather than skipped.
        argument += string.Format(
            "&createdby={0}",
            System.Web.HttpUtility.UrlEncode(
                EncryptionUtility.Encrypt(
                    CreatedBy.ToString()
                )
            )
        );

        // Uses IsNullOrWhiteSpace, not IsNullOrEmpty as for message and subject. A value of "  "
        // therefore produces an empty relateditem key.
        if (!String.IsNullOrWhiteSpace(RelatedItem))
        {
            // The null-forgiving operator only silences the nullable warning; the check above
            // already ruled out null.
            argument += string.Format(
                "&relateditem={0}",
                System.Web.HttpUtility.UrlEncode(
                    EncryptionUtility.Encrypt(
                        RelatedItem!
                    )
                )
            );
        }
        else
        {
            argument += "&relateditem=";
        }

        // Always written. RelatedItemTypes.None goes out as the encrypted text "0".
        argument += string.Format(
            "&relateditemtype={0}",
            System.Web.HttpUtility.UrlEncode(
                EncryptionUtility.Encrypt(
                    ((int)RelatedItemType).ToString()
                )
            )
        );

        // The result has no leading ? or &. It starts directly with notificationtype=, so the
        // caller decides how to attach it to a URL or body.
        return argument;
    }
    #endregion // Methods
}
