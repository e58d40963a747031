// Stands in for the game's REST and websocket servers: the console program. It listens on the loopback
// address from the command line, GAME_SERVER_HOST or 127.0.0.1, and reads commands from standard input:
// "drop <usid>" cuts that player's socket connection, "quit" or the end of input stops it.
using System;

namespace GameServerStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string host = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("GAME_SERVER_HOST");
            if (string.IsNullOrWhiteSpace(host))
            {
                host = "127.0.0.1";
            }
            GameServer server;
            try
            {
                server = GameServer.Start(host.Trim());
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("cannot start on " + host + ": " + e.Message);
                return 1;
            }
            Console.WriteLine("listening on http://" + server.Host + ":" + GameServer.RestPort + "/ and ws://"
                + server.Host + ":" + GameServer.SocketPort + GameServer.SocketPath);
            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                string[] words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                {
                    continue;
                }
                if (words[0] == "quit")
                {
                    break;
                }
                if (words[0] == "drop" && words.Length == 2)
                {
                    Console.WriteLine("dropped " + server.Drop(words[1]) + " connection(s) of " + words[1]);
                }
                else
                {
                    Console.WriteLine("commands: drop <usid>, quit");
                }
            }
            server.Stop();
            Console.WriteLine("stopped");
            return 0;
        }
    }
}
