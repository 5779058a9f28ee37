// Stand-in for the game's server (a test stand-in, not the real service): the data it keeps.
// Player records (in memory, and in players.json when a data folder is given), the room, the
// connections, and the catalogue of made-up songs and store items read from Catalogue/.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace GameServerStandIn
{
	/// <summary>What the server keeps about one player (its dancer card, wallet and history).</summary>
	public sealed class PlayerRecord
	{
		public string Id;
		public string FirstPartyId = "";
		public string PublicId;
		public string Name = "";
		public int Avatar = 1;
		public string Country = "US";
		public string Lang = "";
		public string Vendor = "Android";
		public int OfferedCoins;
		public int PurchasedCoins;
		public long LastRegenMs;
		public int RegenCoinsGained;
		public List<int> UnlockedAvatars = new List<int>();
		public List<string> UnlockedSongs = new List<string>();
		public List<string> Favorites = new List<string>();
		public List<string> Purchases = new List<string>();
		public Dictionary<string, long> SeenPopup = new Dictionary<string, long>();
		public Dictionary<string, int> Highscores = new Dictionary<string, int>();
		public int Xp;
		public int TotalDances;
		public long ScoreSum;
		public int KcalBurned;
		public int LargestDanceRoom;
		public int DanceStreak;
		public long LastDanceDay;
		public string FtueDatas = "";
		public string LastScreen = "";
		/// <summary>The room the player was kicked from, until it joins again: not suggested for auto-pairing.</summary>
		public long KickedFrom;
		public string DnaData = "";
		public bool GhostOn = true;
		public bool InputFirst;
		public bool IsGuest;

		[System.Text.Json.Serialization.JsonIgnore]
		public int Coins
		{
			get { return OfferedCoins + PurchasedCoins; }
		}
	}

	internal sealed class PlayerStore
	{
		private static readonly JsonSerializerOptions s_json = new JsonSerializerOptions { IncludeFields = true, WriteIndented = true };
		private readonly string _file;
		private readonly Random _random = new Random();
		public readonly List<PlayerRecord> Players = new List<PlayerRecord>();

		public PlayerStore(string dataDir)
		{
			if (string.IsNullOrEmpty(dataDir))
			{
				return;
			}
			Directory.CreateDirectory(dataDir);
			_file = Path.Combine(dataDir, "players.json");
			if (File.Exists(_file))
			{
				Players.AddRange(JsonSerializer.Deserialize<List<PlayerRecord>>(File.ReadAllText(_file), s_json) ?? new List<PlayerRecord>());
			}
		}

		public PlayerRecord Find(string nameOrId)
		{
			return Players.FirstOrDefault(p => p.Id == nameOrId)
				?? Players.FirstOrDefault(p => string.Equals(p.Name, nameOrId, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>By the id the client sends, else by its first-party id, else a new record.</summary>
		public PlayerRecord FindOrCreate(string id, string firstPartyId, Catalogue catalogue, int startCoins, long nowMs)
		{
			PlayerRecord p = string.IsNullOrEmpty(id) ? null : Players.FirstOrDefault(x => x.Id == id);
			if (p == null && !string.IsNullOrEmpty(firstPartyId))
			{
				p = Players.FirstOrDefault(x => x.FirstPartyId == firstPartyId);
			}
			if (p != null)
			{
				return p;
			}
			p = NewRecord(string.IsNullOrEmpty(id) ? NewId(24) : id, catalogue, startCoins, nowMs);
			p.FirstPartyId = firstPartyId ?? "";
			Players.Add(p);
			return p;
		}

		public PlayerRecord NewRecord(string id, Catalogue catalogue, int startCoins, long nowMs)
		{
			PlayerRecord p = new PlayerRecord { Id = id, PublicId = NewId(12), OfferedCoins = startCoins, LastRegenMs = nowMs };
			p.UnlockedAvatars.AddRange(catalogue.StarterAvatars);
			p.Avatar = p.UnlockedAvatars.Count > 0 ? p.UnlockedAvatars[0] : 1;
			return p;
		}

		public string NewId(int length)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < length; i++)
			{
				sb.Append("0123456789abcdef"[_random.Next(16)]);
			}
			return sb.ToString();
		}

		public void Save()
		{
			if (_file == null)
			{
				return;
			}
			string tmp = _file + ".tmp";
			File.WriteAllText(tmp, JsonSerializer.Serialize(Players, s_json));
			File.Move(tmp, _file, true);
		}
	}

	internal sealed class Session
	{
		public int Id;
		public System.Net.Sockets.TcpClient Client;
		public Stream Stream;
		public readonly object SendLock = new object();
		public PlayerRecord Player;
		public string SessionKey = "";
		public long LastPingMs;
		public long LastPongMs;
		public bool Closed;
	}

	/// <summary>A player in the room: a connected phone, or a guest made by a console command.</summary>
	internal sealed class Member
	{
		public Session Session;
		public PlayerRecord Player;
		public string Color;
		public int Coach;
		public int Score;
		public int Moves;
		public List<string> Ratings = new List<string>();
	}

	internal sealed class Room
	{
		public long Number;
		public bool Open = true;
		public readonly List<Member> Members = new List<Member>();
		public Member Controller;
		public string Song = "";
		public string Category = "";
		public bool GhostsDisabled;
		/// <summary>A VIP room (console command vip): any song starts without payment.</summary>
		public bool Vip;
		public int SongNr;
		public bool Playing;
		public SongEntry Current;
		public long SongStartMs;

		public IEnumerable<Member> Phones
		{
			get { return Members.Where(m => m.Session != null).ToList(); }
		}
	}

	internal sealed class SongEntry
	{
		public string Id;
		public string Name;
		public string Artist;
		public int Coaches;
		public long Version;
		public int Avatar;
		public List<string> Credits = new List<string>();
		public string Folder;
		public int LengthMs;
	}

	internal sealed class Catalogue
	{
		/// <summary>A blank 1x1 PNG, served for every cover, avatar and store image.</summary>
		public static readonly byte[] BlankPng = Convert.FromBase64String(
			"iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==");

		private readonly Dictionary<string, byte[]> _bundles = new Dictionary<string, byte[]>();
		public string Dir;
		public long CatalogVersion;
		public int SongsPrice;
		public List<int> Avatars = new List<int>();
		public List<int> StarterAvatars = new List<int>();
		public JsonArray Categories;
		public List<SongEntry> Songs = new List<SongEntry>();
		public string StoreText;
		public JsonObject Store;

		public static string FindDefaultDir()
		{
			List<string> starts = new List<string> { AppContext.BaseDirectory, Path.GetDirectoryName(typeof(Catalogue).Assembly.Location), Directory.GetCurrentDirectory() };
			foreach (string start in starts.Where(s => !string.IsNullOrEmpty(s)))
			{
				for (DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent)
				{
					foreach (string rel in new[] { "Catalogue", "GameServer/Catalogue", "stubs/GameServer/Catalogue" })
					{
						string dir = Path.Combine(d.FullName, rel);
						if (File.Exists(Path.Combine(dir, "catalogue.json")))
						{
							return dir;
						}
					}
				}
			}
			throw new DirectoryNotFoundException("GameServer: no Catalogue folder with catalogue.json found");
		}

		public static Catalogue Load(string dir)
		{
			JsonObject root = JsonNode.Parse(File.ReadAllText(Path.Combine(dir, "catalogue.json"))).AsObject();
			Catalogue c = new Catalogue { Dir = dir };
			c.CatalogVersion = J.Long(root, "catalogVersion", 1);
			c.SongsPrice = (int)J.Long(root, "songsPrice", 10);
			c.Avatars = root["avatars"].AsArray().Select(n => (int)n).ToList();
			c.StarterAvatars = root["starterAvatars"].AsArray().Select(n => (int)n).ToList();
			c.Categories = root["categories"].AsArray();
			foreach (JsonNode n in root["songs"].AsArray())
			{
				SongEntry s = new SongEntry
				{
					Id = J.Str(n, "id"), Name = J.Str(n, "name"), Artist = J.Str(n, "artist"),
					Coaches = (int)J.Long(n, "coaches", 1), Version = J.Long(n, "version", 1), Avatar = (int)J.Long(n, "avatar", 0),
				};
				s.Credits = (n["credits"] as JsonArray)?.Select(x => (string)x).ToList() ?? new List<string>();
				s.Folder = Path.Combine(dir, "songs", s.Id);
				s.LengthMs = 0;
				for (int coach = 0; coach < s.Coaches; coach++)
				{
					foreach (JsonNode move in c.Moves(s, coach))
					{
						s.LengthMs = Math.Max(s.LengthMs, (int)J.Long(move, "time") + (int)J.Long(move, "duration"));
					}
				}
				s.LengthMs += 1500;
				c.Songs.Add(s);
			}
			c.StoreText = File.ReadAllText(Path.Combine(dir, "store.json"));
			c.Store = JsonNode.Parse(c.StoreText).AsObject();
			return c;
		}

		public JsonArray Moves(SongEntry s, int coach)
		{
			string file = Path.Combine(s.Folder, "moves", s.Id + "_moves" + coach + ".json");
			return File.Exists(file) ? JsonNode.Parse(File.ReadAllText(file)).AsArray() : new JsonArray();
		}

		public SongEntry Find(string id)
		{
			return Songs.FirstOrDefault(s => s.Id == id);
		}

		public IEnumerable<JsonNode> CategoriesOf(string songId)
		{
			return Categories.Where(c => c["songs"].AsArray().Any(x => (string)x == songId));
		}

		public bool IsFree(string songId)
		{
			return CategoriesOf(songId).Any(c => J.Bool(c, "freeToPlay"));
		}

		/// <summary>The song's bundle: the plain files of its folder plus blank placeholder images.</summary>
		public byte[] Bundle(SongEntry s)
		{
			lock (_bundles)
			{
				byte[] data;
				if (_bundles.TryGetValue(s.Id, out data))
				{
					return data;
				}
				using (MemoryStream ms = new MemoryStream())
				{
					using (ZipArchive zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
					{
						foreach (string file in Directory.GetFiles(s.Folder, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
						{
							AddEntry(zip, Path.GetRelativePath(s.Folder, file).Replace('\\', '/'), File.ReadAllBytes(file));
						}
						string low = s.Id.ToLowerInvariant();
						AddEntry(zip, low + "_cover.jpg", BlankPng);
						AddEntry(zip, low + "_thumb@2x.jpg", BlankPng);
						for (int k = 1; k <= s.Coaches; k++)
						{
							AddEntry(zip, low + "_coach_" + k + "@2x.png", BlankPng);
						}
					}
					data = ms.ToArray();
				}
				_bundles[s.Id] = data;
				return data;
			}
		}

		private static void AddEntry(ZipArchive zip, string name, byte[] bytes)
		{
			using (Stream e = zip.CreateEntry(name).Open())
			{
				e.Write(bytes, 0, bytes.Length);
			}
		}

		public IEnumerable<JsonObject> Trades(string store)
		{
			return (Store[store] as JsonArray ?? new JsonArray()).Select(n => n.AsObject());
		}

		public IEnumerable<JsonObject> ActivePromos(DateTime now)
		{
			return Trades("promos").Where(p => InWindow(p, now));
		}

		public static bool InWindow(JsonNode n, DateTime now)
		{
			DateTime start, end;
			return DateTime.TryParse(J.Str(n, "start_date"), CultureInfo.InvariantCulture, DateTimeStyles.None, out start)
				&& DateTime.TryParse(J.Str(n, "end_date"), CultureInfo.InvariantCulture, DateTimeStyles.None, out end)
				&& now >= start && now <= end;
		}
	}

	/// <summary>Small readers over System.Text.Json.Nodes that accept numbers sent as text.</summary>
	internal static class J
	{
		public static string Str(JsonNode o, string key)
		{
			JsonNode n = o is JsonObject obj && obj.TryGetPropertyValue(key, out JsonNode v) ? v : null;
			if (n == null)
			{
				return null;
			}
			if (n is JsonValue value && value.TryGetValue(out string s))
			{
				return s;
			}
			return n.ToJsonString();
		}

		public static long Long(JsonNode o, string key, long def = 0)
		{
			JsonValue n = (o is JsonObject obj && obj.TryGetPropertyValue(key, out JsonNode v) ? v : null) as JsonValue;
			if (n == null)
			{
				return def;
			}
			long l;
			double d;
			string s;
			bool b;
			if (n.TryGetValue(out l))
			{
				return l;
			}
			if (n.TryGetValue(out d))
			{
				return (long)d;
			}
			if (n.TryGetValue(out s) && long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out l))
			{
				return l;
			}
			if (n.TryGetValue(out b))
			{
				return b ? 1 : 0;
			}
			return def;
		}

		public static bool Bool(JsonNode o, string key, bool def = false)
		{
			JsonValue n = (o is JsonObject obj && obj.TryGetPropertyValue(key, out JsonNode v) ? v : null) as JsonValue;
			bool b;
			string s;
			if (n != null && n.TryGetValue(out b))
			{
				return b;
			}
			if (n != null && n.TryGetValue(out s))
			{
				return s == "true" || s == "1";
			}
			return n == null ? def : Long(o, key) != 0;
		}

		public static JsonArray Array<T>(IEnumerable<T> items)
		{
			JsonArray a = new JsonArray();
			foreach (T item in items)
			{
				a.Add(JsonValue.Create(item));
			}
			return a;
		}
	}
}
