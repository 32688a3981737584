/*
 * Holds an avatar's customization data and pushes it to binding components found under the
 * configured roots. Apply loads data asynchronously, either every category or one category by
 * type. Each matching binding then receives the whole AvatarData, and AvatarChanged fires unless
 * the caller suppresses it. SetData and RandomizeData only overwrite data in place, so a later
 * Apply call is needed before the change shows. Loaded assets are released on disable and on
 * destroy, and destruction also raises AvatarCustomizationPrefabDestroyed, which Avatar listens
 * to.
 */
using System;
using System.Linq;
using System.Threading;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace Tangle.Avatar.Unity
{
  public class AvatarCustomization : MonoBehaviour
  {
    public event Action AvatarChanged;
    public event Action AvatarCustomizationPrefabDestroyed;

    [SerializeField]
    private bool applyOnEnable;
    [SerializeField]
    private Transform[] customizationRoots;
    
    public readonly AvatarData Data = new AvatarData();
    
    public bool InitialLoadComplete { get; private set; }
    
    /// <summary>
    /// Random.Range(0, 4) returns 0 to 3, so an optional category falls back to its first entry in
    /// three draws out of four.
    /// </summary>
    private readonly int _randomizeOptionalChance = 4;

    /// <summary>
    /// A category whose type is assignable to any of these counts as optional in RandomizeData.
    /// </summary>
    private static readonly Type[] RandomizeOptionalCategories = new Type[]
    {
      typeof(BeardData),
      typeof(MoustacheData),
      typeof(HeadwearData),
      typeof(EyewearData),
      typeof(FrecklesData),
      typeof(WrinklesData),
      typeof(BlushData),
      typeof(AccessoryBodyData),
      typeof(AccessoryEarsData),
      typeof(AccessoryFaceData),
      typeof(AccessoryNoseData),
      typeof(AccessoryMouthData),
      typeof(AccessoryNeckData),
      typeof(AccessoryAnimalData),
      typeof(AccessoryChairData),
    };
    
    private void OnEnable()
    {
      if ( applyOnEnable ) Apply( this.GetCancellationTokenOnDestroy() ).Forget();
    }

    private void OnDisable()
    {
      Data?.ReleaseAll();
    }

    private void OnDestroy()
    {
      Data?.ReleaseAll();
      AvatarCustomizationPrefabDestroyed?.Invoke();
    }

    public async UniTask Apply( CancellationToken cancellationToken, bool withNotify = true )
    {
      await Data.LoadAll( cancellationToken );

      // The component can be destroyed while the load is awaited. Unity's null comparison is then
      // true, and the bindings and the event are skipped.
      if ( this == null )
      {
        return;
      }
      
      ApplyBindings<ICustomizationBinding>();
      // Set only after a full load. AvatarImage checks it before every render.
      InitialLoadComplete = true;
      if ( withNotify ) AvatarChanged?.Invoke();
    }

    public async UniTask Apply<T>( bool withNotify = true ) where T : CustomizationData
    {
      // Refreshes only bindings for T, and throws if the data has no category of type T.
      if ( Data.Categories.TryGetValue( typeof(T), out var data ) )
      {
        await data.LoadSafely();
        ApplyBindings<ICustomizationBinding<T>>();
      }
      else
        throw new ArgumentException( $"{nameof(CustomizationData)} of type {typeof(T)} not found" );

      if ( withNotify ) AvatarChanged?.Invoke();
    }
    
    public async UniTask Apply( Type dataType, bool withNotify = true )
    {
      if ( !dataType.IsSubclassOf( typeof(CustomizationData) ) )
        throw new ArgumentException( $"Cannot apply. \"{dataType.Name}\" is not subclass of CustomizationData" );
      
      if ( Data.Categories.TryGetValue( dataType, out var data ) )
      {
        await data.LoadSafely();
        // Builds ICustomizationBinding<dataType> at runtime, so only bindings for that one
        // category are found. This is the runtime-typed counterpart of Apply<T>.
        ApplyBindings( typeof(ICustomizationBinding<>).MakeGenericType( dataType ) );
      }
      else
        throw new ArgumentException( $"{nameof(CustomizationData)} of type {dataType} not found" );

      if ( withNotify ) AvatarChanged?.Invoke();
    }
    
    private void ApplyBindings<T>() where T : ICustomizationBinding
    {
      foreach ( var customizationRoot in customizationRoots )
      {
        if ( customizationRoot == null )
        {
          continue;
        }
        // Passing true includes bindings on inactive objects, so hidden parts also get current
        // data.
        var bindings = customizationRoot.GetComponentsInChildren<T>( true );
        foreach ( var binding in bindings )
        {
          binding.OnAvatarDataChanged( Data );
        }
      }
    }

    private void ApplyBindings(Type bindingType )
    {
      foreach ( var customizationRoot in customizationRoots )
      {
        if ( customizationRoot == null )
        {
          continue;
        }
        var bindings = customizationRoot.GetComponentsInChildren( bindingType, true );
        foreach ( var binding in bindings )
        {
          // The non-generic GetComponentsInChildren returns Components, so each one is cast back
          // to the binding interface before it is called.
          var customizationBinding = binding as ICustomizationBinding;
          if(customizationBinding is not null)
            customizationBinding.OnAvatarDataChanged( Data );
        }
      }
    }

    /// <summary>
    /// Overwrites the data only. No binding runs until Apply is called.
    /// </summary>
    public void SetData( string json ) => Data.OverwriteFromJson( json );
    
    public void SetData<T>( T newData ) where T : CustomizationData
    {
      if ( newData is null ) throw new ArgumentNullException( nameof(newData) );

      // Looks up the category by newData's runtime type, not by T, so a value typed as
      // CustomizationData still finds its category.
      if ( Data.Categories.TryGetValue( newData.GetType(), out var data ) )
        data.Overwrite( newData );
      else
        throw new ArgumentException( $"{nameof(CustomizationData)} of type {typeof(T)} not found" );
    }

    public void RandomizeData( CustomizationDataIndex dataIndex  )
    {
      foreach ( var type in dataIndex.Categories.Keys )
      {
        var dataArray = dataIndex.Categories[type];

        // For an optional category, a draw of 1, 2 or 3 picks entry 0. A draw of 0 falls through
        // to a uniform pick that can also land on entry 0. So entry 0 wins with probability 3/4 +
        // 1/(4n), for example 7/8 when n = 2.
        if ( RandomizeOptionalCategories.Any( c => c.IsAssignableFrom( type ) ) &&
             Random.Range( 0, _randomizeOptionalChance ) > 0 )
        {
          SetData( dataArray[0] );
          continue;
        }
          
        // The int overload of Random.Range excludes the upper bound, so the index runs from 0 to
        // Length-1. Each category array must hold at least one entry.
        SetData( dataArray[Random.Range( 0, dataArray.Length )] );
      }
    }
  }
}
