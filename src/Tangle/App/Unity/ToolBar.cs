/*
 * Implements IToolDisplayer with Show and Hide bodies that do nothing, so calls through the
 * interface have no effect.
 */
using Tangle.App.Input;
using Tangle.App.Unity.Entities;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Cysharp.Threading.Tasks;
using UnityEngine;
using Zenject;

namespace Tangle.App.Unity
{
  public class ToolBar : MonoBehaviour, IToolDisplayer
  {
    public void Show(Float2 position) { }
    public void Hide() { }
  }
}
