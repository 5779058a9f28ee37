// Stand-in for the game's server (a test stand-in, not the real service). It listens on 127.0.0.1
// only, on one port that serves both plain HTTP/1.1 (told apart by the request line) and the framed
// game protocol: a 4-character base-36 header (payload length | 2 << 17) followed by the JSON text
// compressed as a zlib stream. It answers from what it is sent and what it keeps.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

namespace GameServerStandIn
{
	public sealed class GameServerOptions
	{
		/// <summary>Port on 127.0.0.1; 0 picks a free one (read it back from GameServer.Port).</summary>
		public int Port = 4001;
		/// <summary>The room opened at start; 0 picks a random four-digit number.</summary>
		public long RoomNumber;
		/// <summary>Folder for players.json; null keeps the players in memory only.</summary>
		public string DataDir;
		/// <summary>When set, hello answers this protocol version instead of echoing the client's.</summary>
		public int? ProtocolVersion;
		/// <summary>Folder holding catalogue.json, store.json and songs/; null finds Catalogue/ beside the program.</summary>
		public string CatalogueDir;
		public int PingSeconds = 30;
		public int RegenSeconds = 120;
		public int RegenCap = 50;
		public int RegenAmount = 5;
		public int StartCoins = 30;
		public int CountdownMs = 2000;
		/// <summary>Where log lines go (one line per message received or sent); null for none.</summary>
		public TextWriter Log = Console.Out;
	}

	/// <summary>Writes and reads the framing of the game protocol (also usable by tests).</summary>
	public static class GameFraming
	{
		private const string Digits = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";

		public static byte[] Frame(string json)
		{
			byte[] payload;
			using (MemoryStream ms = new MemoryStream())
			{
				using (ZLibStream z = new ZLibStream(ms, CompressionLevel.Optimal, true))
				{
					byte[] text = Encoding.UTF8.GetBytes(json);
					z.Write(text, 0, text.Length);
				}
				payload = ms.ToArray();
			}
			if (payload.Length > 0x1FFFF)
			{
				throw new InvalidOperationException("message too big for the 17-bit length: " + payload.Length);
			}
			int value = payload.Length | (2 << 17);
			string header = "";
			do
			{
				header = Digits[value % 36] + header;
				value /= 36;
			}
			while (value > 0);
			byte[] frame = new byte[4 + payload.Length];
			Encoding.ASCII.GetBytes(header.PadLeft(4, '0'), 0, 4, frame, 0);
			Array.Copy(payload, 0, frame, 4, payload.Length);
			return frame;
		}

		/// <summary>
		/// Reads one frame at offset. Returns false while it is incomplete (used = 0); a bad header
		/// throws InvalidDataException. Otherwise used is the frame's size, and json is null when the
		/// payload is not a zlib stream.
		/// </summary>
		public static bool TryRead(byte[] data, int offset, int count, out string json, out int used)
		{
			json = null;
			used = 0;
			if (count < 4)
			{
				return false;
			}
			int value = 0;
			for (int i = 0; i < 4; i++)
			{
				int digit = Digits.IndexOf(char.ToUpperInvariant((char)data[offset + i]));
				if (digit < 0)
				{
					throw new InvalidDataException("bad frame header byte " + data[offset + i]);
				}
				value = value * 36 + digit;
			}
			int length = value & 0x1FFFF;
			if (count < 4 + length)
			{
				return false;
			}
			used = 4 + length;
			try
			{
				using (ZLibStream z = new ZLibStream(new MemoryStream(data, offset + 4, length), CompressionMode.Decompress))
				using (StreamReader r = new StreamReader(z, Encoding.UTF8))
				{
					json = r.ReadToEnd();
				}
			}
			catch (InvalidDataException)
			{
				// A payload that is not a zlib stream: the frame is skipped (json stays null).
			}
			return true;
		}
	}

