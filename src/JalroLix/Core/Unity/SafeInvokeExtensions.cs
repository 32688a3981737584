/*
 * Each overload splits the delegate with GetInvocationList and calls its handlers in subscription
 * order, each inside Guard, so every handler gets its turn even when an earlier one throws.
 */
using System;

namespace JalroLix.Core.Unity
{
    /// <summary>
    /// Invokes every handler of a delegate in turn; a handler that throws is reported to onException
    /// and the rest still run.
    /// </summary>
    public static class SafeInvokeExtensions
    {
        public static void SafeInvoke(this Action action, Action<Exception> onException)
        {
            // A null delegate, meaning no subscribers, returns without calling onException.
            if (action == null) return;
            foreach (Action handler in action.GetInvocationList())
                Guard(() => handler(), onException);
        }

        public static void SafeInvoke<T>(this Action<T> action, T arg, Action<Exception> onException)
        {
            if (action == null) return;
            // Every handler gets the same argument, so a mutable argument changed by one handler
            // is seen by the next.
            foreach (Action<T> handler in action.GetInvocationList())
                Guard(() => handler(arg), onException);
        }

        public static void SafeInvoke<T1, T2>(this Action<T1, T2> action, T1 arg1, T2 arg2, Action<Exception> onException)
        {
            if (action == null) return;
            foreach (Action<T1, T2> handler in action.GetInvocationList())
                Guard(() => handler(arg1, arg2), onException);
        }

        public static void SafeInvoke<T1, T2, T3>(this Action<T1, T2, T3> action, T1 arg1, T2 arg2, T3 arg3, Action<Exception> onException)
        {
            if (action == null) return;
            foreach (Action<T1, T2, T3> handler in action.GetInvocationList())
                Guard(() => handler(arg1, arg2, arg3), onException);
        }

        static void Guard(Action call, Action<Exception> onException)
        {
            // With onException null, the exception is dropped. If onException itself throws, that
            // exception leaves Guard and the remaining handlers are not called.
            try { call(); }
            catch (Exception e) { onException?.Invoke(e); }
        }
    }
}
