/*
 * Starts the service listening for TCP connections on port 8002 on every local address.
 */
using System.Linq;
using System.Net;
using Spike.Network;
using Spike;

namespace RtChat
{
    class Program
    {
        static void Main(string[] args)
        {
             Service.Listen(new TcpBinding(IPAddress.Any,8002));
            
        }
    }
}