	public sealed partial class GameServer : IDisposable
	{
		private readonly GameServerOptions _options;
		private readonly object _lock = new object();
		private readonly List<string> _log = new List<string>();
		private readonly List<Session> _sessions = new List<Session>();
		private readonly List<KeyValuePair<long, Action>> _scheduled = new List<KeyValuePair<long, Action>>();
		private readonly Random _random = new Random();
		private TcpListener _listener;
		private Thread _tickThread;
		private volatile bool _running;
		private Catalogue _catalogue;
		private PlayerStore _players;
		private Room _room;
		private int _nextConnectionId;

		/// <summary>Raised for every log line (called on the server's threads).</summary>
		public event Action<string> Logged;

		public GameServer(GameServerOptions options)
		{
			_options = options ?? new GameServerOptions();
			_RegisterHandlers();
		}

		public GameServer(int port = 4001, long roomNumber = 0, string dataDir = null, int? protocolVersion = null)
			: this(new GameServerOptions { Port = port, RoomNumber = roomNumber, DataDir = dataDir, ProtocolVersion = protocolVersion })
		{
		}

		public int Port { get; private set; }

		public string BaseUrl
		{
			get { return "http://127.0.0.1:" + Port + "/"; }
		}

		/// <summary>The open room's number, or 0 when no room is open.</summary>
		public long RoomNumber
		{
			get
			{
				lock (_lock)
				{
					return _room != null && _room.Open ? _room.Number : 0;
				}
			}
		}

		public void Start()
		{
			lock (_lock)
			{
				if (_running)
				{
					return;
				}
				// A restart of the same instance keeps its players, port and room number.
				_catalogue = _catalogue ?? Catalogue.Load(_options.CatalogueDir ?? Catalogue.FindDefaultDir());
				_players = _players ?? new PlayerStore(_options.DataDir);
				_listener = new TcpListener(IPAddress.Loopback, Port != 0 ? Port : _options.Port);
				_listener.Start();
				Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
				_running = true;
				_OpenRoom(_options.RoomNumber > 0 ? _options.RoomNumber : _room?.Number ?? 0);
			}
			Task.Run(_AcceptLoopAsync);
			_tickThread = new Thread(_TickLoop) { IsBackground = true, Name = "GameServer tick" };
			_tickThread.Start();
			Log("listening on 127.0.0.1:" + Port + " (catalogue " + _catalogue.Dir + "), room " + RoomNumber);
		}

		public void Stop()
		{
			if (!_running)
			{
				return;
			}
			_running = false;
			try
			{
				_listener.Stop();
			}
			catch (Exception)
			{
			}
			lock (_lock)
			{
				foreach (Session s in _sessions.ToList())
				{
					_Close(s);
				}
				_sessions.Clear();
				_scheduled.Clear();
				_players.Save();
			}
			_tickThread?.Join(2000);
			Log("stopped");
		}

		public void Dispose()
		{
			Stop();
		}

		#region log

		public string[] GetLog()
		{
			lock (_log)
			{
				return _log.ToArray();
			}
		}

		/// <summary>Waits until a log line (already written or coming) matches; false on timeout.</summary>
		public bool WaitForLog(Func<string, bool> match, int timeoutMs)
		{
			DateTime end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
			int seen = 0;
			while (true)
			{
				string[] lines = GetLog();
				for (; seen < lines.Length; seen++)
				{
					if (match(lines[seen]))
					{
						return true;
					}
				}
				if (DateTime.UtcNow > end)
				{
					return false;
				}
				Thread.Sleep(20);
			}
		}

		private void Log(string text)
		{
			string line = DateTime.Now.ToString("HH:mm:ss.fff") + " " + text.Replace('\n', ' ').Replace('\r', ' ');
			lock (_log)
			{
				_log.Add(line);
				try
				{
					_options.Log?.WriteLine(line);
					_options.Log?.Flush();
				}
				catch (Exception)
				{
				}
			}
			Logged?.Invoke(line);
		}

		#endregion

		#region connections

		private static long NowMs()
		{
			return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
		}

