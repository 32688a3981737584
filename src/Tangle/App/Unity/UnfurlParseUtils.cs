/*
 * Static helpers for link previews: fetching unfurl metadata from the server, recognising YouTube
 * and GIPHY links in that data and deriving a playable address, and reading a stream into bytes.
 * Expected failures come back as OneOf results instead of exceptions, so callers branch with
 * TryPick or Switch.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using JalroLix.AbsurdServer;
using Cysharp.Threading.Tasks;
using OneOf;
using OneOf.Types;
using Tangle.App.Queue;
using LightShaft.Scripts;

namespace Tangle.App.Unity
{
    public static class UnfurlParseUtils
    {
        /// <summary>
        /// An unqualifiable URL returns an UnfurlError wrapping NotUri without any request. uri and
        /// authToken pass straight to AbsurdServer.UnfurlURL with the qualified string. Request
        /// failures come back as UnfurlRequestFailed, while OperationCanceledException is excluded
        /// by the filter and propagates to the caller.
        /// </summary>
        public static async Task<OneOf<Unfurl, UnfurlError>> UnfurlUrlData(string unfurlUrl, string authToken,
            Uri uri, CancellationToken cancellationToken)
        {
            var qualityUrlResult = UrlUtils.QualifyUrl(unfurlUrl);

            if (qualityUrlResult.TryPickT1(out var notUri, out var qualifiedString))
            {
                return new UnfurlError(notUri);
            }

            try
            {
                Unfurl unfurl = await AbsurdServer.UnfurlURL(uri, authToken, qualifiedString, cancellationToken);
                return unfurl;
            }
            catch (Exception e) when(e is not OperationCanceledException)
            {
                return new UnfurlError(new UnfurlRequestFailed(e));
            }
        }

        /// <summary>
        /// Captures the text after the first "v=" up to the next ampersand or the end, so
        /// "watch?v=abc123&amp;t=5" yields "abc123". A null or empty URL returns an
        /// ArgumentNullException value.
        /// </summary>
        public static OneOf<string, InvalidOperationException, ArgumentNullException> TryParseYouTubeIdFromUnfurl(Unfurl unfurlData)
        {
            if (string.IsNullOrEmpty(unfurlData.url)) return new ArgumentNullException();
            
            var regex = new Regex("v=([^&]+)");
            var match = regex.Match(unfurlData.url);

            if (match.Success && match.Groups.Count >= 1) return Convert.ToString(match.Groups[1].Value);

            return new InvalidOperationException("Can't parse YouTube URL from given URL data");
        }

        /// <summary>
        /// Requires both the lower-cased "youtube.com/watch?v=" pattern and an extractable ID, so
        /// short youtu.be links return false.
        /// </summary>
        public static bool DoesUnfurlContainYoutubeUrl(Unfurl unfurl)
        {
            if (string.IsNullOrWhiteSpace(unfurl.url)) return false;
            
            return unfurl.url.ToLower().Contains("youtube.com/watch?v=") &&
                   TryParseYouTubeIdFromUnfurl(unfurl).TryPickT0(out var _, out var _);
        }

        public static bool IsURLGif(string url)
        {
            if (string.IsNullOrWhiteSpace(url)) return false;
            // A GIPHY .gif or .webp, which TryParseGiphyToVideoUrlFromData turns into its mp4.
            var lower = url.ToLower();
            return lower.Contains("giphy.com") && (lower.Contains(".gif") || lower.Contains(".webp"));
        }
        
        /// <summary>
        /// Any URL containing giphy.com, in any case, succeeds, even if no extension matched and it
        /// comes back unchanged. The extension and "-downsized" replacements are case-sensitive and
        /// change every occurrence, so "media/abc/giphy-downsized.gif" becomes
        /// "media/abc/giphy.mp4".
        /// </summary>
        public static OneOf<string, InvalidOperationException> TryParseGiphyToVideoUrlFromData(Unfurl unfurlData)
        {
            if (!string.IsNullOrEmpty(unfurlData.url))
            {
                var url = unfurlData.url;
                
                if (url.ToLower().Contains("giphy.com"))
                {
                    var gifUrl = url;
                
                    if (url.Contains(".gif"))
                    {
                        gifUrl = url.Replace(".gif", ".mp4");
                    } else if (url.Contains(".webp"))
                    {
                        gifUrl = url.Replace(".webp", ".mp4");
                    }

                    if (gifUrl.Contains("-downsized"))
                    {
                        gifUrl = gifUrl.Replace("-downsized", string.Empty);
                    }
                
                    return gifUrl;
                }
            }

            return new InvalidOperationException("Can't parse GIPHY URL from given URL data");
        }

        /// <summary>
        /// Rewinds to the start, so the stream must be seekable with a known Length. Read can
        /// return fewer bytes than asked, which is why it loops until the buffer is full.
        /// Convert.ToInt32 throws OverflowException for lengths above int.MaxValue.
        /// </summary>
        public static byte[] ToByteArray(Stream stream)
        {
            stream.Position = 0;
            var buffer = new byte[stream.Length];
            int totalBytesCopied = 0;
            while (totalBytesCopied < stream.Length)
            {
                totalBytesCopied += stream.Read(buffer, totalBytesCopied, Convert.ToInt32(stream.Length) - totalBytesCopied);
            }
            return buffer;
        }
    }
}
