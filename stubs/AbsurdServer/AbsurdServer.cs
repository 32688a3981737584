// Stand-in for JalroLix.AbsurdServer.AbsurdServer (the backend SDK's static REST client): every
// call goes to the in-process ServerStore of its base URI, asynchronously, and answers or throws
// (MessageException) as the server would. Lists page through `links.next`.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Account = JalroLix.AbsurdServer.ServerStore.Account;

namespace JalroLix.AbsurdServer
{
    public static class AbsurdServer
    {
        private static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

        // The store behind a base URI, for what only a server operator could do (tests).
        public static ServerStore Store(Uri baseUri) => ServerStore.For(baseUri);

        private static async Task<ServerStore> Enter(Uri baseUri, CancellationToken cancellationToken)
        {
            await Task.Yield();
            cancellationToken.ThrowIfCancellationRequested();
            return ServerStore.For(baseUri);
        }

        // Runs `call` under the store's lock for the account that holds `authToken`, and saves what it changed.
        private static async Task<T> Call<T>(Uri baseUri, string authToken, CancellationToken cancellationToken, Func<ServerStore, Account, T> call)
        {
            var store = await Enter(baseUri, cancellationToken);
            lock (store)
                try { return call(store, store.Authorize(authToken)); }
                finally { store.Save(); }
        }

        private static Task Call(Uri baseUri, string authToken, CancellationToken cancellationToken, Action<ServerStore, Account> call) =>
            Call<object>(baseUri, authToken, cancellationToken, (store, account) => { call(store, account); return null; });

        #region Accounts

        public static async Task CheckEmail(Uri baseUri, string emailAddress, CancellationToken cancellationToken = default)
        {
            var store = await Enter(baseUri, cancellationToken);
            lock (store)
                if (store.FindAccount(emailAddress) == null) throw ServerStore.Error(ErrorCode.UserAccountUnknown, HttpStatusCode.NotFound);
        }

        public static async Task<User> Login(Uri baseUri, string emailAddress, string password, CancellationToken cancellationToken = default)
        {
            var store = await Enter(baseUri, cancellationToken);
            lock (store)
            {
                var account = store.FindAccount(emailAddress);
                if (account == null || account.password != password) throw ServerStore.Error(ErrorCode.INVALID_EMAIL_AND_PASSWORD, HttpStatusCode.Unauthorized);
                return store.IssueToken(account);
            }
        }

        // A new account joins, as a plain member, every server the seed opens to new accounts.
        public static async Task<User> SignUp(Uri baseUri, string emailAddress, string password, string inviteCode, CancellationToken cancellationToken = default)
        {
            var store = await Enter(baseUri, cancellationToken);
            lock (store)
            {
                if (store.FindAccount(emailAddress) != null) throw ServerStore.Error(ErrorCode.EMAIL_ALREADY_IN_USE, HttpStatusCode.Conflict);
                var account = new Account { userId = store.Accounts.Max(a => a.userId) + 1, emailAddress = emailAddress, password = password, displayName = "" };
                store.Accounts.Add(account);
                foreach (var server in store.Servers.Where(s => s.openToNewAccounts))
                    store.Memberships.Add(store.WithServer(account.userId, server.server.serverId, MembershipType.SERVER_MEMBER));
                return store.IssueToken(account);
            }
        }

        public static Task<User> Profile(Uri baseUri, string authToken, CancellationToken cancellationToken = default) =>
            Call(baseUri, authToken, cancellationToken, (s, a) => new User { userId = a.userId, emailAddress = a.emailAddress, authToken = authToken });

        public static async Task<Info> Info(Uri baseUri, CancellationToken cancellationToken = default)
        {
            await Enter(baseUri, cancellationToken);
            return new Info();
        }

        public static Task SignAllAgreements(Uri baseUri, string authToken, CancellationToken cancellationToken = default) =>
            Call(baseUri, authToken, cancellationToken, (s, a) => { });

