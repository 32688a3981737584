/*
 * Caches downloaded images as files in a folder under the persistent data path, each named by a
 * hash of the image's absolute URI. RetrieveImage first asks the loading queue for the cached
 * file. Only when that does not complete does it go to the web: a HEAD request checks content type
 * and size, then a GET body is handed to the saving queue, which writes it to the same path and
 * returns the texture. Construction triggers a cleanup of files not accessed within the TTL, and
 * Dispose releases both queues.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using Tangle.App.Queue;
using Tangle;

namespace Tangle.App.Unity
{
    public class UnityTextureCache : System.IDisposable
    {
        private const string _cacheDir = "UploadCache";
        private DirectoryInfo CacheDirectory;
        /// <summary>
        /// Measured against each file's last-access time, not its creation time.
        /// </summary>
        private const int _cacheTTLInDays = 30;

        public TextureLoadingQueue TextureLoadingQueue { get; private set; }
        public TextureSavingQueue TextureSavingQueue { get; private set; }

        ITangleLogger _logger;
        HttpRequestQueue _httpRequestQueue;
        /// <summary>
        /// The constructor's CleanCache call also creates the cache directory if it is absent, so
        /// the folder exists once construction returns.
        /// </summary>
        public UnityTextureCache(HttpRequestQueue httpRequestQueue, ITangleLogger logger)
        {
            CacheDirectory = new DirectoryInfo(Path.Combine(UnityEngine.Device.Application.persistentDataPath, _cacheDir));
            _logger = logger;

            TextureLoadingQueue = new TextureLoadingQueue(_logger);
            TextureSavingQueue = new TextureSavingQueue(_logger);
            _httpRequestQueue = httpRequestQueue;
            // Trim stale files from the cache on startup.
            CleanCache(false);
        }

        public void Dispose()
        {
            TextureLoadingQueue.Dispose();
            TextureSavingQueue.Dispose();
        }

        /// <summary>
        /// With forceDelete true every file is deleted. Otherwise only files whose last access is
        /// more than 30 days old are removed: 31 days gives TotalDays 31 &gt; 30 and the file is
        /// deleted, while exactly 30 days is kept. The Where filter is lazy, so it is evaluated
        /// inside the unawaited Task and the method returns before the deletions finish.
        /// </summary>
        public void CleanCache(bool forceDelete)
        {
            if (!CacheDirectory.Exists) { CacheDirectory.Create(); }
            IEnumerable<FileInfo> oldFiles = CacheDirectory.GetFiles();
            if (!forceDelete) { oldFiles = oldFiles.Where((file) => TimeSpan.FromTicks(DateTime.UtcNow.Ticks - file.LastAccessTimeUtc.Ticks).TotalDays > _cacheTTLInDays); }
            Task.Run(() => { foreach (var file in oldFiles) { System.IO.File.Delete(file.ToString()); }; });
        }

        /// <summary>
        /// Both properties re-enumerate the directory on each access; CacheSize is the total in
        /// bytes.
        /// </summary>
        public int NumFilesInCache => CacheDirectory.GetFiles().Length;
        public long CacheSize => CacheDirectory.GetFiles().Sum(file => file.Length);

        public async Task<Texture2D> RetrieveImage(CancellationToken cancelToken, System.Uri uri, string authToken = null)
        {
            // See if we've already downloaded it.
            var localTask = await TextureLoadingQueue.QueueRequestAsync(cancelToken, GenerateLocalPathFromUri(uri), uri.ToString());
            // Any status other than Complete falls through to a web download.
            if (localTask.Status == QueuedStatus.Complete) { return localTask.Texture; }

            return await RetrieveImageFromWeb(cancelToken, uri, authToken);
        }

        private async Task<Texture2D> RetrieveImageFromWeb(CancellationToken cancelToken, System.Uri uri, string authToken = null)
        {
            // Headers are null when no token is given; otherwise a Bearer Authorization header is
            // sent with both requests.
            Dictionary<string, string> headers = authToken == null ? null : new Dictionary<string, string>() { { "Authorization", $"Bearer {authToken}" } };
            var sizeDetectionRequest = await _httpRequestQueue.QueueRequestAsync(cancelToken, uri, 3, headers, HttpMethod.Head);
            if (sizeDetectionRequest.Status == QueuedStatus.Complete)
            {
                // Every Content-Type value must contain "image". For example, "image/png" passes,
                // but "text/html" throws ArgumentException, as does a missing header.
                if (sizeDetectionRequest.Response.Content.Headers.TryGetValues("Content-Type", out var contentTypes))
                {
                    foreach (var contentType in contentTypes)
                    {
                        if (contentType.Contains("image")) { }
                        else
                        {
                            _logger.Error($"Tried to parse a non-image as an image (was {contentType}) {uri})");
                            throw new ArgumentException($"URI is not an image: {uri}");
                        }
                    }
                }
                else
                {
                    _logger.Error($"no content type header for {uri}");
                    throw new ArgumentException($"URI has no content-type headers: {uri}");
                }

                if (sizeDetectionRequest.Response.Content.Headers.TryGetValues("Content-Length", out var contentLengths))
                {
                    // All Content-Length values are summed and converted with decimal megabytes.
                    // For example, 9,000,000 bytes is 9.00 MB, which is at least 8, so only a
                    // warning is logged and the download still proceeds.
                    long totalLongsize = 0;
                    foreach (var contentLength in contentLengths) { if (long.TryParse(contentLength, out var longSize)) { totalLongsize += longSize; } }
                    float imgSizeInMB = totalLongsize / 1000f / 1000f;
                    if (imgSizeInMB >= 8) { _logger.Warning($"TODO: Inform user image too big (was {imgSizeInMB:0.00}MB) {uri})"); }
                }
                else { _logger.Warning("URL had no Content-Length header. headers were: " + string.Join(", ", sizeDetectionRequest.Response.Content.Headers.Select(h => h.Key + ": " + string.Join(", ", h.Value)))); }
            }
            else { _logger.Warning("sizeDetectRequest failed: " + sizeDetectionRequest.Response.Content?.ToString() ?? "sizeDetectRequest failed"); }

            // This GET runs even when the HEAD request did not complete, since that case only
            // logged a warning.
            var webRequest = await _httpRequestQueue.QueueRequestAsync(cancelToken, uri, 3, headers);
            if (webRequest.Status == QueuedStatus.Complete)
            {
                var response = webRequest.Response;
                var textureSaver = await TextureSavingQueue.QueueRequestAsync(cancelToken, GenerateLocalPathFromUri(uri), uri, response.Content);
                if (textureSaver.Status == QueuedStatus.Complete) { return textureSaver.Texture; }
            }
            // Reached when either the GET or the save step did not complete.
            throw new Exception("Retrieve image failed but an exception wasn't thrown? -- " + webRequest.Exception?.ToString() ?? "retrieve image failed");
        }

        /// <summary>
        /// Returns null if combining the path throws, logging a security exception separately from
        /// other exceptions.
        /// </summary>
        private string GenerateLocalPathFromUri(System.Uri uri)
        {
            var hash = GenerateMD5HashFromString(uri.AbsoluteUri);
            try { return Path.Combine(CacheDirectory.ToString(), hash); }
            catch (System.Security.SecurityException) { _logger.Warning($"Tangle does not have access to write to the {CacheDirectory} folder."); }
            catch (System.Exception ex) { _logger.Warning(ex); }
            return null;
        }

        /// <summary>
        /// Hashes the default encoding's bytes of the string with SHA-256. BitConverter formats the
        /// 32 bytes as uppercase hex pairs joined by hyphens, giving a 95-character file name.
        /// </summary>
        private string GenerateMD5HashFromString(string content)
        {
            using (var hasher = SHA256.Create())
            {
                var rawHash = hasher.ComputeHash(System.Text.UTF8Encoding.Default.GetBytes(content));
                var stringHash = System.BitConverter.ToString(rawHash);
                return stringHash;
            }
        }
    }
}
