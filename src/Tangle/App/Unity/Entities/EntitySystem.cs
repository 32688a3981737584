/*
 * Keeps one scene entity per cached bit, indexed by bitId in a dictionary that spawning, lookup
 * and removal share. Construct must run before Setup, because Setup reads the bit cache that
 * Construct stores. Setup subscribes to cache changes, spawns entities for every existing bit and
 * initializes them. From then on HandleBitCacheChanged spawns entities for created bits and
 * removes them for removed bits. DeleteEntities deletes through the persistent store rather than
 * touching entities, and each entity goes away when the cache later reports its bit as removed.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;
using Tangle.App.Unity.Entities.Controls;
using UnityEngine;
using UnityEngine.Pool;
using Zenject;
using JalroLix.AbsurdServer;
using JalroLix.Core.Unity;
using JalroLix.Tasks;


namespace Tangle.App.Unity.Entities
{
    [DefaultExecutionOrder(ExcecutionOrder)]
    public class EntitySystem : MonoBehaviour
    {
        /// <summary>
        /// -1 orders this component before components that keep the default order of 0.
        /// </summary>
        public const int ExcecutionOrder = -1;
        
        private IEntityControl[] _entityControls;
        /// <summary>
        /// Only TrySpawnUninitializedEntityForBit adds to this, with Dictionary.Add, so spawning a
        /// second entity for the same bitId throws.
        /// </summary>
        private readonly Dictionary<uint, Entity> _entitiesByBitId = new Dictionary<uint, Entity>();

        [Header("Sounds")]
        [SerializeField] private SoundCue delete;


        private BitCache _bitCache;
        private PersistentDataStore _persistentDataStore;

        private BitEntityFactory<StickyBitModel> _stickyFactory;
        private BitEntityFactory<RoomBitModel> _roomFactory;
        private BitEntityFactory<ImageBitModel> _imageFactory;
        private BitEntityFactory<SmartUrlBitModel> _smartUrlFactory;

        private ITangleLogger _logger;

        [Inject]
        public void Construct(
            PersistentDataStore persistentDataStore,
            BitEntityFactory<StickyBitModel> stickyFactory,
            BitEntityFactory<RoomBitModel> roomFactory,
            BitEntityFactory<ImageBitModel> imageFactory,
            BitEntityFactory<SmartUrlBitModel> smartUrlFactory,
            ITangleLogger logger)
        {
            _persistentDataStore = persistentDataStore;
            _stickyFactory = stickyFactory;
            _roomFactory = roomFactory;
            _imageFactory = imageFactory;
            _smartUrlFactory = smartUrlFactory;
            _bitCache = persistentDataStore.BitCache;

            // Controls are read once, from this GameObject only, so SetControlsActive never
            // reaches controls added after injection.
            _entityControls = GetComponents<IEntityControl>();
            _logger = logger;
        }

        public async UniTask Setup(System.Threading.CancellationToken cancellationToken)
        {
            // The subscription is made before the existing bits are read, so bits created during
            // the later await reach the entity system through HandleBitCacheChanged.
            _bitCache.CollectionChanged += HandleBitCacheChanged;

            // The pooled list is returned to the pool when the method exits, which happens only
            // after every initialization has finished.
            using var createdEntities = CollectionPool<List<BitEntity>, BitEntity>.Get(out var entities);

            foreach (var bit in _bitCache.GetAllBits())
                if(TrySpawnUninitializedEntityForBit(bit.Value, out var entity))
                    entities.Add(entity);

            // The entities initialize concurrently, and Setup finishes once all of them have
            // completed.
            await UniTask.WhenAll(entities.Select(e => e.Initialize(cancellationToken)));
        }
        
        public void OnDestroy()
        {
            // The cache is null if Construct never ran, and the handler is detached only once.
            if (_bitCache == null)
                return;
            
            _bitCache.CollectionChanged -= HandleBitCacheChanged;
            _bitCache = null;
        }

        /// <summary>
        /// Returns null and logs an error when no entity was spawned for the id, for example for
        /// bit types that are recognised but never spawned.
        /// </summary>
        public Entity GetEntityByBitID(uint bitID)
        {
            if (_entitiesByBitId.TryGetValue(bitID, out Entity entity)) {
                return entity;
            }
            else {
                Debug.LogError($"Can't find any Entity was bitID {bitID}");
                return null;
            }
        }

        public void SetControlsActive(bool active)
        {
            if (active)
            {
                foreach (var control in _entityControls)
                    control.Resume();
            }
            else
            {
                foreach (var control in _entityControls)
                    control.Pause();
            }
        }
        
        /// <summary>
        /// The caller cannot await this. Position sync is stopped for every bit entity that has a
        /// positionable, even one without a Deletable. Only deletable entities have their bits
        /// deleted. The entities sequence is enumerated twice.
        /// </summary>
        public async UniTaskVoid DeleteEntities(IEnumerable<Entity> entities, bool playSound = true, CancellationToken cancellationToken = default)
        {
            var positionables = entities.OfType<BitEntity>().Where(e => e.Positionable != null).Select(e => e.Positionable).ToArray();
            foreach (var positionable in positionables)
            {
                positionable.UnSync();
            }

            var entityBitIds = entities
                .OfType<BitEntity>()
                .Where(e => e.Deletable != null)
                .Select(entity => entity.AbstractBit.bitId)
                .ToArray();
            
            // The sound plays only after the store has finished deleting the bits; a cancellation
            // or error skips it.
            await _persistentDataStore.DeleteBits(entityBitIds, cancellationToken);
            
            if (playSound)
                AudioManager.Play(delete); 
        }

        /// <summary>
        /// Each entity is registered by bitId before it is initialized. Recognised types without a
        /// branch body, such as a Bit&lt;CountdownBitModel&gt;, return false and a null entity
        /// without any warning. Only types that match no branch log a warning.
        /// </summary>
        private bool TrySpawnUninitializedEntityForBit(AbstractBit sourceBit, out BitEntity entity)
        {
            if (sourceBit is Bit<RoomBitModel> roombit)
            {
                BitEntity<RoomBitModel> roomEntity = _roomFactory.Create(roombit);
                _entitiesByBitId.Add(roombit.bitId, roomEntity);
                entity = roomEntity;
                return true;
            }
            else if (sourceBit is Bit<StickyBitModel> stickyBit)
            {
                BitEntity<StickyBitModel> stickyEntity = _stickyFactory.Create(stickyBit);
                _entitiesByBitId.Add(stickyBit.bitId, stickyEntity);
                entity = stickyEntity;
                return true;
            }
            else if (sourceBit is Bit<ImageBitModel> imageBit)
            {
                BitEntity<ImageBitModel> imageEntity = _imageFactory.Create(imageBit);
                _entitiesByBitId.Add(imageBit.bitId, imageEntity);
                entity = imageEntity;
                return true;
            }
            else if (sourceBit is Bit<SmartUrlBitModel> smartUrlBit)
            {
                BitEntity<SmartUrlBitModel> smartUrlEntity = _smartUrlFactory.Create(smartUrlBit);
                _entitiesByBitId.Add(smartUrlBit.bitId, smartUrlEntity);
                entity = smartUrlEntity;
                return true;
            }
            else if(sourceBit is Bit<System.Threading.Timer> timerBit)
            {
            }
            else if(sourceBit is Bit<CountdownBitModel> countdownBit)
            {
            }
            else if(sourceBit is Bit<BrowserBitModel> browserBit)
            {
            }
            else if(sourceBit is Bit<WhiteboardBitModel> whiteboardBit)
            {
            }
            else if(sourceBit is Bit<StackyBitModel> stackyBit)
            {
            }
            else
            {
                _logger.Warning($"Unrecognized Bit type: {sourceBit.GetType()}");
            }
            
            entity = null;
            return false;
        }

        /// <summary>
        /// Unlike Setup, new entities initialize one after another. Removed bits are processed only
        /// after every created entity has finished initializing. Removed bits that have no spawned
        /// entity are ignored.
        /// </summary>
        private async void HandleBitCacheChanged(BitCache sender, BitsChangedEventArgs e)
        {
            if (e.createdBits != null)
            {
                using var createdEntities = CollectionPool<List<BitEntity>, BitEntity>.Get(out var entities);
                
                foreach (AbstractBit addedBit in e.createdBits)
                    if(TrySpawnUninitializedEntityForBit(addedBit, out var entity))
                        entities.Add(entity);

                foreach (var entity in entities)
                {
                    await entity.Initialize(this.GetCancellationTokenOnDestroy());
                }
            }

            if (e.removedBits != null)
            {
                foreach (AbstractBit removedBit in e.removedBits)
                {
                    if (_entitiesByBitId.ContainsKey(removedBit.bitId))
                    {
                        Entity bitEntity = _entitiesByBitId[removedBit.bitId];
                        // The entity leaves the index before Remove runs, so GetEntityByBitID no
                        // longer finds it during removal.
                        _entitiesByBitId.Remove(removedBit.bitId);
                        bitEntity.Remove();
                    }
                }
            }
        }
    }
}