        public static Task<Subscription> GetSubscription(Uri baseUri, string authToken, uint serverId, CancellationToken cancellationToken = default) =>
            Call(baseUri, authToken, cancellationToken, (s, a) =>
            {
                s.RequireMember(a, serverId);
                return s.Subscriptions.TryGetValue(serverId, out var paid) ? paid : new Subscription { remoteStatus = SubscriptionRemoteStatus.NONE };
            });

        #endregion

        #region Uploads

        public static Task<Pagination<Upload>> ListUploads(Uri baseUri, string authToken, uint serverId, CancellationToken cancellationToken = default) =>
            GetPaginationLink<Upload>(baseUri, authToken, $"servers/{serverId}/uploads", cancellationToken);

        public static async Task<Upload> UploadFile(Uri baseUri, string authToken, string path, uint serverId, CancellationToken cancellationToken = default)
        {
            await Call(baseUri, authToken, cancellationToken, (s, a) => s.RequireMember(a, serverId));
            byte[] bytes = await File.ReadAllBytesAsync(path, cancellationToken);
            return await Call(baseUri, authToken, cancellationToken, (s, a) => s.AddUpload(a, serverId, Path.GetFileName(path), bytes));
        }

        public static Task DeleteUpload(Uri baseUri, string authToken, uint uploadId, CancellationToken cancellationToken = default) =>
            Call(baseUri, authToken, cancellationToken, (s, a) => s.DeleteUpload(a, uploadId));

        #endregion

        #region Memberships and profiles

        public static Task<Pagination<Membership>> Memberships(Uri baseUri, string authToken, CancellationToken cancellationToken = default) =>
            GetPaginationLink<Membership>(baseUri, authToken, "memberships", cancellationToken);

        public static Task<Pagination<Membership>> GetMembershipsForServer(Uri baseUri, string authToken, uint serverId, PaginationOptions paginationOptions, CancellationToken cancellationToken = default) =>
            GetPaginationLink<Membership>(baseUri, authToken, $"servers/{serverId}/memberships", cancellationToken);

        public static Task<List<Membership>> GetAllMembershipsForServer(Uri baseUri, string authToken, uint serverId, PaginationOptions paginationOptions, CancellationToken cancellationToken = default) =>
            GetAll<Membership>(baseUri, authToken, $"servers/{serverId}/memberships", cancellationToken);

        // A member who never saved a profile has none: MemberNotFound, as for a non-member.
        public static Task<MembershipProfile<JObject>> GetOwnMembershipProfile(Uri baseUri, string authToken, uint serverId, CancellationToken cancellationToken = default) =>
            Call(baseUri, authToken, cancellationToken, (s, a) =>
            {
                s.RequireMember(a, serverId);
                if (!s.Profiles.TryGetValue((serverId, a.userId), out var profile)) throw ServerStore.Error(ErrorCode.MemberNotFound, HttpStatusCode.NotFound);
                return ServerStore.Copy(profile);
            });

        public static Task<MembershipProfile<JObject>> UpdateMembershipProfile(Uri baseUri, string authToken, uint serverId, JObject data, CancellationToken cancellationToken = default) =>
            Call(baseUri, authToken, cancellationToken, (s, a) =>
            {
                s.RequireMember(a, serverId);
                return s.SetProfile(serverId, a.userId, data ?? new JObject());
            });

        public static Task<List<MembershipProfile<JObject>>> GetAllMembershipProfilesForServer(Uri baseUri, string authToken, uint serverId, PaginationOptions paginationOptions, CancellationToken cancellationToken = default) =>
            GetAll<MembershipProfile<JObject>>(baseUri, authToken, $"servers/{serverId}/profiles", cancellationToken);

        public static Task<MembershipProfile<JObject>> GetMembershipProfileWithUserId(Uri baseUri, string authToken, uint serverId, uint userId, CancellationToken cancellationToken = default) =>
            Call(baseUri, authToken, cancellationToken, (s, a) =>
            {
                s.RequireMember(a, serverId);
                return FindProfile(s, serverId, userId);
            });

