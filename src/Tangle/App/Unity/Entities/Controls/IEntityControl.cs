/*
 * Contract for controls that can be paused and later resumed.
 */
namespace Tangle.App.Unity.Entities.Controls
{
    public interface IEntityControl
    {
        void Pause();
        void Resume();
    }
}
