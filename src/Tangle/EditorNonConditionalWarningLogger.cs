namespace Tangle
{
    /// <summary>
    /// The logger the entity, world and factory files alias as <c>Logger</c>. They log through
    /// ITangleLogger and call nothing on it.
    /// </summary>
    public static class EditorNonConditionalWarningLogger
    {
    }
}