        public static Task<BatchRequest<MembershipProfile<JObject>>[]> BatchGetMembershipProfiles(Uri baseUri, string authToken, uint serverId, IEnumerable<uint> userIds, PaginationOptions paginationOptions, CancellationToken cancellationToken = default) =>
            Call(baseUri, authToken, cancellationToken, (s, a) =>
            {
                s.RequireMember(a, serverId);
                return Batch(userIds, "GET", id => $"/servers/{serverId}/profiles/{id}", id => FindProfile(s, serverId, id));
            });

        private static MembershipProfile<JObject> FindProfile(ServerStore store, uint serverId, uint userId) =>
            store.Profiles.TryGetValue((serverId, userId), out var profile) ? ServerStore.Copy(profile) : throw ServerStore.Error(ErrorCode.NotFound, HttpStatusCode.NotFound);

        #endregion

        #region Bits

        public static Task<List<Bit<JObject>>> GetAllServerBits(Uri baseUri, string authToken, uint serverId, string type, string since, PaginationOptions paginationOptions, CancellationToken cancellationToken = default) =>
            GetAll<Bit<JObject>>(baseUri, authToken, BitsLink($"servers/{serverId}/bits", type, since), cancellationToken);

        public static Task<Pagination<Bit<JObject>>> GetServerBits(Uri baseUri, string authToken, uint serverId, string type, string since, PaginationOptions paginationOptions, CancellationToken cancellationToken = default) =>
            GetPaginationLink<Bit<JObject>>(baseUri, authToken, BitsLink($"servers/{serverId}/bits", type, since), cancellationToken);

        public static Task<Pagination<Bit<JObject>>> GetAppBits(Uri baseUri, string authToken, uint appId, string type, PaginationOptions paginationOptions, CancellationToken cancellationToken = default) =>
            GetPaginationLink<Bit<JObject>>(baseUri, authToken, BitsLink($"apps/{appId}/bits", type, null), cancellationToken);

        private static string BitsLink(string path, string type, string since) =>
            $"{path}?type={Uri.EscapeDataString(type ?? "")}&since={Uri.EscapeDataString(since ?? "")}";

        public static Task<BatchRequest<Bit<JObject>>[]> GetBits(Uri baseUri, string authToken, uint[] bitIds, CancellationToken cancellationToken = default) =>
            Call(baseUri, authToken, cancellationToken, (s, a) => Batch(bitIds, "GET", id => $"/bits/{id}", id => s.FindBit(a, id).Clone()));

        public static Task<Bit<JObject>> CreateBit(Uri baseUri, string authToken, uint serverId, string bitType, JObject payload, CancellationToken cancellationToken = default) =>
            Call(baseUri, authToken, cancellationToken, (s, a) => s.CreateBit(a, new Bit<JObject> { serverId = serverId, type = bitType, data = payload }));

        public static Task<BatchRequest<Bit<JObject>>[]> CreateBits(Uri baseUri, string authToken, IEnumerable<Bit<JObject>> protoBits, CancellationToken cancellationToken = default) =>
            Call(baseUri, authToken, cancellationToken, (s, a) => Batch(protoBits, "POST", b => $"/servers/{b.serverId}/bits", b => s.CreateBit(a, b)));

        public static Task<BatchRequest<Bit<JObject>>[]> CreateBits(Uri baseUri, string authToken, IEnumerable<AbstractBit> protoBits, CancellationToken cancellationToken = default) =>
            CreateBits(baseUri, authToken, protoBits.Select(b => b.ConvertTo<JObject>()), cancellationToken);

        public static Task<Bit<JObject>> UpdateBit(Uri baseUri, string authToken, uint bitId, JObject data, CancellationToken cancellationToken = default) =>
            Call(baseUri, authToken, cancellationToken, (s, a) => s.UpdateBit(a, bitId, data));

        public static Task<BatchRequest<Bit<JObject>>[]> UpdateBits(Uri baseUri, string authToken, IEnumerable<Bit<JObject>> bits, CancellationToken cancellationToken = default) =>
            Call(baseUri, authToken, cancellationToken, (s, a) => Batch(bits, "PATCH", b => $"/bits/{b.bitId}", b => s.UpdateBit(a, b.bitId, b.data)));

