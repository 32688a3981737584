/*
 * Keeps a cache of one server's bits in step with the backend and with changes made by other
 * clients. A public write first calls the backend. It then applies what the backend stored to
 * BitCache inside ApplyLocally and broadcasts an alert keyed by bit id. A received alert deletes
 * bits locally, fetches everything stored since the oldest alerted timestamp, and passes the
 * alerted bits to BitCache.HandleFreshBits. The alert subscription runs from the end of
 * PrepareInternal until DisconnectInternal, and any call that reads AuthToken throws while no
 * Context is set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JalroLix.AbsurdServer;
using JalroLix.Core.Unity;
using OneOf;
using OneOf.Types;
using BackendErrorCode = JalroLix.AbsurdServer.ErrorCode;

namespace Tangle
{
    /// <summary>
    /// Session service holding the server's bits. Prepare loads every bit of the server into
    /// BitCache; creates, updates and deletes go to the backend first and then into the cache,
    /// and a bit alert tells the other clients, whose stores fetch the changed bits in turn.
    /// BitsChanged repeats every cache change, with originatedLocally set for this client's own.
    /// </summary>
    public class PersistentDataStore : SessionService
    {
        /// <summary>
        /// 8 * 1024 * 1024 = 8,388,608 bytes; a file of exactly that size passes and one byte more
        /// is rejected.
        /// </summary>
        private const long MaxImageBytes = 8 * 1024 * 1024;
        /// <summary>
        /// Matched against the lower-cased extension, so photo.PNG passes and a .gif is rejected.
        /// </summary>
        private static readonly string[] ImageExtensions = { ".jpg", ".jpeg", ".png" };

        private readonly ITangleBackendProvider _backend;
        private readonly IBitAlertProvider _bitAlerts;
        /// <summary>
        /// True only while an ApplyLocally callback is running; OnBitCacheChanged copies it into
        /// each event, so only cache events raised during that callback count as local.
        /// </summary>
        private bool _applyingLocalChange;

        public BitCache BitCache { get; } = new BitCache();

        public event Action<PersistentDataStore, BitsChangedEventArgs> BitsChanged;

        public PersistentDataStore(ITangleBackendProvider backend, IBitAlertProvider bitAlerts, ITangleLogger logger) : base(logger)
        {
            _backend = backend;
            _bitAlerts = bitAlerts;
            BitCache.CollectionChanged += OnBitCacheChanged;
        }

        private string AuthToken => Context?.User.authToken ?? throw new InvalidOperationException("PersistentDataStore is not connected to a session");

        protected override async Task<ServiceConnectionResult> PrepareInternal(SessionContext sessionContext, CancellationToken cancellationToken)
        {
            // With since set to null, every stored bit of the server is fetched.
            var allBits = await _backend.GetAllServerBits(sessionContext.User.authToken, sessionContext.ServerInfo.serverId, null, null, cancellationToken);
            // TryPickT1 splits the result: a NotAuthorizedError fails the prepare, and anything
            // else leaves the JObject list in bits.
            if (allBits.TryPickT1(out NotAuthorizedError notAuthorized, out List<Bit<Newtonsoft.Json.Linq.JObject>> bits))
                return new ServiceConnectionError(notAuthorized);

            BitCache.SynchronizeWith(bits, _logger);
            // Hooked only after the cache is filled, so no alert is handled against an empty
            // cache.
            _bitAlerts.BitAlertReceived += OnBitAlertReceived;
            return new Success();
        }

        protected override Task DisconnectInternal(ServiceDisconnectReason reason)
        {
            _bitAlerts.BitAlertReceived -= OnBitAlertReceived;
            BitCache.Clear();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Stores a prototype bit (from a Create*Bit helper) and returns the cached bit. An image
        /// prototype's local file is uploaded first; a file that can't be uploaded throws
        /// ImageUploadException.
        /// </summary>
        public async Task<Bit<T>> CreateBit<T>(Bit<T> protoBit, CancellationToken cancellationToken) where T : IBitModel
        {
            // Only a prototype without an Upload gets uploaded; setting Upload goes through its
            // setter, so UploadChanged can fire on the prototype.
            if (protoBit.data is ImageBitModel image && image.Upload == null)
                image.Upload = await UploadImage(image.LocalFilePath, cancellationToken);

            var bit = await _backend.CreateBit(AuthToken, protoBit.serverId, protoBit.type, protoBit.data, cancellationToken);
            // The cache receives the bit the backend returned, not the prototype, and only after
            // that call has completed.
            ApplyLocally(() => BitCache.AddBits(bit));
            TransmitBitAlert(created: new AbstractBit[] { bit });
            return bit;
        }

        /// <summary>
        /// Saves the bits' data; each stored bit's new values are written into its cached bit,
        /// which is returned, and each rejected one gives the backend's error code.
        /// </summary>
        public async Task<OneOf<Bit<T>, BackendErrorCode>[]> UpdateBits<T>(Bit<T>[] bits, CancellationToken cancellationToken) where T : IBitModel
        {
            var results = await _backend.UpdateBits(AuthToken, bits, cancellationToken);
            ApplyStoredUpdates(results.Select(result => result.body));
            // A rejected bit (null body) gives its error code. A stored bit comes back as the
            // cached instance when one of type Bit<T> exists, and as the backend's copy otherwise.
            return results.Select(result => result.body == null
                ? (OneOf<Bit<T>, BackendErrorCode>)result.error.code
                : BitCache.GetBitsByIds(new[] { result.body.bitId }).Values.OfType<Bit<T>>().FirstOrDefault() ?? result.body).ToArray();
        }

        public async Task<OneOf<AbstractBit, BackendErrorCode>[]> UpdateBits(AbstractBit[] bits, CancellationToken cancellationToken)
        {
            var results = await _backend.UpdateBits(AuthToken, bits, cancellationToken);
            ApplyStoredUpdates(results.Select(result => result.body));
            return results.Select(result => result.body == null
                ? (OneOf<AbstractBit, BackendErrorCode>)result.error.code
                : BitCache.GetBitsByIds(new[] { result.body.bitId }).Values.FirstOrDefault() ?? result.body).ToArray();
        }

        /// <summary>Deletes the bits; the codes are in the order of the ids, Success for each deleted one.</summary>
        public async Task<BackendErrorCode[]> DeleteBits(uint[] bitIds, CancellationToken cancellationToken)
        {
            var results = await _backend.DeleteBits(AuthToken, bitIds, cancellationToken);
            var codes = results.Select(result => result.error.code).ToArray();
            // Codes pair with bitIds by index, so the backend must return one result per id; only
            // the ids marked Success are looked up in the cache.
            var removed = BitCache.GetBitsByIds(bitIds.Where((id, i) => codes[i] == BackendErrorCode.Success)).Values.ToArray();
            if (removed.Length > 0)
            {
                // Cache deletion and the alert use only bits that were found in the cache, so a
                // deleted id that wasn't cached is neither removed nor broadcast.
                ApplyLocally(() => BitCache.DeleteBits(removed.Select(bit => bit.bitId)));
                TransmitBitAlert(deleted: removed);
            }
            return codes;
        }

        private void ApplyStoredUpdates(IEnumerable<AbstractBit> storedBits)
        {
            // Drops rejected results and bits that aren't cached, so an update to an uncached bit
            // is neither applied nor alerted.
            var cached = storedBits.Where(bit => bit != null && BitCache.GetAllBits().ContainsKey(bit.bitId)).ToArray();
            if (cached.Length == 0) return;
            ApplyLocally(() => BitCache.UpdateBits(cached));
            TransmitBitAlert(updated: cached);
        }

        private async Task<Upload> UploadImage(string filePath, CancellationToken cancellationToken)
        {
            // The checks run in order: missing or empty path, then extension, then size, then the
            // upload itself.
            if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
                throw new ImageUploadException(ImageUploadExceptionType.FileNotFound, $"No image file at \"{filePath}\"");
            if (!ImageExtensions.Contains(Path.GetExtension(filePath).ToLowerInvariant()))
                throw new ImageUploadException(ImageUploadExceptionType.FileNotCorrectType, $"\"{filePath}\" is not a .jpg, .jpeg or .png file");
            try
            {
                if (new FileInfo(filePath).Length > MaxImageBytes)
                    throw new ImageUploadException(ImageUploadExceptionType.FileIsTooLarge, $"\"{filePath}\" is larger than {MaxImageBytes} bytes");
                return await _backend.UploadFile(AuthToken, filePath, Context.ServerInfo.serverId, cancellationToken);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                // IO and access errors from reading the size or from the upload are reported as
                // FileCannotBeAccessed, carrying the inner message.
                throw new ImageUploadException(ImageUploadExceptionType.FileCannotBeAccessed, e.Message);
            }
        }

        private void ApplyLocally(Action change)
        {
            _applyingLocalChange = true;
            // The finally block clears the flag even if the change throws, so a failed local
            // change can't mark later remote events as local.
            try { change(); }
            finally { _applyingLocalChange = false; }
        }

        private void OnBitCacheChanged(BitCache bitCache, BitsChangedEventArgs args)
        {
            // Raises again with fresh args that carry the same three lists and the flag's value at
            // this moment.
            BitsChanged?.SafeInvoke(this, new BitsChangedEventArgs(_applyingLocalChange, args.createdBits, args.updatedBits, args.removedBits), _logger.Exception);
        }

        // Alerts map each bit id to the bit's updatedAt, from which a receiver fetches.
        private void TransmitBitAlert(AbstractBit[] created = null, AbstractBit[] updated = null, AbstractBit[] deleted = null)
        {
            // ToDictionary throws if a bitId repeats within one array; deleted bits send their
            // last cached updatedAt.
            var alert = new BitAlertMessage
            {
                CreatedBitIds = created?.ToDictionary(bit => bit.bitId, bit => bit.updatedAt),
                UpdatedBitIds = updated?.ToDictionary(bit => bit.bitId, bit => bit.updatedAt),
                DeletedBitIds = deleted?.ToDictionary(bit => bit.bitId, bit => bit.updatedAt),
            };
            // IsT1 means the alert wasn't sent; the store keeps its own change and only the other
            // clients miss it.
            if (_bitAlerts.TransmitBitAlert(alert).IsT1)
                _logger.Warning("Bit alert not sent: no connection to the other clients");
        }

        /// <summary>
        /// Because this is async void, no caller can observe an exception, so the try block catches
        /// everything.
        /// </summary>
        private async void OnBitAlertReceived(IBitAlertProvider provider, BitAlertMessage alert)
        {
            // Captured once; a null source means the service isn't live, and the alert is ignored.
            var lifecycle = LifecycleCancellationTokenSource;
            if (alert == null || lifecycle == null) return;
            try
            {
                var deletedIds = alert.DeletedBitIds?.Keys.Where(BitCache.GetAllBits().ContainsKey).ToArray();
                // Only ids cached locally are deleted, so alerts that name unknown bits do nothing
                // here.
                if (deletedIds?.Length > 0) BitCache.DeleteBits(deletedIds);

                // Created and updated entries are treated alike; an empty list stops here, after
                // any deletions.
                var changed = (alert.CreatedBitIds ?? new Dictionary<uint, string>()).Concat(alert.UpdatedBitIds ?? new Dictionary<uint, string>()).ToList();
                if (changed.Count == 0) return;

                // Everything stored since the oldest alerted change; without times, every bit.
                string since = changed.Any(change => string.IsNullOrEmpty(change.Value)) ? null
                    : TimeUtils.DateTimeToTimestamp(changed.Min(change => TimeUtils.TimestampToDateTime(change.Value)));
                // Reads Context again instead of using a captured copy, and the lifecycle token
                // handles cancellation.
                var fetched = await _backend.GetAllServerBits(Context.User.authToken, Context.ServerInfo.serverId, null, since, lifecycle.Token);
                // Drops the result on any fetch failure, or if the lifecycle was cancelled during
                // the await.
                if (!fetched.TryPickT0(out var jObjectBits, out _) || lifecycle.IsCancellationRequested) return;

                var changedIds = new HashSet<uint>(changed.Select(change => change.Key));
                // A since query can return bits that no alert named; those are filtered out before
                // the rest are converted from JObject to typed bits.
                var freshBits = BitUtils.ConvertJObjectBitsToGenericBits(jObjectBits.Where(bit => changedIds.Contains(bit.bitId)), _logger).ToArray();
                if (freshBits.Length > 0) BitCache.HandleFreshBits(freshBits);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception e)
            {
                _logger.Exception(e);
            }
        }
    }
}
