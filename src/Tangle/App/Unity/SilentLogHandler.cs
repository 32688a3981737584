/*
 * On construction, subscribes to Unity log messages and clears the developer console after each
 * one, at the frame's last post-late-update.
 */
using System;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Tangle.App.Unity
{
    public class SilentLogHandler
    {
        public SilentLogHandler()
        {
            Application.logMessageReceived += LogHandler;
        }

        public async void LogHandler(string log, string stackTrace, LogType type)
        {
            await UniTask.Yield(PlayerLoopTiming.LastPostLateUpdate);
            Debug.ClearDeveloperConsole();
        }
    }
}
