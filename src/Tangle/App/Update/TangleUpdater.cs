/*
 * Drives an external TangleRepairOrUpdate executable to check for, download and apply updates,
 * both for the app and for the patcher itself. Every public step calls RunUpdater, which builds a
 * command line, starts the process and, in redirected mode, gathers the lines carrying the updater
 * prefix into the shared result field. Stderr output sets the shared error flag. The app-update
 * flow calls CheckForUpdate, then DownloadUpdates, then ApplyUpdates. The patcher flow compares
 * the version the executable reports against the one in remote configuration. Static members keep
 * a patch-request flag both in memory and through the PatcherLogger.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.InteropServices;
using UnityEngine;
using Debug = UnityEngine.Debug;
using JalroLix.Core;
using Tangle.App.Unity;
using System.Linq;
using Cysharp.Threading.Tasks;

namespace Tangle.App.Update
{
    public class TangleUpdater
    {
        private const string REPAIR_OR_UPDATE = "TangleRepairOrUpdate.exe";
        private const string REPAIR_OR_UPDATE_PATH = "RepairOrUpdate";
        private const string REPAIR_OR_UPDATE_EXE = "TangleRepairOrUpdate.exe";
        private const string PATCH_REQUESTED_FILE = "TanglePatchRequested";
        private const string INITIAL_STRING = "Tangle Repair + Update Function.";
        /// <summary>
        /// Only stdout lines that contain this prefix are kept. The handler then drops as many
        /// leading characters as the prefix has (15), so the prefix is expected to begin the line.
        /// </summary>
        private const string TANGLE_UPDATER_PREFIX = "Tangle Updater:";
        /// <summary>
        /// Static, yet assigned only in the constructor, so the static patch-request methods need
        /// at least one TangleUpdater to have been constructed first.
        /// </summary>
        private static PatcherLogger _patcherLogger;
        private static string EnvironmentName
        {
            get { return "debugpatcher"; }
        }
        /// <summary>
        /// Where a downloaded patcher executable is expected when RunUpdater runs with
        /// useDownloaded, and the folder Cleanup deletes.
        /// </summary>
        private string _updateStagingFolder = "";
        /// <summary>
        /// Picks the remote folder name for patcher downloads by OS, and falls back to
        /// "UnknownBucket" on any other platform.
        /// </summary>
        private static string PatcherBucket
        {
            get
            {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    return "PatcherWindows64_debug";
                }
                else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                {
                    return "PatcherOSX_debug";
                }
                return "UnknownBucket";
            }
        }
        /// <summary>
        /// The patcher version that remote configuration expects, read from the "debugpatcher"
        /// entry. It also names the zip in DownloadPatcherUpdates.
        /// </summary>
        private string _tanglePatcher = "";
        /// <summary>
        /// The version the running patcher reports, parsed from its output by OutputDataHandler. It
        /// stays empty until a redirected run prints the initial banner line.
        /// </summary>
        private string PatcherVersion = "";
        /// <summary>
        /// Both fields are reset at the start of every RunUpdater call and filled by the output
        /// handlers, so only one updater run should be in flight at a time or their results mix.
        /// </summary>
        private string result = "";
        private bool error = false;


        /// <summary>
        /// If the configuration has no "debugpatcher" entry, only an error is logged, and
        /// CheckForPatcherUpdate then skips the comparison whenever _tanglePatcher is empty.
        /// </summary>
        public TangleUpdater(IRemoteConfiguration config, PatcherLogger patcherLogger)
        {
            _patcherLogger = patcherLogger;
            _updateStagingFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "updateStagingFolder");
            if (!config.AppAttributes.VersionNumber.TryGetValue(EnvironmentName, out _tanglePatcher))
            {
                Debug.LogError("No patcher version found");
            }
        }

        /// <summary>
        /// True only if the collected output contains "diffs detected" and nothing arrived on
        /// stderr. A missing executable returns an empty string, which gives false.
        /// </summary>
        public async Task<bool> CheckForUpdate(CancellationToken cancellationToken)
        {
            bool updateRequired = false;
            Debug.Log("Checking for update");

            string result = await RunUpdater("-checkFilesOnline");
            if (result.Contains("diffs detected") && error == false)
            {
                updateRequired = true;
            }

            return updateRequired;
        }

        public async Task<bool> DownloadUpdates(CancellationToken cancellationToken)
        {
            bool downloadComplete = false;
            Debug.Log("Downloading Update");

            string result = await RunUpdater("-prepareZipUpdate");
            if (result.Contains("Download completed") && error == false)
            {
                downloadComplete = true;
            }

            return downloadComplete;
        }

        /// <summary>
        /// Always returns true. In the editor it waits, hides the window and stays unelevated. In a
        /// player it starts the updater in a visible window, elevated on Windows, without waiting,
        /// and then quits so the files can be replaced.
        /// </summary>
        public async Task<bool> ApplyUpdates(CancellationToken cancellationToken)
        {
            bool updateComplete = true;
            Debug.Log("Applying Update");

            await RunUpdater("-applyUpdate",
                             false, //Patcher
                             Application.isEditor, // Should wait for completion
                             !Application.isEditor, // Show Window
                             !Application.isEditor);// Run As Admin

            if (!Application.isEditor)
            {
                // PlayerPrefs.GetString returns an empty string for a missing key, so Quit is the
                // default. Only a stored email containing "support" takes the other branch, which
                // leaves the app running.
                if (PlayerPrefs.GetString("emailInput").Trim().Contains("support"))
                {
                    ExitFlowPopupNotifications.updateSupportUserLoginStatus(PlayerPrefs.GetString("emailInput"), false).Forget();
                }
                else
                {
                    Application.Quit();
                }
            }
            else
            {
                Debug.Log("Tangle running in editor.  Skipping restart.");
            }

            return updateComplete;
        }

        /// <summary>
        /// The patcher is run in patcher mode only so that its banner sets PatcherVersion, and its
        /// text result is not used. For example, a config value of "1.0.103" against a reported
        /// "1.0.88" gives true, while an empty value on either side gives false.
        /// </summary>
        public async Task<bool> CheckForPatcherUpdate(IRemoteConfiguration config, CancellationToken cancellationToken)
        {
            bool updateRequired = false;
            Debug.Log("Checking for Patcher update");

            string result = await RunUpdater("-checkFilesOnline", true);
            if (!string.IsNullOrEmpty(PatcherVersion))
            {
                if (!string.IsNullOrEmpty(_tanglePatcher))
                {
                    if (_tanglePatcher != PatcherVersion)
                    {
                        updateRequired = true;
                    }
                }
            }

            return updateRequired;
        }

        public async Task<bool> DownloadPatcherUpdates(CancellationToken cancellationToken)
        {
            bool downloadComplete = false;
            Debug.Log("Downloading Patcher Update");

            // On Windows, with _tanglePatcher "2.0.1", this becomes "-prepareZipUpdate
            // -bucketFolder PatcherWindows64_debug -zipFile TanglePatcher-2.0.1.zip", followed by
            // the patcher flags that RunUpdater appends.
            string result = await RunUpdater("-prepareZipUpdate -bucketFolder " + PatcherBucket + " -zipFile TanglePatcher-" + _tanglePatcher + ".zip", true);
            if (result.Contains("Download completed") && error == false)
            {
                downloadComplete = true;
            }

            return downloadComplete;
        }

        /// <summary>
        /// Runs the executable from the staging folder, because useDownloaded is true, in a visible
        /// window that waits for it to exit. Because the output is not redirected, no result text
        /// is gathered, and the method always returns true.
        /// </summary>
        public async Task<bool> ApplyPatcherUpdates(CancellationToken cancellationToken)
        {
            bool updateComplete = true;
            Debug.Log("Applying Patcher Update");

            await RunUpdater("-applyUpdate",
                             true, //Patcher
                             true, // Should wait for completion
                             true, // Show Window
                             true, // Run As Admin
                             true);// Use downloaded updater
            Debug.Log("Patcher update complete");

            return updateComplete;
        }

        /// <summary>
        /// Removes the staging folder and everything in it. A failure is logged and never thrown.
        /// </summary>
        public void Cleanup()
        {
            try
            {
                if (Directory.Exists(_updateStagingFolder))
                {
                    Directory.Delete(_updateStagingFolder, true);
                }
            }
            catch (Exception e)
            {
                Debug.LogError("Error encountered during patcher cleanup: " + e.Message);
            }
        }

        /// <summary>
        /// Returns the gathered prefixed output lines, or an empty string if the executable does
        /// not exist. In window mode, or without waiting, nothing or only part of the output has
        /// been gathered when it returns.
        /// </summary>
        private async Task<string> RunUpdater(string arguments, bool patcher = false,
                                                                bool waitForCompletion = true,
                                                                bool showWindow = false,
                                                                bool runAsAdmin = false,
                                                                bool useDownloaded = false,
                                                                string altTarget = "")
        {
            result = "";
            error = false;
            string rootDir = Directory.GetCurrentDirectory();
            // These leading arguments, and "-batchmode", are passed only in redirected mode. A
            // window-mode run gets just the target and the step arguments.
            string commandLineArguments = "-logfile - ";

            if (!showWindow)
            {
                commandLineArguments = "-batchmode " + commandLineArguments;
            }

            // When running Tangle from the Editor,
            // re-root the updater toward the SampleUpdate folder inside the project root directory, one level above the Assets folder.
            // Otherwise, assets updates would get applied to the Assets folder,
            // which the Unity Editor might prematurely overwrite at the end of our own asset/script generation process.
            // We want to be able to test regular in the Editor as well as standalone,
            // but don't actually want to aim the assets/script updates at the default asset folder.
            string targetDir = "-target ";
            if (!patcher)
            {
                if (Application.isEditor)
                {
                    targetDir += "\"" + rootDir + Path.DirectorySeparatorChar + "sampleUpdate\" -noRestart ";
                }
                else
                {
                    targetDir += "\"" + rootDir + "\" ";
                }
            }
            else
            {
                // When updating the patcher, we re-root the patcher updater toward the RepairOrUpdate subfolder in the Tangle installation folder, because that's where the patcher executable lives.
                if (!string.IsNullOrEmpty(altTarget))
                {
                    targetDir += altTarget + " ";
                    if (!Directory.Exists(altTarget))
                    {
                        Directory.CreateDirectory(altTarget);
                    }
                }
                else
                {
                    targetDir += "\"" + rootDir + Path.DirectorySeparatorChar + "RepairOrUpdate" + "\" ";
                }
                // Every patcher-mode run gets these flags added after the caller's arguments,
                // including the download and apply steps.
                arguments += " -patcher -noIgnore -noCleanup -noRestart";
            }

            // Disposing the Process object at the end of this block does not end a process that is
            // still running, so the non-waiting apply path can still finish after Tangle quits.
            using (var myProcess = new Process())
            {
                string exePath = "";
                if (useDownloaded)
                {
                    exePath = _updateStagingFolder;
                }
                else
                {
                    exePath = Path.Combine(rootDir, REPAIR_OR_UPDATE_PATH);
                }
                string exeFullPath = Path.Combine(exePath, REPAIR_OR_UPDATE_EXE);
                // Outside the editor a missing executable is logged as an error. In the editor it
                // returns silently.
                if (!File.Exists(exeFullPath))
                {
                    if (!Application.isEditor)
                    {
                        Debug.LogError("Updater does not exist, cannot update: " + exeFullPath);
                    }
                    return "";
                }

                Debug.Log("Running: " + exeFullPath + " " + commandLineArguments + targetDir + arguments);
                myProcess.StartInfo.FileName = exeFullPath; // not parsed by a shell: quotes would be part of the name
                myProcess.StartInfo.WorkingDirectory = exePath;

                //Dont hide when asking for admin
                if (showWindow == true)
                {
                    // Window mode uses the shell to launch, which is what the Windows "runas" verb
                    // needs, but the shell cannot redirect output, so none of it reaches the
                    // handlers.
                    myProcess.StartInfo.Arguments = targetDir + arguments;
                    myProcess.StartInfo.UseShellExecute = true;
                    if (runAsAdmin == true && RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) // elevation verb of Windows only
                    {
                        myProcess.StartInfo.Verb = "runas";
                    }
                }
                else
                {
                    // Redirected mode needs UseShellExecute false. The handlers attached below
                    // fill result and error, and elevation is not possible on this path.
                    myProcess.StartInfo.Arguments = commandLineArguments + targetDir + arguments;
                    myProcess.StartInfo.UseShellExecute = false;
                    myProcess.StartInfo.CreateNoWindow = true;
                    myProcess.StartInfo.RedirectStandardOutput = true;
                    myProcess.StartInfo.RedirectStandardError = true;

                    myProcess.OutputDataReceived += new DataReceivedEventHandler(OutputDataHandler);
                    myProcess.ErrorDataReceived += new DataReceivedEventHandler(ErrorDataHandler);

                    // I don't think this serves any significant function while we're applying patches.
                    if (runAsAdmin == true)
                    {
                        Debug.LogWarning("RunUpdater: Admin mode requires UseShellExecute, but we can't redirect the output if we're using that mode.");
                    }
                }

                myProcess.Start();
                if (!showWindow)
                {
                    myProcess.BeginOutputReadLine();
                    myProcess.BeginErrorReadLine();
                }

                // Read loops begin only after Start, because BeginOutputReadLine cannot be called
                // on a process that has not started.
                if (waitForCompletion == true)
                {
                    await myProcess.WaitForExitAsync();
                    // The output handlers append to the result once back on the main thread's
                    // update; yielding once lets those queued before this point run first.
                    await UniTask.Yield();
                }
            }

            return result;
        }

        /// <summary>
        /// Moves each top-level folder and file in fromDir into toDir, deleting any entry of the
        /// same name there first. An empty fromDir means the staging folder. Any exception stops
        /// the loop and is logged, so entries moved before it stay moved.
        /// </summary>
        private void replaceDirectories(string fromDir, string toDir)
        {
            Debug.Log("Moving files from " + fromDir + " to " + toDir);
            if (string.IsNullOrEmpty(fromDir))
            {
                fromDir = _updateStagingFolder;
            }
            try
            {
                // Get list of files and directories
                var files = Directory.GetFiles(fromDir, "*", SearchOption.TopDirectoryOnly).ToList();
                var directories = Directory.GetDirectories(fromDir, "*", SearchOption.TopDirectoryOnly).ToList();
                foreach (string oldDir in directories)
                {
                    // Takes the fromDir text out of the path. For example, "C:\stage\Data" with
                    // fromDir "C:\stage" becomes "\Data", and toDir "D:\app" then gives
                    // "D:\app\Data".
                    string new_dir = oldDir.Replace(fromDir, ""); // Strip path so it can be overwritten
                    new_dir = toDir + new_dir;

                    if (Directory.Exists(new_dir) == true)
                    {
                        Directory.Delete(new_dir, true);
                    }

                    Directory.Move(oldDir, new_dir); // Move folder to new location
                }
                // Move files
                foreach (string oldfile in files)
                {
                    string new_file = oldfile.Replace(fromDir, ""); // Strip path so it can be overwritten
                    new_file = toDir + new_file;

                    if (File.Exists(new_file))
                    {
                        File.Delete(new_file);
                    }

                    File.Move(oldfile, new_file);
                }

                Debug.Log("Patching complete");
            }
            catch (Exception e)
            {
                Debug.LogError("Failed to move files: " + e.Message);
            }
        }

        /// <summary>
        /// Runs chmod through bash and waits for it to exit. It returns true whatever the exit
        /// code.
        /// </summary>
        private async Task<bool> makeExecutable(string targetFile)
        {
            // Quote the path so the shell treats it as a single literal argument.
            targetFile = "'" + targetFile.Replace("'", "'\\''") + "'";

            var myProcess = new Process();
            var startInfo = new ProcessStartInfo
            {
                FileName = "/bin/bash",
                Arguments = "-c \" chmod 777 " + targetFile.Replace("\"", "\\\"") + "\" ",
                CreateNoWindow = true
            };
            myProcess.StartInfo = startInfo;
            Debug.Log("Setting file permissions: " + targetFile);
            myProcess.Start();
            await myProcess.WaitForExitAsync();
            return true;
        }

        /// <summary>
        /// Runs on a process worker thread for each stdout line, and ignores lines without the
        /// prefix. It switches to the main thread before it touches Unity logging, PatcherVersion
        /// or result, so lines are appended in the order those continuations run.
        /// </summary>
        private async void OutputDataHandler(object sender, DataReceivedEventArgs args)
        {
            string message = args.Data;
            if (!string.IsNullOrWhiteSpace(message) && message.Contains(TANGLE_UPDATER_PREFIX))
            {
                message = message.Substring(TANGLE_UPDATER_PREFIX.Length);
                if (!string.IsNullOrWhiteSpace(message))
                {
                    //switch to main thread to call unity methods
                    await UniTask.SwitchToMainThread();

                    // Getting patcher version.
                    if (message.Contains(INITIAL_STRING))
                    {
                        // Keeps the text after the banner's 32 characters and drops 3 more when
                        // more than 3 remain. Text of 3 characters or fewer falls back to the
                        // fixed version string.
                        PatcherVersion = message.Substring(INITIAL_STRING.Length);
                        if (PatcherVersion.Length > 3)
                        {
                            PatcherVersion = PatcherVersion.Substring(3); // Getting rid of (v., plus space before version number, for patcher versions.
                        }
                        else
                        {
                            PatcherVersion = "1.0.88"; // Giving temp number for patcher updated to support staging folder, but has not yet been triggered.
                        }

                        // Make sure patcher is redirected to storage folder.
                        if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX) &&
                           (PatcherVersion == "1.0.88" || PatcherVersion == "1.0.103"))
                        {
                            _updateStagingFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "updateStagingFolder");
                        }

                        Debug.Log("Patcher version: " + PatcherVersion);
                    }

                    Debug.Log(message);
                    result += message + "\n";
                }
            }
        }

        /// <summary>
        /// Any non-empty stderr line sets error before the switch to the main thread, and that
        /// makes the same run's check and download steps report false even when their success text
        /// is present.
        /// </summary>
        private async void ErrorDataHandler(object sender, DataReceivedEventArgs args)
        {
            string message = args.Data;
            if (!string.IsNullOrEmpty(message))
            {
                error = true;

                //switch to main thread to call unity methods
                await UniTask.SwitchToMainThread();

                Debug.LogError(message);
                result += message + "\n";
            }
        }

        /// <summary>
        /// The in-memory copy of the request, which IsPatchRequested checks alongside the flag the
        /// PatcherLogger keeps.
        /// </summary>
        private static bool patchRequested = false;

        // Saving keys to memory because the process which applies patches
        // is going to be a separate process that runs after Tangle quits,
        // and we won't have access to memory anymore, therefore, requiring a file on disk.
        public static void PatchRequested()
        {
            patchRequested = true;

            _patcherLogger.SetShouldUpdateTangle(true);
        }

        /// <summary>
        /// True if either the in-memory flag or the PatcherLogger's stored flag is set, so a
        /// request made in an earlier run still counts after a restart.
        /// </summary>
        public static bool IsPatchRequested()
        {
            return patchRequested || _patcherLogger.ShouldUpdateTangle();
        }

        public static void ClearPatchRequest()
        {
            _patcherLogger.SetShouldUpdateTangle(false);
            patchRequested = false;
        }
    }
}
