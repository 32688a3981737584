/*
 * Plain data classes that LoginForm serializes with Newtonsoft.Json as request bodies; each
 * property name becomes a JSON key exactly as written.
 */
using UnityEngine;
using UnityEngine.Networking;
using Newtonsoft.Json;
using System.Net.Http;
using UnityEngine.UIElements;

namespace Tangle.App.Unity
{
    public class UserLogData
    {
        public string userEmail { get; set; }
        public string loginTime { get; set; }
        public string logoutTime { get; set; }
    }

    public class EmailUpdateRequest
    {
        public string Email { get; set; }
        public bool LoginStatus { get; set; }
    }
}
