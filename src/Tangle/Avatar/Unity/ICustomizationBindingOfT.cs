namespace Tangle.Avatar.Unity
{
    /// <summary>
    /// Marks a binding as depending on the category T, so applying only that category refreshes it.
    /// A binding that depends on several categories implements one closing for each.
    /// </summary>
    public interface ICustomizationBinding<T> : ICustomizationBinding where T : CustomizationData
    {
    }
}
