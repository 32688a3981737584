// Stand-in for the backend server behind JalroLix.AbsurdServer: one in-process store per server
// address, seeded from the embedded seed.json (accounts, servers, memberships), holding tokens,
// profiles, bits and uploads. A server outlives its clients: each store keeps its state in a file
// (`{folder}/{host}-{port}/store.json`, uploads in `files/` beside it), saved as it changes and
// loaded again when the program opens the folder at its next start. It serves the uploaded files
// over HTTP at `/files/{hash}` on loopback (FileServer). RevokeToken, RemoveMembership and Reset are
// what only an operator could do.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using UnityEngine.Networking;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace JalroLix.AbsurdServer
{
    public sealed class ServerStore
    {
        internal sealed class Account
        {
            public uint userId;
            public string emailAddress;
            public string password;
            public string displayName;
        }

        internal sealed class ServerRecord
        {
            public Server server;
            public bool openToNewAccounts;
        }

        internal sealed class StoredUpload
        {
            public Upload upload;
            public uint serverId;
        }

        internal sealed class StoredProfile
        {
            public uint serverId;
            public MembershipProfile<JObject> profile;
        }

        // The seed, and a saved store: the seed's fields and what the server has kept since.
        private sealed class Seed
        {
            public int pageSize;
            public List<Account> users;
            public List<ServerRecord> servers;
            public List<Membership> memberships;
            public Dictionary<string, uint> tokens;
            public List<StoredProfile> profiles;
            public List<Bit<JObject>> bits;
            public List<StoredUpload> uploads;
            public uint lastBitId, lastUploadId;
        }

        private static readonly Dictionary<string, ServerStore> Stores = new Dictionary<string, ServerStore>();
        private static readonly Dictionary<string, Uri> FileServers = new Dictionary<string, Uri>();
        // Where the stores keep their files (the program names it; by default beside the program's data folder).
        public static string Folder { get; private set; } = Path.Combine(AppContext.BaseDirectory, "Backend");

        private readonly Uri _baseUri;
        private readonly string _folder;
        private string _saved;

        internal int PageSize;
        internal List<Account> Accounts;
        internal List<ServerRecord> Servers;
        internal List<Membership> Memberships;
        internal Dictionary<string, uint> Tokens;
        internal Dictionary<(uint serverId, uint userId), MembershipProfile<JObject>> Profiles;
        internal SortedDictionary<uint, Bit<JObject>> Bits;
        internal SortedDictionary<uint, StoredUpload> Uploads;
        internal Dictionary<uint, Subscription> Subscriptions;
        internal uint LastBitId, LastUploadId;

        private ServerStore(Uri baseUri, string folder)
        {
            _baseUri = baseUri;
            _folder = Path.Combine(folder, $"{baseUri.Host}-{baseUri.Port}");
            Subscriptions = new Dictionary<uint, Subscription>();
            string saved = Path.Combine(_folder, "store.json");
            if (File.Exists(saved)) Load(JsonConvert.DeserializeObject<Seed>(_saved = File.ReadAllText(saved)));
            else Reset();
        }

        // One store per scheme, host and port; the base URI's path does not matter.
        internal static ServerStore For(Uri baseUri)
        {
            string key = baseUri.GetLeftPart(UriPartial.Authority);
            lock (Stores)
            {
                if (!Stores.TryGetValue(key, out var store)) Stores.Add(key, store = new ServerStore(baseUri, Folder));
                return store;
            }
        }

        // The server's start: every store is loaded anew from its file in `folder` (or the folder it had) at
        // its next call. Subscriptions are the host's and are not kept.
        public static void Open(string folder = null)
        {
            lock (Stores)
            {
                Folder = folder ?? Folder;
                Stores.Clear();
            }
        }

        // Back to the seed: accounts, servers, memberships and profiles as seeded; no tokens, bits or uploads.
        public void Reset()
        {
            Seed seed;
            using (var stream = typeof(ServerStore).Assembly.GetManifestResourceStream("AbsurdServer.seed.json"))
            using (var reader = new StreamReader(stream))
                seed = JsonConvert.DeserializeObject<Seed>(reader.ReadToEnd());
            lock (this)
            {
                if (Directory.Exists(FilePath(""))) Directory.Delete(FilePath(""), true);
                Load(seed);
                Subscriptions.Clear();
                Save();
            }
        }

        private void Load(Seed seed)
        {
            PageSize = seed.pageSize;
            Accounts = seed.users;
            Servers = seed.servers;
            Memberships = seed.memberships.Select(m => WithServer(m.userId, m.serverId, m.type)).ToList();
            Tokens = seed.tokens ?? new Dictionary<string, uint>();
            Profiles = new Dictionary<(uint, uint), MembershipProfile<JObject>>();
            foreach (var p in seed.profiles ?? new List<StoredProfile>())
                Profiles[(p.serverId, p.profile.userId)] = p.profile;
            if (seed.profiles == null)
                foreach (var m in Memberships)
                    SetProfile(m.serverId, m.userId, new JObject { ["DisplayName"] = Accounts.First(a => a.userId == m.userId).displayName });
            Bits = new SortedDictionary<uint, Bit<JObject>>((seed.bits ?? new List<Bit<JObject>>()).ToDictionary(b => b.bitId));
            Uploads = new SortedDictionary<uint, StoredUpload>((seed.uploads ?? new List<StoredUpload>()).ToDictionary(u => u.upload.uploadId));
            LastBitId = seed.lastBitId;
            LastUploadId = seed.lastUploadId;
        }

        // Writes the store's file when its state has changed (each call ends here; a whole file replaces the last).
        internal void Save()
        {
            string json = JsonConvert.SerializeObject(new Seed
            {
                pageSize = PageSize, users = Accounts, servers = Servers, memberships = Memberships, tokens = Tokens,
                profiles = Profiles.Select(p => new StoredProfile { serverId = p.Key.serverId, profile = p.Value }).ToList(),
                bits = Bits.Values.ToList(), uploads = Uploads.Values.ToList(), lastBitId = LastBitId, lastUploadId = LastUploadId,
            }, Formatting.Indented);
            if (json == _saved) return;
            Directory.CreateDirectory(_folder);
            File.WriteAllText(Path.Combine(_folder, "store.json.new"), json);
            File.Move(Path.Combine(_folder, "store.json.new"), Path.Combine(_folder, "store.json"), true);
            _saved = json;
        }

        private string FilePath(string hash) => Path.Combine(_folder, "files", hash);

        // Billing belongs to the host: servers are unpaid unless a test's own call sets a subscription.
        public void SetSubscription(uint serverId, Subscription subscription)
        {
            lock (this) Subscriptions[serverId] = subscription;
        }

        public void RevokeToken(string token)
        {
            lock (this)
            {
                Tokens.Remove(token);
                Save();
            }
        }

        public void RemoveMembership(uint userId, uint serverId)
        {
            lock (this)
            {
                Memberships.RemoveAll(m => m.userId == userId && m.serverId == serverId);
                Profiles.Remove((serverId, userId));
                Save();
            }
        }

        internal static string Now() => DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", System.Globalization.CultureInfo.InvariantCulture);

        internal static MessageException Error(ErrorCode code, HttpStatusCode status) => new MessageException(code.ToString(), code, status);

        // The calls below run under lock (this).

        internal Membership WithServer(uint userId, uint serverId, MembershipType type)
        {
            var server = Servers.First(s => s.server.serverId == serverId).server;
            return new Membership { userId = userId, serverId = serverId, type = type, name = server.name, description = server.description, uuid = server.uuid };
        }

        internal Account FindAccount(string emailAddress) =>
            Accounts.FirstOrDefault(a => string.Equals(a.emailAddress, emailAddress, StringComparison.OrdinalIgnoreCase));

        internal User IssueToken(Account account)
        {
            var bytes = new byte[24];
            RandomNumberGenerator.Fill(bytes);
            string token = Convert.ToHexString(bytes).ToLowerInvariant();
            Tokens.Add(token, account.userId);
            Save();
            return new User { userId = account.userId, emailAddress = account.emailAddress, authToken = token };
        }

        internal Account Authorize(string token)
        {
            if (token == null || !Tokens.TryGetValue(token, out uint userId)) throw Error(ErrorCode.NotAuthorized, HttpStatusCode.Unauthorized);
            return Accounts.First(a => a.userId == userId);
        }

        internal void RequireMember(Account account, uint serverId)
        {
            if (!Memberships.Any(m => m.userId == account.userId && m.serverId == serverId))
                throw Error(ErrorCode.MemberNotFound, HttpStatusCode.Forbidden);
        }

        internal MembershipProfile<JObject> SetProfile(uint serverId, uint userId, JObject data)
        {
            var profile = new MembershipProfile<JObject> { userId = userId, updatedAt = Now(), data = (JObject)data.DeepClone() };
            Profiles[(serverId, userId)] = profile;
            return Copy(profile);
        }

        internal static MembershipProfile<JObject> Copy(MembershipProfile<JObject> p) =>
            new MembershipProfile<JObject> { userId = p.userId, updatedAt = p.updatedAt, data = (JObject)p.data.DeepClone() };

        internal Bit<JObject> FindBit(Account account, uint bitId)
        {
            if (!Bits.TryGetValue(bitId, out var bit)) throw Error(ErrorCode.NotFound, HttpStatusCode.NotFound);
            RequireMember(account, bit.serverId);
            return bit;
        }

        internal Bit<JObject> CreateBit(Account account, Bit<JObject> proto)
        {
            RequireMember(account, proto.serverId);
            string now = Now();
            var bit = new Bit<JObject>
            {
                bitId = ++LastBitId, serverId = proto.serverId, appId = proto.appId, userId = account.userId, type = proto.type,
                isPrivate = proto.isPrivate, createdAt = now, updatedAt = now, data = (JObject)proto.data?.DeepClone() ?? new JObject(),
            };
            Bits.Add(bit.bitId, bit);
            return bit.Clone();
        }

        internal Bit<JObject> UpdateBit(Account account, uint bitId, JObject data)
        {
            var bit = FindBit(account, bitId);
            bit.data = (JObject)data?.DeepClone() ?? new JObject();
            bit.updatedAt = Now();
            return bit.Clone();
        }

        internal Upload AddUpload(Account account, uint serverId, string originalFilename, byte[] bytes)
        {
            RequireMember(account, serverId);
            _ = FileServer;
            string hash = Convert.ToHexString(SHA256.HashData(bytes)).ToLowerInvariant();
            Directory.CreateDirectory(FilePath(""));
            File.WriteAllBytes(FilePath(hash), bytes);
            var upload = new Upload { uploadId = ++LastUploadId, hashedFilename = hash, originalFilename = originalFilename };
            Uploads.Add(upload.uploadId, new StoredUpload { upload = upload, serverId = serverId });
            return Copy(upload);
        }

        internal void DeleteUpload(Account account, uint uploadId)
        {
            if (!Uploads.TryGetValue(uploadId, out var stored)) throw Error(ErrorCode.NotFound, HttpStatusCode.NotFound);
            RequireMember(account, stored.serverId);
            Uploads.Remove(uploadId);
            string hash = stored.upload.hashedFilename;
            if (!Uploads.Values.Any(u => u.upload.hashedFilename == hash)) File.Delete(FilePath(hash));
        }

        internal static Upload Copy(Upload u) => new Upload { uploadId = u.uploadId, hashedFilename = u.hashedFilename, originalFilename = u.originalFilename };

        // Where this server's uploads are served, started once a process: its own address when that is a
        // loopback http address, else a free loopback port (the program points the server's host there).
        public Uri FileServer
        {
            get
            {
                string key = _baseUri.GetLeftPart(UriPartial.Authority);
                lock (FileServers)
                {
                    if (FileServers.TryGetValue(key, out var served)) return served;
                    var own = _baseUri.IsLoopback && _baseUri.Scheme == Uri.UriSchemeHttp ? new Uri($"http://{_baseUri.Authority}/") : null;
                    var baseUri = _baseUri;
                    return FileServers[key] = LoopbackServer.Start(context => Serve(baseUri, context), own);
                }
            }
        }

        // Serves a file of the store the base URI has now (a restart loads a new one).
        private static async Task Serve(Uri baseUri, HttpListenerContext context)
        {
            var segments = context.Request.Url.AbsolutePath.Trim('/').Split('/');
            byte[] bytes = null;
            string name = null;
            var store = For(baseUri);
            if (segments.Length >= 2 && segments[^2] == "files")
                lock (store)
                {
                    name = store.Uploads.Values.Select(u => u.upload).FirstOrDefault(u => u.hashedFilename == segments[^1])?.originalFilename;
                    if (name != null) bytes = File.ReadAllBytes(store.FilePath(segments[^1]));
                }
            var response = context.Response;
            if (bytes == null) response.StatusCode = 404;
            else
            {
                response.ContentType = ContentType(name);
                response.ContentLength64 = bytes.Length;
                if (context.Request.HttpMethod != "HEAD") await response.OutputStream.WriteAsync(bytes);
            }
        }

        private static string ContentType(string fileName)
        {
            switch (Path.GetExtension(fileName ?? "").ToLowerInvariant())
            {
                case ".png": return "image/png";
                case ".jpg":
                case ".jpeg": return "image/jpeg";
                case ".gif": return "image/gif";
                case ".webp": return "image/webp";
                default: return "application/octet-stream";
            }
        }
    }
}
