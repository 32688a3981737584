/*
 * Toolbar item that creates a sticky bit at the requested position and, when the result is a
 * sticky entity, starts text editing on it straight away.
 */
using Cysharp.Threading.Tasks;
using Tangle.App.Unity.Entities;
using Tangle.Unity;
using UnityEngine;
using Zenject;

namespace Tangle.App.Unity
{
  public class StickyToolItem : ToolItem
  {
    private StickyFactory _stickyFactory;
    
    [Inject]
    public void Construct(StickyFactory stickyFactory)
    {
      _stickyFactory = stickyFactory;
    }
    
    
    protected override async UniTaskVoid CreateBit(Vector3 position, System.Threading.CancellationToken cancellationToken)
    {
      var bitEntity = await _stickyFactory.Create(position.AsFloat3(), cancellationToken);
      
      // Only a StickyEntity result starts editing; any other result, including null, is ignored.
      if (bitEntity is StickyEntity stickyEntity)
      {
        stickyEntity.BeginEditingText();
      }
    }
  }
}
