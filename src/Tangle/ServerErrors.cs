/*
 * Wrappers used as union cases. ServerError holds a server ErrorCode and converts implicitly from
 * the code itself, and UnhandledError holds an unexpected Exception.
 */
using System;


namespace Tangle
{
    public class ServerError
    {
        public readonly JalroLix.AbsurdServer.ErrorCode Code;
        
        public ServerError(JalroLix.AbsurdServer.ErrorCode code)
        {
            Code = code;
        }
        
        public static implicit operator ServerError(JalroLix.AbsurdServer.ErrorCode code) => new ServerError(code);
    }
    
    public class UnhandledError
    {
        public readonly Exception Exception;
            
        public UnhandledError(Exception exception)
        {
            Exception = exception;
        }
    }
}
