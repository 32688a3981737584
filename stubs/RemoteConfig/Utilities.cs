// Stand-in for Unity.Services.RemoteConfig.Utilities (Remote Config package): the connectivity check
// follows Application.internetReachability, which the program or a test sets.
using UnityEngine;

namespace Unity.Services.RemoteConfig
{
    public static class Utilities
    {
        public static bool CheckForInternetConnection() => Application.internetReachability != NetworkReachability.NotReachable;
    }
}
