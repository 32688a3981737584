/*
 * Loads a cached texture from two files next to a base path: raw pixel data in path + "_data" and
 * a JSON object holding width and height in path + "_info", the same suffixes TextureSaver writes.
 * A queue calls OnDequeuedAsync, which moves Status from IncompleteQueued to IncompleteDequeued
 * and then to CompleteDequeued, Error or Canceled. Callers read Texture or Exception once
 * IsComplete is true. Only cancellation is rethrown; other failures are stored in Exception.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Tangle;

using JalroLix.Core;
using UnityEngine;
using System.IO;
using Newtonsoft.Json;

namespace Tangle.App.Unity
{
    public class TextureLoader : IQueueable, IDisposable
    {
        public QueuedStatus Status { get; private set; }
        private CancellationTokenSource _cancelTokenSource;
        /// <summary>
        /// Complete means any state past the two incomplete ones, including Error and Canceled.
        /// </summary>
        public bool IsComplete => Status != QueuedStatus.IncompleteQueued && Status != QueuedStatus.IncompleteDequeued;
        public string ID { get; private set; }
        public Texture2D Texture { get; private set; }
        public Exception Exception { get; private set; }
        private string _path;
        private ITangleLogger _logger;
        public TextureLoader(string path, string id, ITangleLogger logger)
        {
            ID = id;
            _logger = logger;
            Status = QueuedStatus.IncompleteQueued;
            _path = path;
        }

        /// <summary>
        /// A loader that ends while still incomplete is marked Canceled; finished states stay as
        /// they are.
        /// </summary>
        public void OnQueueFinalize()
        {
            if (!IsComplete)
            {
                Status = QueuedStatus.Canceled;
            }
        }

        public void Dispose()
        {
            CancellationTokenSourceUtility.Release(ref _cancelTokenSource);
            OnQueueFinalize();
        }

        public async Task OnDequeuedAsync(CancellationToken cancelToken)
        {
            Status = QueuedStatus.IncompleteDequeued;

            _cancelTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancelToken);
            try
            {
                string _dataPath = _path + "_data";
                string _infoPath = _path + "_info";
                if (!File.Exists(_dataPath) && !File.Exists(_infoPath))
                {
                    Status = QueuedStatus.Error;
                    Exception = new FileNotFoundException(_path);
                }
                else
                {
                    // Sets the data file's last-access time before reading it.
                    File.SetLastAccessTimeUtc(_dataPath, DateTime.UtcNow);
                    byte[] bytes = await File.ReadAllBytesAsync(_dataPath);
                    string info = await File.ReadAllTextAsync(_infoPath);

                    // Parsing runs on a worker thread; Newtonsoft reads JSON integers into an
                    // object dictionary as Int64, hence Convert.ToInt32.
                    var dict = await Task.Run(() => JsonConvert.DeserializeObject<Dictionary<string, object>>(info));
                    int width = Convert.ToInt32(dict["width"]);
                    int height = Convert.ToInt32(dict["height"]);
                    // The raw bytes are only valid for the format they were compressed to, so
                    // GetFormat has to pick that format again from the size and platform.
                    Texture = new Texture2D(width, height, GetFormat(width, height), false);
                    Texture.name = "Cached_" + _path;
                    Texture.LoadRawTextureData(bytes);
                    Texture.Apply();

                    info = null; bytes = null;
                    Status = QueuedStatus.CompleteDequeued;
                }
            }
            catch (OperationCanceledException)
            {
                Status = QueuedStatus.Canceled;
                _cancelTokenSource?.Dispose();
                _cancelTokenSource = null;
                throw;
            }
            catch (Exception e)
            {
                Exception = e;
                Status = QueuedStatus.Error;
            }
        }

        /// <summary>
        /// Textures under 16 pixels on either side stay RGBA32, so 8 x 64 gives RGBA32. Larger ones
        /// get DXT5 on macOS and Windows, ETC2_RGBA8 on iOS and Android, DXT1 on WebGL and RGBA32
        /// elsewhere.
        /// </summary>
        TextureFormat GetFormat(int width, int height)
        {
            TextureFormat format = TextureFormat.RGBA32;
            if (width >= 16 && height >= 16)
            {
                switch (Application.platform)
                {
                    case RuntimePlatform.OSXEditor:
                    case RuntimePlatform.OSXPlayer:
                    case RuntimePlatform.WindowsPlayer:
                    case RuntimePlatform.WindowsEditor:
                        {
                            format = TextureFormat.DXT5;
                            break;
                        }

                    case RuntimePlatform.IPhonePlayer:
                    case RuntimePlatform.Android:
                        {
                            format = TextureFormat.ETC2_RGBA8;
                            break;
                        }

                    case RuntimePlatform.WebGLPlayer:
                        {
                            format = TextureFormat.DXT1;
                            break;
                        }
                }
            }
            return format;
        }

    }
}
