namespace Tangle.App.TaskbarFlash
{
    /// <summary>Draws the user's eye to the app's taskbar entry, once or a number of times.</summary>
    public interface ITaskbarFlash
    {
        void Flash();
        void Flash(uint count);
    }
}
