/*
 * Encrypts a string, or an integer's decimal text, with the shared encryption utility, then
 * URL-encodes the cipher text so it can be placed in a query string.
 */
using TALTETRA.EncryptionUtility;
using System.Web;

namespace TALTETRA.NotificationUtility
{
    public static class Extensions
    {
        public static string EncryptAndEncode(this string str) { return HttpUtility.UrlEncode(TALTETRA.EncryptionUtility.EncryptionUtility.Encrypt(str)); }
        public static string EncryptAndEncode(this int value) { return HttpUtility.UrlEncode(TALTETRA.EncryptionUtility.EncryptionUtility.Encrypt(value.ToString())); }
    }
}
