// Starts the stand-in for the vendor's server and the WeChat API (StubServer.cs).
// Arguments, both optional: the address to answer at (default http://127.0.0.1:5080/) and the
// path of the data file (default data.json beside this program).
using System;
using System.IO;
using System.Threading;

namespace ServerStub
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var prefix = "http://127.0.0.1:5080/";
            var path = Path.Combine(AppContext.BaseDirectory, "data.json");
            foreach (var arg in args)
            {
                if (arg.StartsWith("http"))
                {
                    prefix = arg.EndsWith("/") ? arg : arg + "/";
                }
                else
                {
                    path = arg;
                }
            }
            new StubServer(prefix, StubData.Load(path)).Start();
            Console.WriteLine("Stand-in listening at " + prefix + " with the accounts of " + path);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
