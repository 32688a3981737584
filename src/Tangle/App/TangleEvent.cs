/*
 * Base class that every CustomEventSystem event type must derive from.
 */
namespace Tangle.App
{
    public class TangleEvent
    {
    }
}
