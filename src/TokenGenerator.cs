/*
 * Signs the concatenated app id, channel, uid and expiry with HMAC-SHA256 keyed by the
 * certificate, returning id, signature and expiry colon-joined.
 */
using System;
using System.Security.Cryptography;
using System.Text;

public class TokenGenerator
{
    public static string GenerateRtcToken(string appId, string appCertificate, string channelName, string uid, int validTimeInSeconds)
    {
        // Expiry is Unix seconds now plus validity, e.g. 1000 + 3600 = 4600.
        int expireTimestamp = ((int)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds) + validTimeInSeconds;

        string raw = $"{appId}{channelName}{uid}{expireTimestamp}";

        using (HMACSHA256 hmac = new HMACSHA256(Encoding.UTF8.GetBytes(appCertificate)))
        {
            // Dashes removed and lowercased, giving 64 hex characters.
            string sign = BitConverter.ToString(hmac.ComputeHash(Encoding.UTF8.GetBytes(raw))).Replace("-", "").ToLower();
            return $"{appId}:{sign}:{expireTimestamp}";
        }
    }
}
