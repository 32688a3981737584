/*
 * Toolbar item that creates a room bit: when asked to create at a world position, it passes that
 * position to the room factory and awaits the result.
 */
using Cysharp.Threading.Tasks;
using Tangle.App.Streaming;
using Tangle.Unity;
using UnityEngine;
using Zenject;

namespace Tangle.App.Unity
{
  public class RoomToolItem : ToolItem
  {
    private RoomFactory _roomFactory;
    
    [Inject]
    public void Construct(RoomFactory roomFactory)
    {
      _roomFactory = roomFactory;
    }

    protected override async UniTaskVoid CreateBit(Vector3 position, System.Threading.CancellationToken cancellationToken)
    {
      await _roomFactory.Create(position.AsFloat3(), cancellationToken);
    }
  }
}
