/*
 * Sends log calls to the Unity console with a local HH:mm:ss prefix, and forwards errors to an
 * error tracker when one is given. Verbose, Debug and Info share one Debug.Log path. Error goes to
 * the tracker only, Fatal goes to both, and Exception logs the exception without a prefix before
 * tracking it.
 */
using System;
using Tangle;
using UnityEngine;
using Tangle.App.Telemetry;

namespace Tangle.App
{
    public class UnityLoggerWrapper : ITangleLogger
    {
        private readonly IErrorTracker _errorTracker;

        public UnityLoggerWrapper(IErrorTracker errorTracker)
        {
            _errorTracker = errorTracker;
        }

        private static object AddTimestamp(object message) =>
            $"[{DateTime.Now:HH:mm:ss}] {message}";

        public void Verbose(object message) => UnityEngine.Debug.Log(AddTimestamp(message));
        public void Debug(object message) => UnityEngine.Debug.Log(AddTimestamp(message));
        public void Info(object message) => UnityEngine.Debug.Log(AddTimestamp(message));
        public void Warning(object message) => UnityEngine.Debug.LogWarning(AddTimestamp(message));
        public void Error(object message)
        {
            _errorTracker?.TrackMessage(message.ToString());
        }

        public void Fatal(object message)
        {
            UnityEngine.Debug.LogError(AddTimestamp(message));
            _errorTracker?.TrackMessage(message.ToString());
        }

        public void Exception(Exception exception)
        {
            UnityEngine.Debug.LogException(exception);
            _errorTracker?.TrackException(exception);
        }
    }
}
