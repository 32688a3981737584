/*
 * Keeps bits in memory, keyed by their uint id, and reports each add, update, delete, sync and
 * clear through CollectionChanged, always with originatedLocally set to false. Updates never
 * replace a cached object. They serialize the incoming bit to JSON and populate the existing
 * instance, so references held elsewhere stay valid. SynchronizeWith makes the cache match a given
 * set by removing, then updating, then creating. Dispose empties the map without raising the
 * event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalroLix.AbsurdServer;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Tangle {
    public class BitCache : IDisposable {
        /// <summary>
        /// Each key equals its bit's bitId, because every insertion uses bit.bitId as the key.
        /// </summary>
        private readonly Dictionary<uint, AbstractBit> _bits = new Dictionary<uint, AbstractBit>();

        /// <summary>
        /// Categories that an operation does not pass arrive as null, not as empty arrays. For
        /// example, AddBits leaves updatedBits and removedBits null.
        /// </summary>
        public event Action<BitCache, BitsChangedEventArgs> CollectionChanged;
        
        // -------------------------------------
        // GET BITS
        // -------------------------------------

        public IReadOnlyDictionary<uint,AbstractBit> GetAllBits() {
            // This is the live map, not a copy, so it reflects later changes, and enumerating it
            // while the cache changes throws.
            return _bits;
        }
        
        public IEnumerable<Bit<TData>> GetBits<TData>() {
            // Generic classes are not variant, so a Bit<string> is not returned for TData of
            // object.
            return _bits.Values.OfType<Bit<TData>>();
        }
        
        public void GetBits<TData>(Dictionary<uint, Bit<TData>> buffer) {
            // Both buffer overloads clear the caller's collection and refill it, so it can be
            // reused across calls.
            buffer.Clear();
            foreach (var bit in GetBits<TData>()) {
                buffer.Add(bit.bitId, bit);
            }
        }

        public void GetBits<TData>(List<Bit<TData>> buffer) {
            buffer.Clear();
            buffer.AddRange(GetBits<TData>());
        }

        public Dictionary<uint, AbstractBit> GetBitsByIds(IEnumerable<uint> bitIds) {
            // Unknown ids are left out, so callers test the result with TryGetValue.
            return bitIds.Distinct().Where(_bits.ContainsKey).ToDictionary(id => id, id => _bits[id]);
        }
        
        // -------------------------------------
        // ADD BITS
        // -------------------------------------

        public void AddBits(params AbstractBit[] newBits) {
            foreach (AbstractBit bit in newBits) {
                // An id that is already cached throws here. Bits earlier in the array stay added,
                // and no event is raised.
                _bits.Add(bit.bitId, bit);
            }

            // The ToArray copy gives handlers an array separate from the params array.
            CollectionChanged?.Invoke(this, new BitsChangedEventArgs(originatedLocally: false, createdBits: newBits.ToArray()));
        }
        
        // -------------------------------------
        // UPDATE BITS
        // -------------------------------------

        public AbstractBit[] UpdateBits(params AbstractBit[] protoBits) {
            IEnumerable<uint> updatedBitIds = protoBits.Select(bit => bit.bitId);
            // This is a deferred query, so the intersection runs again for each key tested below.
            IEnumerable<uint> localBitIds = _bits.Keys.Intersect(updatedBitIds);

            foreach (AbstractBit bit in protoBits) {
                // The indexer throws for an id that is not cached, after earlier bits have already
                // been updated and before any event is raised.
                AbstractBit localBit = _bits[bit.bitId];
                string bitJson = JsonConvert.SerializeObject(bit);
                // Copies every serialized member onto the existing instance, so the same object
                // stays in the map.
                JsonConvert.PopulateObject(bitJson, localBit);
            }

            // The result follows dictionary order, not protoBits order. Duplicate ids appear once,
            // so ids [5, 5] populate bit 5 twice but return one bit.
            AbstractBit[] updatedBits = _bits
                .Where(kvp => localBitIds.Contains(kvp.Key))
                .Select(kvp => kvp.Value)
                .ToArray();
            
            CollectionChanged?.Invoke(this, new BitsChangedEventArgs(originatedLocally: false, updatedBits: updatedBits));
            return updatedBits;
        }
        
        // -------------------------------------
        // DELETE BITS
        // -------------------------------------

        public void DeleteBits(IEnumerable<uint> bitIdsToDelete) {
            uint[] idsToDelete = bitIdsToDelete as uint[] ?? bitIdsToDelete.ToArray();

            foreach (uint bitId in idsToDelete) {
                // All ids are checked before anything is removed, so an unknown id leaves the
                // cache untouched.
                if ( ! _bits.ContainsKey(bitId))
                    throw new KeyNotFoundException($"Cannot delete unknown bit ID [{bitId}]");
            }

            // Captured before removal, so the event can still carry the removed objects.
            AbstractBit[] deletedBits = _bits.Values
                .Where(item => idsToDelete.Contains(item.bitId))
                .ToArray();

            foreach (uint id in idsToDelete) {
                // Ids must be distinct: with [3, 3], bit 3 is removed first, then the second
                // Remove returns false and throws, and no event is raised.
                var wasDeleted = _bits.Remove(id);
                if ( ! wasDeleted) {
                    throw new ApplicationException($"Unexpected error deleting bit with ID [{id}]");
                }
            }
            
            CollectionChanged?.Invoke(this, new BitsChangedEventArgs(originatedLocally: false, removedBits: deletedBits));
        }
        
        // -------------------------------------
        // STATE SYNC METHODS
        // -------------------------------------

        public void HandleFreshBits(IEnumerable<AbstractBit> freshBits) {
            var bits = freshBits as AbstractBit[] ?? freshBits.ToArray();
            // Duplicate ids throw here, before any change is made.
            var freshBitsMap = bits.ToDictionary(bit => bit.bitId, bit => bit);
            
            // Splits the ids into those already cached, which are updated in place, and new ones,
            // which are stored as given.
            uint[] updatedBitIds = freshBitsMap.Keys.Intersect(_bits.Keys).ToArray();
            uint[] createdBitIds = freshBitsMap.Keys.Except(updatedBitIds).ToArray();

            // update
            foreach (uint id in updatedBitIds) {
                AbstractBit updatedBit = freshBitsMap[id];
                string u = JsonConvert.SerializeObject(updatedBit);
                JsonConvert.PopulateObject(u, _bits[id]);
            }
            // Every id here came from _bits.Keys.
            var localUpdatedBits = GetBitsByIds(updatedBitIds);

            // create
            foreach (uint id in createdBitIds) {
                AbstractBit createdBit = freshBitsMap[id];
                // The fresh object itself is stored, not a copy.
                _bits.Add(createdBit.bitId, createdBit);
            }
            var createdBits = GetBitsByIds(createdBitIds);
            
            // Both arrays are non-null but may be empty. Cached bits that are missing from
            // freshBits are kept.
            CollectionChanged?.Invoke(this, new BitsChangedEventArgs(originatedLocally: false, 
                createdBits: createdBits.Values.ToArray(),
                updatedBits: localUpdatedBits.Values.ToArray()));
        }
        
        /// <summary>
        /// Intersects the ids in the provided bits,
        /// linking to and updating the local simBits.
        /// Adds new simBits for any missing ids. 
        /// </summary>
        public void SynchronizeWith(IEnumerable<Bit<JObject>> mixedJObjectBits, ITangleLogger logger) {
            // Duplicate ids throw in ToDictionary before the cache is touched.
            var protoBits = BitUtils.ConvertJObjectBitsToGenericBits(mixedJObjectBits, logger).ToDictionary(bit => bit.bitId);
            SynchronizeWith(protoBits);
        }

        /// <summary>
        /// Order matters. With local ids {1, 2} and proto ids {2, 3}, id 1 is removed, bit 2 is
        /// populated, and the proto bit 3 is added by reference.
        /// </summary>
        public void SynchronizeWith(Dictionary<uint, AbstractBit> protoBits) {
            // Phase one - delete removed ids
            var oldLocalBitIds = _bits.Keys.Except(protoBits.Keys).ToArray();
            // Collected before the removals so the event can report them.
            var removedBits = _bits.Values.Where(bit => oldLocalBitIds.Contains(bit.bitId)).ToArray();
            foreach (var bitId in oldLocalBitIds) {
                _bits.Remove(bitId);
            }

            // Phase two - update intersected ids
            var commonBitIds = _bits.Keys.Intersect(protoBits.Keys);
            var updatedBits = _bits.Values.Where(bit => commonBitIds.Contains(bit.bitId)).ToArray();
            // Populating changes only the values, not the dictionary's keys, so iterating this
            // lazy intersection over _bits.Keys is allowed.
            foreach (var bitId in commonBitIds) {
                string bitJson = JsonConvert.SerializeObject(protoBits[bitId]);
                JsonConvert.PopulateObject(bitJson, _bits[bitId]);
            }
            
            // Phase three - create novel ids
            var novelBitIds = protoBits.Keys.Except(_bits.Keys);
            var createdBits = protoBits.Values.Where(bit => novelBitIds.Contains(bit.bitId)).ToArray();
            // Except reads _bits.Keys into its set when enumeration starts, so the adds inside
            // this loop do not change which ids it yields.
            foreach (var bitId in novelBitIds) {
                var protoBit = protoBits[bitId];
                _bits.Add(protoBit.bitId, protoBit);
            }
            
            CollectionChanged?.Invoke(this, new BitsChangedEventArgs(originatedLocally: false, 
                createdBits: createdBits, updatedBits: updatedBits, removedBits: removedBits));
        }

        public void Clear() {
            // A snapshot is taken so handlers receive the bits that were cleared.
            var removedBits = _bits.Values.ToArray();
            _bits.Clear();
            CollectionChanged?.Invoke(this, new BitsChangedEventArgs(originatedLocally: false, removedBits: removedBits));
        }
        
        public void Dispose() {
            // Unlike Clear, no event is raised, and subscribed handlers stay attached.
            _bits.Clear();
        }
    }

    public class BitsChangedEventArgs {
        public readonly AbstractBit[] createdBits;
        public readonly AbstractBit[] updatedBits;
        public readonly AbstractBit[] removedBits;
        public readonly bool originatedLocally;

        /// <summary>
        /// Every argument is optional, so each caller passes only the categories its operation
        /// produced.
        /// </summary>
        public BitsChangedEventArgs(bool originatedLocally = false, AbstractBit[] createdBits = null,
            AbstractBit[] updatedBits = null, AbstractBit[] removedBits = null) {
            this.originatedLocally = originatedLocally;
            this.createdBits = createdBits;
            this.updatedBits = updatedBits;
            this.removedBits = removedBits;
        }
    }
}