		private async Task _AcceptLoopAsync()
		{
			while (_running)
			{
				TcpClient client;
				try
				{
					client = await _listener.AcceptTcpClientAsync();
				}
				catch (Exception)
				{
					break;
				}
				_ = Task.Run(() => _ServeAsync(client));
			}
		}

		private async Task _ServeAsync(TcpClient client)
		{
			int id = Interlocked.Increment(ref _nextConnectionId);
			try
			{
				client.NoDelay = true;
				NetworkStream stream = client.GetStream();
				byte[] first = new byte[1];
				if (await stream.ReadAsync(first, 0, 1) == 0)
				{
					client.Close();
					return;
				}
				// A request line starts with a method name in capitals; a frame header with a digit.
				if (first[0] >= 'A' && first[0] <= 'Z')
				{
					await _ServeHttpAsync(id, client, stream, first[0]);
				}
				else
				{
					await _ServeGameAsync(id, client, stream, first[0]);
				}
			}
			catch (Exception e)
			{
				Log("connection #" + id + " error: " + e.Message);
			}
			finally
			{
				client.Close();
			}
		}

		private async Task _ServeGameAsync(int id, TcpClient client, NetworkStream stream, byte first)
		{
			stream.WriteTimeout = 5000;
			Session s = new Session { Id = id, Client = client, Stream = stream, LastPingMs = NowMs(), LastPongMs = NowMs() };
			lock (_lock)
			{
				_sessions.Add(s);
			}
			Log("game connection #" + id + " from " + client.Client.RemoteEndPoint);
			byte[] pending = new byte[8192];
			pending[0] = first;
			int pendingLength = 1;
			byte[] buffer = new byte[4096];
			try
			{
				while (_running && !s.Closed)
				{
					int offset = 0;
					string json;
					int used;
					while (GameFraming.TryRead(pending, offset, pendingLength - offset, out json, out used))
					{
						offset += used;
						lock (_lock)
						{
							_HandleMessage(s, json);
						}
					}
					Array.Copy(pending, offset, pending, 0, pendingLength - offset);
					pendingLength -= offset;
					int read = await stream.ReadAsync(buffer, 0, buffer.Length);
					if (read == 0)
					{
						break;
					}
					if (pendingLength + read > pending.Length)
					{
						Array.Resize(ref pending, Math.Max(pending.Length * 2, pendingLength + read));
					}
					Array.Copy(buffer, 0, pending, pendingLength, read);
					pendingLength += read;
				}
			}
			catch (Exception e)
			{
				if (_running && !s.Closed)
				{
					Log("game connection #" + id + " read error: " + e.Message);
				}
			}
			lock (_lock)
			{
				_DropSession(s);
			}
		}

		private void _Send(Session s, JsonObject message)
		{
			if (s == null || s.Closed)
			{
				return;
			}
			string json = message.ToJsonString();
			Log("send #" + s.Id + " " + json);
			try
			{
				byte[] frame = GameFraming.Frame(json);
				lock (s.SendLock)
				{
					s.Stream.Write(frame, 0, frame.Length);
				}
			}
			catch (Exception e)
			{
				Log("send #" + s.Id + " failed: " + e.Message);
				_Close(s);
			}
		}

		private void _Close(Session s)
		{
			s.Closed = true;
			try
			{
				s.Client.Close();
			}
			catch (Exception)
			{
			}
		}

		private void _DropSession(Session s)
		{
			if (!_sessions.Remove(s))
			{
				return;
			}
			_Close(s);
			Log("game connection #" + s.Id + " closed" + (s.Player != null ? " (" + s.Player.Name + ")" : ""));
			Member m = _room?.Members.FirstOrDefault(x => x.Session == s);
			if (m != null)
			{
				_RemoveMember(_room, m, "otherPlayerLeft");
			}
			_players.Save();
		}

		#endregion

		#region timers

		private void _Schedule(int delayMs, Action action)
		{
			_scheduled.Add(new KeyValuePair<long, Action>(NowMs() + delayMs, action));
		}

