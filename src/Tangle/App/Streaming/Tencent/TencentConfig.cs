using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace Tangle.App.Streaming.Tencent
{
    /// <summary>
    /// The TRTC application's credentials, and user signatures made from them on the client, as
    /// TRTC's test signatures are (a server should sign in production).
    /// </summary>
    public class TencentConfig
    {
        private const uint SDKAPPID = 0; // SDKAppID placeholder
        private const string SECRETKEY = ""; // secret key placeholder
        private const int EXPIRETIME = 604800;

        private static readonly TencentConfig Instance = new TencentConfig();

        public static TencentConfig GetInstance() => Instance;

        /// <summary>
        /// A TLS v2 signature: an HMAC-SHA256 over the user, app and validity, packed with them as
        /// zlib-compressed JSON in TRTC's URL-safe base64.
        /// </summary>
        public string GenTestUserSig(string userId)
        {
            long time = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            string content = $"TLS.identifier:{userId}\nTLS.sdkappid:{SDKAPPID}\nTLS.time:{time}\nTLS.expire:{EXPIRETIME}\n";
            using var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(SECRETKEY));
            string json = JsonConvert.SerializeObject(new Dictionary<string, object>
            {
                ["TLS.ver"] = "2.0", ["TLS.identifier"] = userId, ["TLS.sdkappid"] = SDKAPPID, ["TLS.expire"] = EXPIRETIME,
                ["TLS.time"] = time, ["TLS.sig"] = Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(content)))
            });
            using var packed = new MemoryStream();
            using (var zlib = new ZLibStream(packed, CompressionLevel.Optimal))
                zlib.Write(Encoding.UTF8.GetBytes(json));
            return Convert.ToBase64String(packed.ToArray()).Replace('+', '*').Replace('/', '-').Replace('=', '_');
        }
    }
}
