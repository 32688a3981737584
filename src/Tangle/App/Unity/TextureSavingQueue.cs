/*
 * Queue of texture-save requests, run at most two at a time.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace Tangle.App.Unity
{
    public class TextureSavingQueue : AbstractQueue<TextureSaver>
    {
        public TextureSavingQueue(ITangleLogger logger) : base(logger)
        {
            MaxConcurrent = 2;
        }

        /// <summary>
        /// Wraps the downloaded content in a TextureSaver keyed by its URI. The saver is returned
        /// once the base queue's task ends, and the caller reads its result from it.
        /// </summary>
        public async Task<TextureSaver> QueueRequestAsync(CancellationToken cancelToken, string path, Uri uri, System.Net.Http.HttpContent httpContent)
        {
            TextureSaver request = new TextureSaver(path, uri, httpContent, _logger);
            await base.QueueRequest(request, cancelToken);

            return request;
        }
    }
}