        public static Task<BatchRequest<Bit<JObject>>[]> UpdateMixedBits(Uri baseUri, string authToken, IEnumerable<AbstractBit> bits, CancellationToken cancellationToken = default) =>
            UpdateBits(baseUri, authToken, bits.Select(b => b.ConvertTo<JObject>()), cancellationToken);

        public static Task DeleteBit(Uri baseUri, string authToken, uint bitId, CancellationToken cancellationToken = default) =>
            Call(baseUri, authToken, cancellationToken, (s, a) => s.Bits.Remove(s.FindBit(a, bitId).bitId));

        public static Task<BatchRequest[]> DeleteBits(Uri baseUri, string authToken, IEnumerable<uint> bitIds, CancellationToken cancellationToken = default) =>
            Call(baseUri, authToken, cancellationToken, (s, a) => Enumerable.ToArray<BatchRequest>(
                Batch(bitIds, "DELETE", id => $"/bits/{id}", id => s.Bits.Remove(s.FindBit(a, id).bitId))));

        #endregion

        #region Paging and batches

        // Follows a `links.next` link (or a list's first link): "path?filters&page=N".
        public static Task<Pagination<T>> GetPaginationLink<T>(Uri baseUri, string authToken, string link, CancellationToken cancellationToken = default) =>
            Call(baseUri, authToken, cancellationToken, (s, a) =>
            {
                int q = link.IndexOf('?');
                string path = q < 0 ? link : link.Substring(0, q);
                var query = new Dictionary<string, string>();
                foreach (var pair in (q < 0 ? "" : link.Substring(q + 1)).Split('&', StringSplitOptions.RemoveEmptyEntries))
                {
                    var kv = pair.Split('=', 2);
                    query[kv[0]] = Uri.UnescapeDataString(kv.Length > 1 ? kv[1] : "");
                }
                int page = query.Remove("page", out var p) ? int.Parse(p) : 1;
                var items = List(s, a, path.Split('/'), query).Cast<T>().ToList();
                string filters = string.Concat(query.Select(kv => $"{kv.Key}={Uri.EscapeDataString(kv.Value)}&"));
                return new Pagination<T>
                {
                    data = items.Skip((page - 1) * s.PageSize).Take(s.PageSize).ToList(),
                    links = new PaginationLinks { next = items.Count > page * s.PageSize ? $"{path}?{filters}page={page + 1}" : "" },
                };
            });

        private static async Task<List<T>> GetAll<T>(Uri baseUri, string authToken, string link, CancellationToken cancellationToken)
        {
            var all = new List<T>();
            while (!string.IsNullOrEmpty(link))
            {
                var page = await GetPaginationLink<T>(baseUri, authToken, link, cancellationToken);
                all.AddRange(page.data);
                link = page.links.next;
            }
            return all;
        }

        private static IEnumerable<object> List(ServerStore s, Account a, string[] path, Dictionary<string, string> query)
        {
            switch (path)
            {
                case ["memberships"]:
                    return s.Memberships.Where(m => m.userId == a.userId).Cast<object>();
                case ["apps", var id, "bits"]:
                    return Bits(s, query, b => b.appId == uint.Parse(id) && s.Memberships.Any(m => m.userId == a.userId && m.serverId == b.serverId));
                case ["servers", var id, var kind]:
                    uint serverId = uint.Parse(id);
                    s.RequireMember(a, serverId);
                    switch (kind)
                    {
                        case "memberships": return s.Memberships.Where(m => m.serverId == serverId).Cast<object>();
                        case "profiles": return s.Profiles.Where(kv => kv.Key.serverId == serverId).OrderBy(kv => kv.Key.userId).Select(kv => ServerStore.Copy(kv.Value));
                        case "bits": return Bits(s, query, b => b.serverId == serverId);
                        case "uploads": return s.Uploads.Values.Where(u => u.serverId == serverId).Select(u => ServerStore.Copy(u.upload));
                    }
                    break;
            }
            throw ServerStore.Error(ErrorCode.NotFound, HttpStatusCode.NotFound);
        }

