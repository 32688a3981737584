/*
 * Implements ITaskbarFlash with both Flash overloads doing nothing.
 */
using Zenject;

namespace Tangle.App.TaskbarFlash
{
    public class NoOpTaskbarFlash : ITaskbarFlash
    {
        public void Flash()
        {
        }

        public void Flash(uint count)
        {
        }
    }
}
