/*
 * Keeps the set of live entities and parents each registered one under a shared container
 * transform. Disposing the group disposes every entity that is still alive and then empties the
 * set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Tangle;
using UnityEngine;
using Logger = Tangle.EditorNonConditionalWarningLogger;

namespace Tangle.App.Unity
{
    public class EntityGroup : IEnumerable<Entity>, IDisposable
    {
        /// <summary>
        /// A HashSet, so registering the same entity twice stores it once, and enumeration order is
        /// unspecified.
        /// </summary>
        readonly HashSet<Entity> _entities = new HashSet<Entity>();
        readonly Transform _container;

        public EntityGroup( Transform container ) { _container = container; }

        public void Dispose()
        {
            foreach ( Entity entity in _entities )
                if ( entity ) entity.Dispose();
            _entities.Clear();
        }

        public void Register( Entity entity )
        {
            if ( entity is Component component )
                component.transform.SetParent( _container );

            _entities.Add( entity );
        }

        public void Unregister( Entity entity ) { _entities.Remove( entity ); }

        public bool Contains( Entity entity ) => _entities.Contains( entity );

        IEnumerator IEnumerable.          GetEnumerator() => GetEnumerator();
        public  IEnumerator<Entity> GetEnumerator()       => _entities.GetEnumerator();
    }
}
