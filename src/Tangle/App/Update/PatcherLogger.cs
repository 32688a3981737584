/*
 * Stores three patch-related values in a JSON preferences file under the app's persistent data
 * folder: whether an update is in progress, the app version recorded before updating, and whether
 * an update should run. Every setter writes through an IPref bound to one shared handler, and
 * every getter reads it back. Dispose releases that handler, so the object should not be used
 * after it.
 */
using System;
using System.IO;
using Tangle.App.Preferences;
using UnityEngine;

namespace Tangle.App.Update
{
    public class PatcherLogger : IDisposable
    {
        private readonly IPreferencesHandler _patcherPreferencesHandler;
        private readonly IPref<bool> _currentlyUpdatingTangle;
        private readonly IPref<string> _tangleVersionBeforeUpdate;
        private readonly IPref<bool> _shouldUpdateTangle;

        private const string PatchFolderName = "InternalLogs";
        private const string PatchLogFileName = "patcherLog.txt";

        public PatcherLogger(ITangleLogger logger)
        {
            // The preferences file sits in an InternalLogs subfolder of
            // Application.persistentDataPath, and the running app version is passed to the handler
            // as well.
            var patcherLogPath = Path.Combine(Application.persistentDataPath, PatchFolderName);
            _patcherPreferencesHandler = new JsonPreferences(logger, patcherLogPath, 
                "patcherLog.txt", Application.version);

            _currentlyUpdatingTangle = new Pref<bool>("CurrentlyUpdatingTangle", false, _patcherPreferencesHandler);
            _tangleVersionBeforeUpdate = new Pref<string>("TangleVersionBeforeUpdate", 
                AppVersion.FromString(Application.version).ToString(), _patcherPreferencesHandler);
            _shouldUpdateTangle = new Pref<bool>("ShouldUpdateTangle", false, _patcherPreferencesHandler);
        }

        public void SetTangleUpdateProgress(bool isUpdating)
        {
            _currentlyUpdatingTangle.SetValue(isUpdating);
        }
        public bool IsTangleCurrentlyUpdating()
        {
            return _currentlyUpdatingTangle.GetValue();
        }
        public void SetTangleVersionBeforeUpdate(AppVersion appVersion)
        {
            _tangleVersionBeforeUpdate.SetValue(appVersion.ToString());
        }
        public AppVersion GetTangleVersionBeforeUpdate()
        {
            var tangleVersionBeforeUpdate = _tangleVersionBeforeUpdate.GetValue();
            // Any parse failure is swallowed and default(AppVersion) is returned;
            // PatcherNotifications passes the result to Uninitalized() and treats that case as an
            // update.
            try
            {
                return AppVersion.FromString(tangleVersionBeforeUpdate);
            }
            catch
            {
                return default;
            }
        }

        /// <summary>
        /// This allows us to simply dispose our logger when we're done with it,
        /// rather than requiring a .Close()!
        /// </summary>
        public void Dispose()
        {
            _patcherPreferencesHandler.Dispose();
        }

        public void SetShouldUpdateTangle(bool shouldUpdate)
        {
            _shouldUpdateTangle.SetValue(shouldUpdate);
        }
        public bool ShouldUpdateTangle()
        {
            return _shouldUpdateTangle.GetValue();
        }
    }
}
