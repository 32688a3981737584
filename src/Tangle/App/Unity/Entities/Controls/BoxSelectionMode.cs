/*
 * Box selection modes; None is zero, so a default-initialised value means no mode.
 */
namespace Tangle.App.Unity.Entities.Controls
{
    public enum BoxSelectionMode
    {
        None = 0,
        Replace = 1,
        Additive = 2,
        Negative = 3,
    }
}
