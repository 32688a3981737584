using System;
using System.Threading.Tasks;

namespace Tangle
{
    internal static class ServiceStep
    {
        /// <summary>
        /// Runs one step of connecting a service; a throw becomes the failed result it stands for
        /// (Cancelled, or an UnhandledError, its exception logged), so the caller's clean-up still runs.
        /// </summary>
        public static async Task<ServiceConnectionResult> Run(Func<Task<ServiceConnectionResult>> step, ITangleLogger logger)
        {
            try
            {
                return await step();
            }
            catch (OperationCanceledException)
            {
                return new Cancelled();
            }
            catch (Exception e)
            {
                logger?.Exception(e);
                return new ServiceConnectionError(new UnhandledError(e));
            }
        }
    }
}
