namespace Tangle.CommonRealtime
{
    /// <summary>
    /// What Normcore hands to the authentication webhook as the room's webhook context, serialized
    /// as JSON: the value the webhook checks, e.g. the user's auth token.
    /// </summary>
    public class RealtimeWebhookContext<T>
    {
        public readonly T context;

        public RealtimeWebhookContext(T context)
        {
            this.context = context;
        }
    }
}
