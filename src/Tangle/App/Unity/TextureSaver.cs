using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Tangle;
using UnityEngine;
using Debug = UnityEngine.Debug;
#if UNITY_EDITOR
using UnityEditor;
#endif

namespace Tangle.App.Unity
{
    public class TextureSaver : IQueueable, IDisposable
    {
        public QueuedStatus Status { get; private set; }
        public bool IsComplete => Status != QueuedStatus.IncompleteQueued && Status != QueuedStatus.IncompleteDequeued;
        public string ID { get; private set; }
        public Texture2D Texture { get; private set; }
        public Exception Exception { get; private set; }
        private string _path;
        private Uri _uri;
        private HttpContent _httpContent;
        private ITangleLogger _logger;

        public TextureSaver(string path, Uri uri, HttpContent httpContent, ITangleLogger logger)
        {
            ID = uri.ToString();
            _path = path;
            _logger = logger;
            _uri = uri;
            _httpContent = httpContent;
            Status = QueuedStatus.IncompleteQueued;
        }

        public void OnQueueFinalize()
        {
            if (!IsComplete)
            {
                Status = QueuedStatus.Canceled;
            }
        }

        public void Dispose()
        {
            OnQueueFinalize();
        }

        public async Task OnDequeuedAsync(CancellationToken cancelToken)
        {
            Status = QueuedStatus.IncompleteDequeued;

            try
            {
                Texture = new Texture2D(0, 0, TextureFormat.RGBA32, false);
                Texture.name = $"Uncached_{_uri}";
                byte[] content = await _httpContent.ReadAsByteArrayAsync();
                if (Texture.LoadImage(content))
                {
                    Texture = await Store(Texture, _uri, cancelToken);
                }
                else
                {
                    throw new Exception($"Data incompatible with Texture2D: {_uri}");
                }
                Status = QueuedStatus.CompleteDequeued;
            }
            catch (OperationCanceledException)
            {
                Texture = null;
                Status = QueuedStatus.Canceled;
                throw;
            }
            catch (Exception e)
            {
                Texture = null;
                Exception = e;
                Status = QueuedStatus.Error;
                throw;
            }
        }

        async Task<Texture2D> Store(Texture2D texture, Uri uri, CancellationToken cancelToken)
        {
            //compress texture
            Texture2D result = CompressTexture(texture);

            byte[] byt = result.GetRawTextureData();
            await File.WriteAllBytesAsync(_path + "_data", byt, cancelToken);

            var dict = new System.Collections.Generic.Dictionary<string, object>();
            dict.Add("width", result.width);
            dict.Add("height", result.height);

            string data = await Task.Run(() => JsonConvert.SerializeObject(dict));
            await File.WriteAllTextAsync(_path + "_info", data, cancelToken);

            return result;
        }
        Texture2D CompressTexture(Texture2D texture)
        {
            int width = texture.width;
            int height = texture.height;
            if (width < 16 || height < 16)
            {
                return texture;
            }

            bool noResizeNeeded = width % 4 == 0 && height % 4 == 0;
            if (!noResizeNeeded)
            {
                while (width % 4 != 0)
                {
                    width--;
                }

                while (height % 4 != 0)
                {
                    height--;
                }

            }
            Color[] pixels = texture.GetPixels(0, 0, width, height);
            texture.Reinitialize(width, height, TextureFormat.RGBA32, false);
            texture.SetPixels(0, 0, width, height, pixels);
            texture.Apply();

            texture.Compress(true);
            texture.Apply();

            return texture;
        }
    }
}
