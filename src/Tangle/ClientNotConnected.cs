/*
 * Empty marker type used as one case of SessionConnectionResult.
 */
using JalroLix.AbsurdServer;


namespace Tangle
{
    public class ClientNotConnected
    {
        public ClientNotConnected()
        {
        }
    }
}
