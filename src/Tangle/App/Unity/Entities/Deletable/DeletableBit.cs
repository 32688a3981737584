/*
 * Deletes one bit through the persistent data store and reports whether the store returned Success
 * for it.
 */
using Cysharp.Threading.Tasks;
using Unity.Profiling;
using UnityEngine;
using UnityEngine.InputSystem;

using JalroLix.AbsurdServer;
using JalroLix.UI;
using UnityEngine.Jobs;
using UnityEngine.Windows;

namespace Tangle.App.Unity.Entities.Deletable
{
	public class DeletableBit : IDeletable
	{
		private readonly AbstractBit _abstractBit;
		private readonly PersistentDataStore _persistentDataStore;
		
		public DeletableBit(AbstractBit abstractBit, PersistentDataStore persistentDataStore)
		{
			_abstractBit = abstractBit;
			_persistentDataStore = persistentDataStore;
		}
		
		public async UniTask<bool> Delete(System.Threading.CancellationToken cancellationToken)
		{
			var results = await _persistentDataStore.DeleteBits(new uint[] {_abstractBit.bitId}, cancellationToken);
			// Only one id is sent, so the first result belongs to this bit.
			return results[0] == JalroLix.AbsurdServer.ErrorCode.Success;
		}
	}
}