		private void _TickLoop()
		{
			while (_running)
			{
				Thread.Sleep(100);
				lock (_lock)
				{
					if (!_running)
					{
						break;
					}
					long now = NowMs();
					foreach (KeyValuePair<long, Action> due in _scheduled.Where(x => x.Key <= now).ToList())
					{
						_scheduled.Remove(due);
						try
						{
							due.Value();
						}
						catch (Exception e)
						{
							Log("timer error: " + e);
						}
					}
					foreach (Session s in _sessions.ToList())
					{
						if (now - s.LastPingMs >= _options.PingSeconds * 1000L)
						{
							s.LastPingMs = now;
							_Send(s, new JsonObject { ["func"] = "ping" });
							_SendSync(s);
						}
					}
				}
			}
		}

		private void _SendSync(Session s)
		{
			_Send(s, new JsonObject { ["func"] = "sync", ["sync"] = new JsonObject { ["o"] = NowMs(), ["r"] = 0, ["t"] = 0, ["d"] = 0 } });
		}

		#endregion

		#region public pushes and commands (also used by the console front end)

		/// <summary>Opens a new room (the old one, if any, is closed first); returns its number.</summary>
		public long OpenRoom(long number = 0)
		{
			lock (_lock)
			{
				if (_room != null && _room.Open)
				{
					_CloseRoom();
				}
				return _OpenRoom(number);
			}
		}

		private long _OpenRoom(long number)
		{
			_room = new Room { Number = number > 0 ? number : _random.Next(1000, 10000) };
			Log("room " + _room.Number + " open");
			return _room.Number;
		}

		/// <summary>Closes the room: every phone in it gets roomClosed.</summary>
		public bool CloseRoom()
		{
			lock (_lock)
			{
				return _CloseRoom();
			}
		}

		private bool _CloseRoom()
		{
			if (_room == null || !_room.Open)
			{
				return false;
			}
			foreach (Member m in _room.Phones)
			{
				_Send(m.Session, new JsonObject { ["func"] = "roomClosed" });
			}
			_room.Open = false;
			_room.Members.Clear();
			_room.Playing = false;
			Log("room " + _room.Number + " closed");
			return true;
		}

		/// <summary>Kicks the named player (name or id) or, with no name, the first phone in the room.</summary>
		public bool KickPlayer(string name = null)
		{
			lock (_lock)
			{
				Member m = _FindMember(name) ?? (name == null ? _room?.Phones.FirstOrDefault() : null);
				if (m == null)
				{
					return false;
				}
				if (m.Session != null)
				{
					_Send(m.Session, new JsonObject { ["func"] = "playerKicked", ["roomClosed"] = false, ["isRoomVip"] = false, ["isPlayerVip"] = false });
				}
				_RemoveMember(_room, m, "otherPlayerKicked");
				// A kicked player's next hello must not send it back to the room it was kicked from.
				m.Player.LastScreen = "";
				m.Player.KickedFrom = _room.Number;
				Log("kicked " + m.Player.Name);
				return true;
			}
		}

		/// <summary>
		/// Makes the named player the room's controller. A name that is not in the room adds a guest
		/// of that name first (a made-up player with its own card). No name gives control back to the
		/// first phone. Every phone gets controllerChanged with the new controller's card.
		/// </summary>
		public bool ChangeController(string name = null)
		{
			lock (_lock)
			{
				if (_room == null || !_room.Open)
				{
					return false;
				}
				Member m = string.IsNullOrEmpty(name) ? _room.Phones.FirstOrDefault() : _FindMember(name) ?? _AddGuest(name);
				if (m == null)
				{
					return false;
				}
				_room.Controller = m;
				_SendControllerChanged(_room);
				return true;
			}
		}

		/// <summary>Ends the song being danced now (songEnd from the scores received so far).</summary>
		public bool EndSong()
		{
			lock (_lock)
			{
				if (_room == null || !_room.Playing)
				{
					return false;
				}
				_EndSong(_room, _room.SongNr);
				return true;
			}
		}

