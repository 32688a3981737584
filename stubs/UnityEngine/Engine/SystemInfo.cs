// Stand-in for UnityEngine.SystemInfo (Unity engine): the device's identity, stable across runs on one
// machine as Unity's is; every client in this process shares it.
using System;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier { get; } =
            Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName))).ToLowerInvariant();
    }
}
