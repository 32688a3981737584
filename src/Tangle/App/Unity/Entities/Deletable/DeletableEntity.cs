using System.Threading;
using Cysharp.Threading.Tasks;

namespace Tangle.App.Unity.Entities.Deletable
{
	/// <summary>
	/// Deletes an entity that has no stored bit by removing it from its group and the scene.
	/// </summary>
	public class DeletableEntity : IDeletable
	{
		private readonly Entity _entity;

		public DeletableEntity(Entity entity)
		{
			_entity = entity;
		}

		public UniTask<bool> Delete(CancellationToken cancellationToken)
		{
			if (!_entity) return UniTask.FromResult(false);
			_entity.Remove();
			return UniTask.FromResult(true);
		}
	}
}
