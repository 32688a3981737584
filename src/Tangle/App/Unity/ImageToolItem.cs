/*
 * Toolbar item that creates an image bit: when asked to create at a world position, it starts the
 * image factory's file-selection flow at that position.
 */
using Cysharp.Threading.Tasks;
using Tangle.Unity;
using UnityEngine;
using Zenject;

namespace Tangle.App.Unity
{
  public class ImageToolItem : ToolItem
  {
    private ImageFactory _imageFactory;

    [Inject]
    public void Construct(ImageFactory imageFactory)
    {
      _imageFactory = imageFactory;
    }
    
    
    protected override async UniTaskVoid CreateBit(Vector3 position, System.Threading.CancellationToken cancellationToken)
    {
      await _imageFactory.TryCreateFromFileSelection(position.AsFloat3(), cancellationToken);
    }
  }
}
