/*
 * Holds the avatar editor's category tree, read from JSON: categories contain subcategories, and
 * subcategories contain group orders. One index of all categories is loaded from an Addressables
 * text asset when the game starts. Every class opts in to serialization, so Json.NET reads only
 * members marked with JsonProperty and fills their private setters. Subcategories can then resolve
 * the group order that matches a customization item or an ID.
 */
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Tangle.Avatar.Unity;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Tangle.App.Unity
{
  [JsonObject( MemberSerialization.OptIn )]
  public class CategoryData
  {
    [JsonProperty( "CategoryName" )] 
    public string CategoryName { get; private set; }
    [JsonProperty( "IconAddress" )] 
    public string IconAddress { get; private set; }
    [JsonProperty( "SubCategories" )] 
    public SubCategoryData[] SubCategories { get; private set; }
    [JsonProperty( "CategorySFX" )]
    [JsonConverter(typeof(StringEnumConverter))]
    public SFXType CategorySFX { get; private set; }
    /// <summary>
    /// Json.NET assigns only keys that are present, so a category without a ColorPalette key keeps
    /// ColorPalette.None.
    /// </summary>
    [JsonProperty( "ColorPalette" )] 
    public ColorPalette ColorPalette { get; private set; } = ColorPalette.None;
    
    /// <summary>
    /// StringEnumConverter parses the value by name, so the aliases give the same value as the main
    /// names: "None" and "Default" both give 0.
    /// </summary>
    public enum SFXType
    {
      Default,
      Body,
      Clothes,
      None = Default, BodyFeatures = Body, Clothing = Clothes
    }
  }
  
  [JsonObject( MemberSerialization.OptIn )]
  public class SubCategoryData
  {
    [JsonProperty( "CategoryID" )]
    public string CategoryID { get; private set; }
    [JsonProperty( "CategoryName" )]
    public string CategoryName { get; private set; }
    [JsonProperty( "IconAddress" )]
    public string IconAddress { get; private set; }
    [JsonProperty( "GroupOrder" )]
    public SubCategoryGroupOrder[] CategoryGroupOrder { get; private set; }
    
    /// <summary>
    /// Compares each group order's GroupOrderID with the item's GroupOrderID and returns the first
    /// match. When nothing matches, it returns false and sets the out value to null.
    /// </summary>
    public bool TryGetGroupOrder( CustomizationData customizationData, out SubCategoryGroupOrder subCategoryGroupOrder )
    {
      subCategoryGroupOrder = CategoryGroupOrder.FirstOrDefault( g => g.GroupOrderID == customizationData.GroupOrderID );
      return subCategoryGroupOrder != null;
    }

    /// <summary>
    /// Same lookup as the overload above, but takes the ID string directly.
    /// </summary>
    public bool TryGetGroupOrder( string groupOrder, out SubCategoryGroupOrder subCategoryGroupOrder )
    {
      subCategoryGroupOrder = CategoryGroupOrder.FirstOrDefault( g => g.GroupOrderID == groupOrder );
      return subCategoryGroupOrder != null;
    }
  }
  
  [JsonObject( MemberSerialization.OptIn )]
  public class SubCategoryGroupOrder
  {
    [JsonProperty( "GroupOrderID" )]
    public string GroupOrderID { get; private set; }
    [JsonProperty( "GroupName" )]
    public string GroupName { get; private set; }
    [JsonProperty( "IconAddress" )]
    public string IconAddress { get; private set; }
  }

  public class CategoryDataIndex
  {
    public static CategoryDataIndex DefaultIndex { get; private set; }
    
    [RuntimeInitializeOnLoadMethod]
    private static void Initialize()
    {
      // Blocks until the text asset keyed by the class name has loaded, parses it, then releases
      // the Addressables handle. DefaultIndex stays null until this has run.
      var text = Addressables.LoadAssetAsync<TextAsset>( nameof(CategoryDataIndex) ).WaitForCompletion();
      DefaultIndex = JsonConvert.DeserializeObject<CategoryDataIndex>( text.text );
      Addressables.Release( text );
    }

    /// <summary>
    /// A missing or null Categories key leaves the array null, so readers must handle null.
    /// </summary>
    [JsonProperty( "Categories", NullValueHandling = NullValueHandling.Ignore )]
    public CategoryData[] Categories { get; private set; }
  }
}
