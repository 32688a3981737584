using UnityEngine;

namespace Tangle.App.TaskbarFlash
{
    /// <summary>
    /// Flashes the app's taskbar entry. The taskbar belongs to the host the app runs in; here a
    /// flash is written to the log, where the host can pick it up.
    /// </summary>
    public class WindowsTaskbarFlash : ITaskbarFlash
    {
        public void Flash() => Flash(1);

        public void Flash(uint count) => Debug.Log($"Taskbar flash: {count} time(s)");
    }
}
