// Stand-in for the game's server (a test stand-in, not the real service): the console front end.
// Options set the port, room, data folder and protocol version; standard input takes the commands
// that push room events. It stops on "quit" only: a closed standard input keeps it running.
using System;
using System.Threading;

namespace GameServerStandIn
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			GameServerOptions options = new GameServerOptions();
			try
			{
				for (int i = 0; i < args.Length; i++)
				{
					string value = i + 1 < args.Length ? args[i + 1] : null;
					switch (args[i])
					{
						case "--port": options.Port = int.Parse(value); i++; break;
						case "--room": options.RoomNumber = long.Parse(value); i++; break;
						case "--data": options.DataDir = value; i++; break;
						case "--protocol-version": options.ProtocolVersion = int.Parse(value); i++; break;
						case "--catalogue": options.CatalogueDir = value; i++; break;
						case "--ping-seconds": options.PingSeconds = int.Parse(value); i++; break;
						case "--regen-seconds": options.RegenSeconds = int.Parse(value); i++; break;
						case "--coins": options.StartCoins = int.Parse(value); i++; break;
						case "--help":
						case "-h":
							Console.WriteLine("GameServer (test stand-in for the game's server, 127.0.0.1 only)\n"
								+ "options: --port N (default 4001, 0 = any free port) --room N --data DIR --protocol-version N\n"
								+ "         --catalogue DIR --ping-seconds N (30) --regen-seconds N (120) --coins N (30, new players)\n"
								+ "stdin:   kick [NAME] | close | open [N] | controller [NAME] | end | coins NAME N | card NAME | room\n"
								+ "         vip on|off (the room is VIP: any song starts unpaid; sent with joins and leaves)\n"
								+ "         message TEXT [| LINK] (an in-game message, with its deep link) | help | quit\n"
								+ "         maintenance START END NOTIFY (the planned maintenance, minutes from now; negative: past) | maintenance none");
							return 0;
						default:
							throw new ArgumentException("unknown option " + args[i]);
					}
				}
			}
			catch (Exception e) when (e is FormatException || e is ArgumentException)
			{
				Console.Error.WriteLine("GameServer: " + e.Message + " (--help lists the options)");
				return 2;
			}

			GameServer server = new GameServer(options);
			server.Start();
			Console.WriteLine("GameServer stand-in listening on 127.0.0.1:" + server.Port);
			Console.WriteLine("room " + server.RoomNumber);
			ManualResetEvent quit = new ManualResetEvent(false);
			Console.CancelKeyPress += (sender, e) => { e.Cancel = true; quit.Set(); };
			AppDomain.CurrentDomain.ProcessExit += (sender, e) => server.Stop();
			Thread input = new Thread(() =>
			{
				string line;
				while ((line = Console.ReadLine()) != null)
				{
					if (line.Trim() == "quit")
					{
						quit.Set();
						return;
					}
					string answer = server.RunCommand(line);
					if (answer.Length > 0)
					{
						Console.WriteLine(answer);
					}
				}
				// End of input (e.g. started with </dev/null): keep serving until quit or a signal.
			}) { IsBackground = true };
			input.Start();
			quit.WaitOne();
			server.Stop();
			return 0;
		}
	}
}
