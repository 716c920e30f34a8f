// Starts the stand-in back end (not the real ReShare server) until the process is stopped.
// Arguments, each optional: API URL, OpenURL listener URL, tenant, user, password, data file.
using System;
using System.Threading;

namespace RalbeTec.Reshare.Stubs
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string Arg(int index, string fallback) => args.Length > index ? args[index] : fallback;

            var server = new ReshareServer(Arg(0, "http://localhost:9130/"), Arg(1, "http://localhost:9131/"),
                Arg(2, "diku"), Arg(3, "admin"), Arg(4, "admin"), Arg(5, "data.json"));
            server.Start();
            Console.WriteLine($"Okapi API: {server.ApiUrl}");
            Console.WriteLine($"OpenURL listener: {server.OpenUrlListenerUrl}");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
