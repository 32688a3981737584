using System;
using System.Threading.Tasks;

namespace Tangle
{
    internal static class ServiceStep
    {
        /// <summary>
        /// Runs one step of connecting a service; a throw becomes the failed result it stands for
        /// (Cancelled, or an UnhandledError), so the caller's clean-up still runs.
        /// </summary>
        public static async Task<ServiceConnectionResult> Run(Func<Task<ServiceConnectionResult>> step)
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
                return new ServiceConnectionError(new UnhandledError(e));
            }
        }
    }
}
