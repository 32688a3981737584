/*
 * Maps an EnvironmentType to the base Uri for that environment, choosing among three static
 * fields.
 */
using System;
using JalroLix.AbsurdServer;

namespace Tangle
{
    public static class AbsurdServerUris
    {

        public static readonly Uri Production = new Uri("https://dev-api.service.example");

        public static readonly Uri Development = new Uri("https://dev-api.service.example");

        /// <summary>
        /// Unlike the other two fields, this one is not readonly, so callers can assign a different
        /// Uri here before calling GetUriForEnvironment.
        /// </summary>
        public static Uri Local = new Uri("https://function.service.example");

        public static Uri GetUriForEnvironment(EnvironmentType environment)
        {
            switch (environment)
            {
                case EnvironmentType.Local:
                    return Local;
                case EnvironmentType.Development:
                    return Development;
                case EnvironmentType.Production:
                    return Production;
                default:
                    // Any other value, such as an integer cast to EnvironmentType, throws instead
                    // of returning null.
                    throw new ArgumentException("Unrecognized environment type: " + environment);
            }
        }
    }
}
