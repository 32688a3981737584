/*
 * Loads two string dictionaries, the services config and the version number map, into
 * AppAttributes. When Online is true they are downloaded from URLs supplied by LinkLoader;
 * otherwise they are read from JSON files in StreamingAssets. Load reports its outcome as one of
 * four OneOf cases, and LoadJsonFromUrl performs each download by polling a UnityWebRequest.
 * AppAttributes is replaced with empty dictionaries at the start of every load, so read it only
 * after Load returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;
using Newtonsoft.Json;
using OneOf;
using Zenject;

namespace Tangle.App.Unity
{
    public class UnityRemoteConfiguration : IRemoteConfiguration
    {
        private readonly ITangleLogger _logger;
        private readonly LinkLoader _linkLoader;
        
        public AppAttributes AppAttributes { get; private set; }
        /// <summary>
        /// Both URLs are looked up through LinkLoader's static method on every access, not through
        /// the injected instance.
        /// </summary>
        public string ServicesConfigUrl => LinkLoader.GetLinkForButton("ServicesConfig");
        public string VersionNumberUrl => LinkLoader.GetLinkForButton("VersionNumber");

        /// <summary>
        /// Public field; setting it to false before Load switches to the StreamingAssets files.
        /// </summary>
        public bool Online = true;
        
        [Inject]
        public UnityRemoteConfiguration(ITangleLogger logger, LinkLoader linkLoader)
        {
            _logger = logger;
            _linkLoader = linkLoader;
        }

        public async Task<OneOf<OneOf.Types.Success, InternetUnreachable, ConnectionFailed, UnexpectedError>> Load(CancellationToken cancellationToken)
        {
            // The URLs come from LinkLoader, so loading waits until it has finished; if its
            // download failed, the load fails as a failed connection. A reloaded scene's copy
            // destroys itself and the first instance keeps the links, so that one is waited on.
            var linkLoader = LinkLoader.instance != null ? LinkLoader.instance : _linkLoader;
            // Polls once per Task.Yield. LoadFailed is checked only while loading is unfinished,
            // and the cancellation token is not consulted in this loop.
            while (!linkLoader.IsLoaded)
            {
                if (linkLoader.LoadFailed) return new ConnectionFailed();
                await Task.Yield();
            }

            try
            {
                // Because the dictionaries start fresh, a load that fails part way leaves only the
                // keys copied so far, not the previous load's values.
                AppAttributes = new AppAttributes
                {
                    ServicesConfig = new Dictionary<string, string>(),
                    VersionNumber = new Dictionary<string, string>()
                };

                if (Online)
                {
                    // Reachability is checked first and gives InternetUnreachable; the
                    // RemoteConfig connectivity check then gives ConnectionFailed.
                    if (Application.internetReachability == NetworkReachability.NotReachable)
                        return new InternetUnreachable();

                    if (!global::Unity.Services.RemoteConfig.Utilities.CheckForInternetConnection())
                        return new ConnectionFailed();

                    if (!string.IsNullOrEmpty(ServicesConfigUrl))
                    {
                        // A failed download or an unset URL is only logged. The load still returns
                        // Success, with that dictionary left empty; missing files below behave the
                        // same way.
                        var servicesConfig = await LoadJsonFromUrl(ServicesConfigUrl, cancellationToken);
                        if (servicesConfig != null)
                        {
                            foreach (var key in servicesConfig.Keys)
                            {
                                AppAttributes.ServicesConfig[key] = servicesConfig[key];
                            }
                        }
                    }
                    else
                    {
                        _logger.Error("ServicesConfigUrl is not set.");
                    }

                    if (!string.IsNullOrEmpty(VersionNumberUrl))
                    {
                        var versionConfig = await LoadJsonFromUrl(VersionNumberUrl, cancellationToken);
                        if (versionConfig != null)
                        {
                            foreach (var key in versionConfig.Keys)
                            {
                                AppAttributes.VersionNumber[key] = versionConfig[key];
                            }
                        }
                    }
                    else
                    {
                        _logger.Error("VersionNumberUrl is not set.");
                    }
                }
                else
                {
                    var servicesConfigPath = Path.Combine(Application.streamingAssetsPath, "ServicesConfig.json");
                    var versionNumberPath = Path.Combine(Application.streamingAssetsPath, "VersionNumber.json");
                    
                    if (File.Exists(servicesConfigPath))
                    {
                        var servicesConfigJson = await File.ReadAllTextAsync(servicesConfigPath, cancellationToken);
                        // Malformed JSON, or a nested object or array as a value, makes
                        // deserialization throw, which is caught below as UnexpectedError. A JSON
                        // body of null yields null and is skipped.
                        var servicesConfig = JsonConvert.DeserializeObject<Dictionary<string, string>>(servicesConfigJson);
                        if (servicesConfig != null)
                        {
                            foreach (var key in servicesConfig.Keys)
                            {
                                AppAttributes.ServicesConfig[key] = servicesConfig[key];
                            }
                        }
                    }
                    else
                    {
                        _logger.Error("ServiceConfig.json not found in StreamingAssets.");
                    }
                    
                    if (File.Exists(versionNumberPath))
                    {
                        var versionNumberJson = await File.ReadAllTextAsync(versionNumberPath, cancellationToken);
                        var versionConfig = JsonConvert.DeserializeObject<Dictionary<string, string>>(versionNumberJson);
                        if (versionConfig != null)
                        {
                            foreach (var key in versionConfig.Keys)
                            {
                                AppAttributes.VersionNumber[key] = versionConfig[key];
                            }
                        }
                    }
                    else
                    {
                        _logger.Error("VersionNumber.json not found in StreamingAssets.");
                    }
                }
            }
            catch (Exception e)
            {
                // Cancellation also ends here: an OperationCanceledException from LoadJsonFromUrl
                // or ReadAllTextAsync becomes UnexpectedError.
                _logger.Error($"Unexpected exception caught while loading remote config: {e}");
                return new UnexpectedError(e);
            }

            return new OneOf.Types.Success();
        }

        private async Task<Dictionary<string, string>> LoadJsonFromUrl(string url, CancellationToken cancellationToken)
        {
            using var webRequest = UnityWebRequest.Get(url);
            // The request is polled every Task.Yield. On cancellation it is aborted before the
            // exception is thrown, so the transfer stops.
            var operation = webRequest.SendWebRequest();

            while (!operation.isDone)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    webRequest.Abort();
                    cancellationToken.ThrowIfCancellationRequested();
                }

                await Task.Yield();
            }

            // Network and HTTP errors are logged and return null, which Load treats as an empty
            // dictionary.
            if (webRequest.result != UnityWebRequest.Result.Success)
            {
                _logger.Error($"Failed to download JSON from {url}: {webRequest.error}");
                return null;
            }

            var jsonText = webRequest.downloadHandler.text;
            return JsonConvert.DeserializeObject<Dictionary<string, string>>(jsonText);
        }
    }
}
