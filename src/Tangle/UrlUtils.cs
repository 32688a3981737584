using System;
using OneOf;

namespace Tangle
{
    public static class UrlUtils
    {
        public static OneOf<string, UrlIsNotUri> QualifyUrl(string url)
        {
            // Checks if valid URI
            var tempURI = TryGetUriFromUrl(url);
            if (tempURI == null)
            {
                return default(UrlIsNotUri);
            }

            // If they don't have any prefix it adds one (http://)
            try
            {
                // We have to check explicitly since the error might not get thrown otherwise
                var scheme = tempURI.GetLeftPart(UriPartial.Scheme);
                if (scheme.Equals("http://") == scheme.Equals("https://"))
                {
                    return scheme.EndsWith("://") ? url.Replace(scheme, "http://") : "http://" + url;
                }
            }
            catch
            {
                url = "http://" + url;
            }

            return url;
        }

        public static Uri TryGetUriFromUrl(string url)
        {
            return Uri.TryCreate(url, UriKind.RelativeOrAbsolute, out var uri) ? uri : null;
        }

        public static bool TryGetUrlHost(string url, out string hostReturnString)
        {
            var uri = TryGetUriFromUrl(url);
            if (uri == null)
            {
                hostReturnString = null;
                return false;
            }

            try
            {
                var uriHost = uri.GetComponents(UriComponents.Host, UriFormat.SafeUnescaped);

                //if they use the www subdomain, remove it
                if (uriHost.Contains("www."))
                {
                    uriHost = uriHost.Replace("www.", "");
                }

                hostReturnString = uriHost;
                return true;
            }
            catch
            {
                // A relative URI has no host component and throws, so the result is false.
                hostReturnString = null;
                return false;
            }
        }
    }
}