        // Bits in id order, of one type when `type` is given, updated at or after `since` when given.
        private static IEnumerable<object> Bits(ServerStore s, Dictionary<string, string> query, Func<Bit<JObject>, bool> where)
        {
            query.TryGetValue("type", out var type);
            query.TryGetValue("since", out var since);
            var after = string.IsNullOrEmpty(since) ? DateTime.MinValue : ParseTime(since);
            return s.Bits.Values.Where(b => where(b) && (string.IsNullOrEmpty(type) || b.type == type) && ParseTime(b.updatedAt) >= after).Select(b => b.Clone());
        }

        private static DateTime ParseTime(string time) =>
            DateTime.Parse(time, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal);

        // One entry per item; an item that fails carries its error code and no body.
        private static BatchRequest<TOut>[] Batch<TIn, TOut>(IEnumerable<TIn> items, string method, Func<TIn, string> path, Func<TIn, TOut> run) =>
            items.Select(item =>
            {
                var entry = new BatchRequest<TOut> { method = method, path = path(item) };
                try { entry.body = run(item); }
                catch (MessageException e) { entry.error.code = e.code; }
                return entry;
            }).ToArray();

        #endregion

        #region Unfurl

        // Reads the page and answers what it declares (og: tags, else <title>); an image answers
        // itself as its picture; a page it can't read gives a plain result with the URL as title.
        public static async Task<Unfurl> UnfurlURL(Uri baseUri, string authToken, string url, CancellationToken cancellationToken = default)
        {
            await Call(baseUri, authToken, cancellationToken, (s, a) => { });
            var unfurl = new Unfurl { url = url, title = url };
            string html;
            Uri pageUri;
            try
            {
                using var response = await Http.GetAsync(url, cancellationToken);
                string mediaType = response.Content.Headers.ContentType?.MediaType;
                if (response.IsSuccessStatusCode && mediaType?.StartsWith("image/") == true) unfurl.image.url = url; // an image is its own picture
                if (!response.IsSuccessStatusCode || (mediaType != "text/html" && mediaType != "application/xhtml+xml")) return unfurl;
                html = await response.Content.ReadAsStringAsync(cancellationToken);
                pageUri = response.RequestMessage.RequestUri;
            }
            catch (Exception e) when (!cancellationToken.IsCancellationRequested &&
                                      e is HttpRequestException or InvalidOperationException or TaskCanceledException or UriFormatException)
            {
                return unfurl;
            }

            var meta = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (Match tag in Regex.Matches(html, @"<meta\s[^>]*>", RegexOptions.IgnoreCase))
            {
                var attributes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (Match attribute in Regex.Matches(tag.Value, @"([\w:-]+)\s*=\s*(?:""([^""]*)""|'([^']*)')"))
                    attributes.TryAdd(attribute.Groups[1].Value, WebUtility.HtmlDecode(attribute.Groups[2].Success ? attribute.Groups[2].Value : attribute.Groups[3].Value).Trim());
                if ((attributes.TryGetValue("property", out var key) || attributes.TryGetValue("name", out key)) && attributes.TryGetValue("content", out var content))
                    meta.TryAdd(key, content);
            }
            var title = Regex.Match(html, @"<title[^>]*>(.*?)</title>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            string declaredTitle = meta.GetValueOrDefault("og:title") ?? (title.Success ? WebUtility.HtmlDecode(title.Groups[1].Value).Trim() : null);
            if (!string.IsNullOrEmpty(declaredTitle)) unfurl.title = declaredTitle;
            unfurl.description = meta.GetValueOrDefault("og:description") ?? meta.GetValueOrDefault("description");
            if (meta.TryGetValue("og:image", out var image) && Uri.TryCreate(pageUri, image, out var imageUri)) unfurl.image.url = imageUri.AbsoluteUri;
            return unfurl;
        }

        #endregion
    }
}
