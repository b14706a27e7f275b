// The chat server stand-in (stubs/ChatServer): reads its port and data file from appsettings.json
// beside it (`--port N` and `--data PATH` override them) and serves on 127.0.0.1 until stopped.
using System;
using System.IO;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace ChatServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string dir = AppContext.BaseDirectory;
            JObject settings = JObject.Parse(File.ReadAllText(Path.Combine(dir, "appsettings.json")));
            int port = (int)settings["Port"];
            string dataFile = (string)settings["DataFile"];
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--port")
                {
                    port = int.Parse(args[i + 1]);
                }
                else if (args[i] == "--data")
                {
                    dataFile = args[i + 1];
                }
            }
            Server server = new Server(ChatStore.Load(Path.Combine(dir, dataFile)));
            new TalkHandlers(server);
            server.Start(port);
            Console.WriteLine("Chat server stand-in listening on 127.0.0.1:{0}.", server.Port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
