/*
 * Marks a panel as belonging to either a remote user or the local user.
 */
namespace Tangle
{
    public enum UserPanelType
    {
        Remote,
        Local,
    }
}
