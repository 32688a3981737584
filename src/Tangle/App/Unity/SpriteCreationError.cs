/*
 * A client error that carries a fixed sprite-creation error code and keeps the optional inner
 * exception in a public field.
 */
using System;
using Tangle;

namespace Tangle.App.Unity
{
    public class SpriteCreationError : ClientError
    {
        public override ErrorCode Code => ErrorCode.Client_SpriteCreationFailed;
        public readonly Exception Exception;

        public SpriteCreationError( string message, Exception innerException = null ) : base( "", null )
        {
            Exception = innerException;
        }
    }
}
