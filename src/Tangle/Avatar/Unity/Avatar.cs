/*
 * Wraps one avatar rig whose two cameras, one framing the full body and one the head, draw only
 * when asked and write into a RenderTexture the caller supplies. A dirty flag tells renderers when
 * a new frame is needed; it is set by SetDirty and also counts as set while reactions are
 * animating. When its customization component is destroyed, the avatar destroys its own
 * GameObject.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Tangle.Avatar.Unity
{
  public class Avatar : MonoBehaviour
  {
    [SerializeField]
    private Camera fullCamera;
    [SerializeField]
    private Camera headCamera;

    [SerializeField]
    private AvatarReactions reactions;
    [SerializeField]
    private AvatarCustomization customization;
    
    private IAvatarState _avatarState;
    private bool _isDirty;

    public AvatarReactions Reactions => reactions;
    public AvatarCustomization Customization => customization;
    
    private void Awake()
    {
      // A disabled camera is not drawn by Unity each frame. Render calls Camera.Render by hand
      // instead.
      if ( fullCamera )
        fullCamera.enabled = false;
      if ( headCamera )
        headCamera.enabled = false;
      customization.AvatarCustomizationPrefabDestroyed += OnAvatarCustomizationPrefabDestroyed;
    }

    public void SetDirty() => _isDirty = true;
    public bool IsDirty()
    {
      if ( _isDirty )
        return true;
      // Keeps reporting dirty for as long as reactions animate, even after Render has cleared the
      // flag.
      return reactions != null && reactions.IsAnimating();
    }

    private void OnAvatarCustomizationPrefabDestroyed()
    {
      // Unity's overloaded null check covers the case where this component was already destroyed
      // before the event fired.
      if ( this != null ) Destroy( this.gameObject );
    }

    public void Render( RenderTexture target, Framing framing = Framing.Full )
    {
      _isDirty = false;
      switch ( framing )
      {
        case Framing.Full:
          if ( fullCamera == null ) return;
          fullCamera.targetTexture = target;
          fullCamera.Render();
          break;
        case Framing.Head:
          if ( headCamera == null ) return;
          headCamera.targetTexture = target;
          headCamera.Render();
          break;
      }
    }

    public void BindTo( IAvatarState state )
    {
      // Unbinds the old state first, so motors are never bound to two states. Only motors on
      // active child objects are bound, so inactive ones are skipped.
      UnBind();
      _avatarState = state;

      foreach ( var avatarMotor in GetComponentsInChildren<AvatarMotor>( false ) )
      {
        avatarMotor.BindTo( this, state );
      }
    }

    private void UnBind()
    {
      if ( _avatarState is null )
        return;

      foreach ( var avatarMotor in GetComponentsInChildren<AvatarMotor>( false ) )
      {
        avatarMotor.Unbind();
      }

      _avatarState = null;
    }

    private void OnDestroy()
    {
      if(customization)
        customization.AvatarCustomizationPrefabDestroyed -= OnAvatarCustomizationPrefabDestroyed;
    }
  }
}
