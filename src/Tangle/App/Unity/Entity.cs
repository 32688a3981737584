/*
 * Base for scene objects that belong to an entity group. Injection hands each instance its group,
 * which registers it and reparents it. Subclasses expose movement, position, selection, deletion
 * and sizing through abstract capabilities. Removal takes the entity out of its group before
 * disposing it, and disposal ends by destroying the game object.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using Tangle.App.Unity.Entities;
using UnityEngine;
using Zenject;
using Logger = Tangle.EditorNonConditionalWarningLogger;

namespace Tangle.App.Unity
{
    public abstract class Entity : MonoBehaviour
    {
        public EntityGroup EntityGroup => _entityGroup;
        private EntityGroup _entityGroup;

        [Inject]
        private void Construct( EntityGroup entityGroup )
        {
            _entityGroup = entityGroup
                           ?? throw new ArgumentNullException( nameof( entityGroup ) );
            // Registration happens during injection, so an entity that is never injected is never
            // in any group.
            _entityGroup.Register( this );
        }

        public abstract IMovable        Movable        { get; }
        public abstract IPositionable   Positionable   { get; }
        public abstract ISelectable     Selectable     { get; }
        public abstract IDeletable      Deletable      { get; }
        public abstract ISizable        Sizable        { get; }


        public virtual UniTask Initialize( CancellationToken cancellationToken ) => UniTask.CompletedTask;

        public virtual void Dispose()
        {
            // Exceptions from subclass teardown are logged, not rethrown, so a group disposing
            // many entities is not stopped by one failure.
            try { OnDisposed(); }
            catch ( Exception ex ) { Debug.LogException( ex ); }
        }

        public void Remove()
        {
            EntityGroup.Unregister( this );
            Dispose();
        }

        protected virtual void OnDisposed()
        {
            // Unity's overloaded null checks make this skip an object that has already been
            // destroyed.
            if ( this != null && gameObject != null )
                Destroy( gameObject );
        }
    }
}
