/*
 * Queue of cache-load requests, run five at a time.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Tangle.App.Unity
{
    public class TextureLoadingQueue : AbstractQueue<TextureLoader>
    {
        public TextureLoadingQueue(ITangleLogger logger) : base(logger)
        {
            MaxConcurrent = 5;
        }

        /// <summary>
        /// Returns the loader after the base queue's task ends; the caller checks its Status,
        /// Texture and Exception.
        /// </summary>
        public async Task<TextureLoader> QueueRequestAsync(CancellationToken cancelToken, string path, string id)
        {
            TextureLoader request = new TextureLoader(path, id, _logger);
            await base.QueueRequest(request, cancelToken);

            return request;
        }
    }
}