		/// <summary>Sets a kept player's coins (offered coins; purchased coins go to 0); a connected phone gets the wallet update.</summary>
		public bool SetCoins(string player, int coins)
		{
			lock (_lock)
			{
				PlayerRecord p = _players?.Find(player);
				if (p == null)
				{
					return false;
				}
				p.OfferedCoins = coins;
				p.PurchasedCoins = 0;
				_players.Save();
				Log("coins of " + p.Name + " set to " + coins);
				foreach (Session s in _sessions.Where(x => x.Player == p).ToList())
				{
					_Send(s, _RegenStatus(p, 0));
				}
				return true;
			}
		}

		/// <summary>Makes the open room VIP or not; its join and other-player messages carry it from then on.</summary>
		public bool SetRoomVip(bool vip)
		{
			lock (_lock)
			{
				if (_room == null || !_room.Open)
				{
					return false;
				}
				_room.Vip = vip;
				Log("room " + _room.Number + (vip ? " is VIP" : " is not VIP"));
				return true;
			}
		}

		/// <summary>A copy of the dancer card the server would send for a kept player (name or id).</summary>
		public JsonObject GetDancerCard(string player)
		{
			lock (_lock)
			{
				PlayerRecord p = _players?.Find(player);
				return p == null ? null : _Card(p, null);
			}
		}

		public string[] PlayersInRoom()
		{
			lock (_lock)
			{
				if (_room == null || !_room.Open)
				{
					return new string[0];
				}
				return _room.Members.Select(m => m.Player.Name + (m == _room.Controller ? " (controller)" : "") + (m.Session == null ? " (guest)" : "")).ToArray();
			}
		}

		/// <summary>Runs one console command and returns what to print.</summary>
		public string RunCommand(string line)
		{
			string[] parts = (line ?? "").Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length == 0)
			{
				return "";
			}
			string arg = parts.Length > 1 ? parts[1].Trim() : null;
			long number;
			switch (parts[0].ToLowerInvariant())
			{
				case "kick":
					return KickPlayer(arg) ? "kicked" : "no such player in the room";
				case "close":
					return CloseRoom() ? "room closed" : "no open room";
				case "open":
					return "room " + OpenRoom(long.TryParse(arg, out number) ? number : 0) + " open";
				case "controller":
					return ChangeController(arg) ? "controller changed" : "no open room or no player";
				case "end":
					return EndSong() ? "song ended" : "no song playing";
				case "coins":
					string[] a = (arg ?? "").Split(' ');
					return a.Length == 2 && int.TryParse(a[1], out int coins) && SetCoins(a[0], coins) ? "coins set" : "usage: coins NAME N";
				case "vip":
					return arg == "on" || arg == "off" ? (SetRoomVip(arg == "on") ? "room VIP " + arg : "no open room") : "usage: vip on|off";
				case "card":
					return GetDancerCard(arg ?? "")?.ToJsonString() ?? "no such player";
				case "room":
					return "room " + RoomNumber + ": " + string.Join(", ", PlayersInRoom());
				case "message":
					string[] message = (arg ?? "").Split(new[] { '|' }, 2);
					return message[0].Trim().Length > 0 ? "message " + AddMessage(message[0].Trim(), message.Length > 1 ? message[1].Trim() : null) + " added" : "usage: message TEXT [| LINK]";
				case "maintenance":
					if (arg == "none")
					{
						ClearMaintenance();
						return "no maintenance planned";
					}
					double[] m = (arg ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries)
						.Select(x => double.TryParse(x, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double v) ? v : double.NaN).ToArray();
					if (m.Length != 3 || m.Any(double.IsNaN))
					{
						return "usage: maintenance START END NOTIFY (minutes from now, negative for the past) | maintenance none";
					}
					SetMaintenance(m[0], m[1], m[2]);
					return "maintenance planned";
				case "help":
					return "commands: kick [NAME] | close | open [N] | controller [NAME] | end | coins NAME N | vip on|off | card NAME | room | message TEXT [| LINK] | maintenance START END NOTIFY | maintenance none | quit";
				default:
					return "unknown command (help lists them)";
			}
		}

		#endregion
	}
}
