/*
 * Maps an EnvironmentType to a matchmaker server URI held in static fields that are created once.
 * Any value outside Local, Development and Production, such as an integer cast to the enum, throws
 * an ArgumentException that names it.
 */
using System;

namespace Tangle
{
    public class MatchmakerServerUris
    {
        public static readonly Uri Production = new Uri("https://dev-matcher.studio.example");
        public static readonly Uri Development = new Uri("https://dev-matcher.studio.example");
        public static readonly Uri Local = new Uri("https://space-service.cloud.example");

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
            }

            throw new ArgumentException("Unrecognized environment type: " + environment);
        }
    }
}
