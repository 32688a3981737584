namespace Tangle.App.Unity
{
    /// <summary>
    /// CursorStack priorities: an entity's resize cursor shows over the shared cursor (1) and under
    /// the move mode hand (3).
    /// </summary>
    public static class CursorStackDepth
    {
        public const int Entity = 2;
    }
}
