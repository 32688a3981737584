/*
 * Toolbar item that creates a smart URL bit by running the smart URL factory's input-field flow at
 * the requested world position.
 */
using Cysharp.Threading.Tasks;
using Tangle.Unity;
using UnityEngine;
using Zenject;

namespace Tangle.App.Unity
{
  public class SmartUrlToolItem : ToolItem
  {
    private SmartUrlFactory _smartUrlFactory;

    [Inject]
    public void Construct(SmartUrlFactory smartUrlFactory)
    {
      _smartUrlFactory = smartUrlFactory;
    }
    
    
    protected override async UniTaskVoid CreateBit(Vector3 position, System.Threading.CancellationToken cancellationToken)
    {
      await _smartUrlFactory.TryCreateFromInputField(position.AsFloat3(), cancellationToken);
    }
  }
}
