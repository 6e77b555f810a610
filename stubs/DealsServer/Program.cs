// Stand-in for the app's servers: starts the deals server on 127.0.0.1, on the port of the
// setting DEALS_PORT (8642 when unset).
using System;

namespace DealsServer
{
    public static class Program
    {
        public static void Main()
        {
            int port = int.Parse(Environment.GetEnvironmentVariable("DEALS_PORT") ?? "8642");
            using (Server server = Server.Start(port))
            {
                Console.WriteLine("Deals server on 127.0.0.1:" + server.Port + "; start the app with http_proxy=http://127.0.0.1:" + server.Port);
                server.WaitForShutdown();
            }
        }
    }
}
