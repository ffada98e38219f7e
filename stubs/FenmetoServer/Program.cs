// Starts the Fenmeto server replacement until the process is ended.
using System;
using System.IO;
using System.Threading;

namespace FenmetoServer
{
    public static class Program
    {
        public static void Main()
        {
            new Server(Path.Combine(AppContext.BaseDirectory, "wlclient.properties")).Start();
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
