namespace Tangle.App.Input
{
    /// <summary>The session view's own focus: session shortcuts act while it holds focus.</summary>
    public class SessionFocusable : Focusable
    {
        public SessionFocusable(IFocusManager focusManager, ITangleLogger logger) : base(focusManager, logger)
        {
        }
    }

    /// <summary>The server select view's own focus.</summary>
    public class ServerSelectFocusable : Focusable
    {
        public ServerSelectFocusable(IFocusManager focusManager, ITangleLogger logger) : base(focusManager, logger)
        {
        }
    }
}
