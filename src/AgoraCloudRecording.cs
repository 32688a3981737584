/*
 * Toggles cloud recording of a channel through a REST service each time a button is clicked. Every
 * click first reloads the UID and channel name from PlayerPrefs. When not recording, it acquires a
 * resource ID, then starts a mixed-mode recording and keeps the resourceId and sid in fields. The
 * next click stops that recording with the same values, then queries the session. Requests go
 * through a shared static HttpClient with a Basic header, and responses are parsed with JObject,
 * so a start must complete before a stop has IDs to send.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Agora.Rtc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;


public class AgoraCloudRecording : MonoBehaviour
{
    /// <summary>
    /// Read from the PlayerPrefs key "token" in Start and sent as clientRequest.token in the start
    /// request.
    /// </summary>
    public string strToken;
    // The cloud recording REST service (scheme and host) that the four calls go to.
    public string restHost = "https://api.agora.io";
    /// <summary>
    /// Filled by the start path and read back by the stop path, so a stop only has values after a
    /// start has returned.
    /// </summary>
    string resourceId;
    string sid;
    
    /// <summary>
    /// Shared by all instances; each request method reassigns its Authorization header just before
    /// posting.
    /// </summary>
    private static readonly HttpClient client = new HttpClient();

    static string appId = "YOUR_APP_ID";
    /// <summary>
    /// appKey and appCertificate are joined as "key:secret" and Base64-encoded into every Basic
    /// Authorization header; appCertificate is also the HMAC key in GenerateToken.
    /// </summary>
    static string appKey = "YOUR_CUSTOMER_KEY";
    static string appCertificate = "YOUR_CUSTOMER_SECRET";

    /// <summary>
    /// Overwritten from PlayerPrefs on every click and by either join callback, so it holds
    /// whichever value was written last.
    /// </summary>
    uint uid;

    /// <summary>
    /// The storage credentials and bucket are sent inside storageConfig of the start request.
    /// </summary>
    static string s3AccessKey = "YOUR_STORAGE_ACCESS_KEY";
    static string s3SecretKey = "YOUR_STORAGE_SECRET_KEY";
    static string s3Bucket = "screenrecording";
    string channelName = "testChannel";
    /// <summary>
    /// Chooses the start or stop branch and is set only after the awaited calls return, so an
    /// exception leaves it unchanged.
    /// </summary>
    bool isRecording=false;


    public Button startStopButton;

    private IRtcEngine rtcEngine;
    private IMediaRecorder mediaRecorder;

   

    /// <summary>
    /// startStopButton must be non-null here, or AddListener throws and the click handler is never
    /// attached.
    /// </summary>
    void Start()
    {
       strToken= PlayerPrefs.GetString("token");
        startStopButton.onClick.AddListener(OnStartStopRecording);

    }
    private void OnJoinChannelSuccess(string channel, uint Nuid, int elapsed)
    {
        Debug.Log(string.Format("Joined channel: {0} with UID: {1}", channel, Nuid));
        uid = Nuid;
        
    }
    private void OnUserJoined(uint Nuid, int elapsed)
    {
        Debug.Log(string.Format("User joined with UID: {0}", Nuid));
        uid = Nuid;
        
    }

    /// <summary>
    /// Concatenates the fixed prefix, appId, uid, channelName, expiry and role into one string,
    /// then signs it with HMAC-SHA256 keyed by appCertificate. The 32-byte hash always encodes to
    /// 44 Base64 characters; for example, current time 1000 gives an expiry of 4600.
    /// </summary>
    public string GenerateToken()
    {
        long currentTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        long expirationTime = currentTime + 3600; // Token valid for 1 hour
        int role = 1; // 1 for publisher, 2 for subscriber

        StringBuilder sb = new StringBuilder();
        sb.Append("00000000000000000000000000000000"); // Placeholder for the version and app id
        sb.Append(appId);
        sb.Append(uid);
        sb.Append(channelName);
        sb.Append(expirationTime);
        sb.Append(role);

        var hmac = new System.Security.Cryptography.HMACSHA256(Encoding.UTF8.GetBytes(appCertificate));
        byte[] hash = hmac.ComputeHash(Encoding.UTF8.GetBytes(sb.ToString()));

        string token = Convert.ToBase64String(hash);
        return token;
    }

    /// <summary>
    /// Because this is async void, an exception from any awaited request or JSON parse escapes the
    /// handler and stops the toggle before isRecording changes.
    /// </summary>
    async void OnStartStopRecording()
    {
       // PlayerPrefs returns an empty string for a missing key, which makes Convert.ToUInt32 throw
       // FormatException; values above 4294967295 throw OverflowException.
       uid = Convert.ToUInt32(PlayerPrefs.GetString("UID").ToString());
         

       Debug.Log("PlayerPref UID===="+uid); 
       channelName =   PlayerPrefs.GetString("NchannelName"); 
       Debug.Log("PlayerPref channelName===="+channelName); 
        if (!isRecording)
        {
        
             Debug.Log("channel ==="+ channelName);
            // The acquire call must come first, because the start URL embeds the returned
            // resourceId.
            resourceId = await AcquireResourceAsync(channelName, uid);
            sid = await StartRecordingAsync(resourceId, channelName, uid);
            isRecording = true;
            Debug.Log("Recording Started");

        }
        else
        {
            Debug.Log("channel ==="+ channelName);
            // Reuses the resourceId and sid stored by the earlier start branch.
            await StopRecordingAsync(resourceId, sid, channelName, uid);
            isRecording = false;
            Debug.Log("Recording Stopped");

        }
    }

    /// <summary>
    /// Posts the channel name with a 24-hour resource expiry and scene 0, then reads "resourceId"
    /// from the JSON reply. If that field is absent, the indexer yields null and ToString throws
    /// NullReferenceException.
    /// </summary>
    async Task<string> AcquireResourceAsync(string channelName, uint uid)
    {
        string requestUri = $"{restHost}/v1/apps/{appId}/cloud_recording/acquire";
        var requestBody = new
        {
            cname = channelName,
            uid = "3131",
            clientRequest = new
            {
                resourceExpiredHour = 24,
                scene = 0
            }
        };

        string json = JsonConvert.SerializeObject(requestBody);
        var content = new StringContent(json, Encoding.UTF8, "application/json");
        client.DefaultRequestHeaders.Authorization =
        new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(appKey + ":" + appCertificate)));        HttpResponseMessage response = await client.PostAsync(requestUri, content);
        string responseString = await response.Content.ReadAsStringAsync();

       Debug.Log("Resource ID Acquired: " + responseString);
        string resourceId = JObject.Parse(responseString)["resourceId"].ToString();
        return resourceId;
    }

    /// <summary>
    /// Builds a mix-mode start request that subscribes to audio and video for the local uid and the
    /// PlayerPrefs "remoteUserUID". It sets a 360x640 layout at 15 fps, asks for both HLS and MP4
    /// output and returns the "sid" field of the reply.
    /// </summary>
    async Task<string> StartRecordingAsync(string resourceId, string channelName, uint uid)
    {
       string ch_Token = strToken;
        // Logs only whether the token is present, never its value.
        Debug.Log("token ===========" + (string.IsNullOrEmpty(ch_Token) ? "missing" : "present"));
        // An empty string when the key is missing, and it is then sent as one of the subscribed
        // UIDs.
        string remoteuserid= PlayerPrefs.GetString("remoteUserUID");
        string requestUri = $"{restHost}/v1/apps/{appId}/cloud_recording/resourceid/{resourceId}/mode/mix/start";
        var requestBody = new
        {
            cname = channelName,
            uid = "3131",
            clientRequest = new
            {
                token = ch_Token,
                recordingConfig = new
                {
                    maxIdleTime = 120,
                    streamTypes = 2,
                    audioProfile = 0,
                    videoStreamType =1,
                    channelType = 0,
                    transcodingConfig = new //recommended config, if using web recording 
                {
                    width= 360, 
                    height= 640, //only even number
                    bitrate= 500,
                    fps= 15,
                    mixedVideoLayout=1,
                    backgroundColor= "#FF0000"

                },
                    subscribeAudioUids = new[] { uid.ToString() , remoteuserid}, //present uids 
                    subscribeVideoUids = new[] { uid.ToString() , remoteuserid }, //all user video uids
                    subscribeUidGroup = 0
                },
                storageConfig = new //add your s3 bucket detail
                {
                    vendor = 6,
                    region = 0,
                    bucket = s3Bucket,
                    accessKey = s3AccessKey,
                    secretKey = s3SecretKey,
                    fileNamePrefix = new[] { "screenrecording" }
                },
     recorderConfig = new
{
    format = new[] { "hls", "mp4" }
}
            },
            
         
        };

        string json = JsonConvert.SerializeObject(requestBody);
        var content = new StringContent(json, Encoding.UTF8, "application/json");
       
        client.DefaultRequestHeaders.Authorization =
        new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(appKey + ":" + appCertificate)));
        HttpResponseMessage response = await client.PostAsync(requestUri, content);
        string responseString = await response.Content.ReadAsStringAsync();   
        Debug.Log("Recording Started: " + responseString);
        string sid = JObject.Parse(responseString)["sid"].ToString();
        return sid;
    }

    /// <summary>
    /// Posts the stop request with an empty clientRequest. It then sends a GET to the query URL for
    /// the same resourceId and sid through a separate HttpClient, which is disposed when its using
    /// block ends.
    /// </summary>
    async Task StopRecordingAsync(string resourceId, string sid, string channelName, uint uid)
    {
        string requestUri = $"{restHost}/v1/apps/{appId}/cloud_recording/resourceid/{resourceId}/sid/{sid}/mode/mix/stop";
        var requestBody = new
        {
            cname = channelName,
            uid = "3131",
            clientRequest = new { }
        };

        string json = JsonConvert.SerializeObject(requestBody);
        var content = new StringContent(json, Encoding.UTF8, "application/json");
       
        client.DefaultRequestHeaders.Authorization =
        new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(appKey + ":" + appCertificate)));
        HttpResponseMessage response = await client.PostAsync(requestUri, content);
        string responseString = await response.Content.ReadAsStringAsync();     
       Debug.Log("Recording Stopped: " + responseString);
        string url = $"{restHost}/v1/apps/{appId}/cloud_recording/resourceid/{resourceId}/sid/{sid}/mode/mix/query";

    // Create an HTTP client
        using (HttpClient client = new HttpClient())
        {
            // Add authentication headers if needed
          client.DefaultRequestHeaders.Authorization =
        new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(appKey + ":" + appCertificate)));
            // Make the GET request
            HttpResponseMessage response_list = await client.GetAsync(url);
            string responsestringN = await response_list.Content.ReadAsStringAsync();        }
       
    }
    
}
