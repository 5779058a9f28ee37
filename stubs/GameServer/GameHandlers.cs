// Stand-in for the game's server (a test stand-in, not the real service): the answers to each
// "func" of the game protocol, built from what the client sends and what the server keeps. Field
// names follow the classes the client reads them into (src/WelsaRix/NetworkManager.cs, SongData.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServerStandIn
{
	public sealed partial class GameServer
	{
		private delegate void Handler(Session s, JsonObject m);

		private const int XpPerLevel = 1000;
		private const int MaxLevel = 50;
		private static readonly string[] s_colors = { "blue", "red", "yellow", "green", "purple", "orange" };
		private static readonly HashSet<string> s_quiet = new HashSet<string> { "hello", "pong", "sync", "keepalive" };
		private readonly Dictionary<string, Handler> _handlers = new Dictionary<string, Handler>();

		private void _RegisterHandlers()
		{
			// connection and dancer card
			_handlers["hello"] = _OnHello;
			_handlers["pong"] = (s, m) => s.LastPongMs = NowMs();
			_handlers["keepalive"] = (s, m) => { };
			_handlers["sync"] = (s, m) => Log("sync #" + s.Id + " round trip " + (NowMs() - J.Long(m, "o")) + " ms");
			_handlers["getDancerCard"] = (s, m) => _SendCard(s);
			_handlers["updateDancercard"] = _OnUpdateDancercard;
			_handlers["updateDancerCard"] = _OnUpdateDancercard;
			_handlers["authenticate"] = (s, m) => s.Player.Vendor = J.Str(m, "vendor") ?? s.Player.Vendor;
			_handlers["popupDisplayedOnClient"] = (s, m) => s.Player.SeenPopup[J.Str(m, "popupName") ?? ""] = NowMs();
			_handlers["updateDnaData"] = (s, m) => s.Player.DnaData = J.Str(m, "dnaData") ?? "";
			_handlers["setCountry"] = (s, m) => s.Player.Country = J.Str(m, "country") ?? s.Player.Country;
			_handlers["registerDeviceToHouston"] = (s, m) => _Send(s, new JsonObject { ["func"] = "registeredDeviceToHouston" });
			_handlers["getInGameMessages"] = _OnGetInGameMessages;
			_handlers["adViewed"] = (s, m) => { };
			_handlers["notifyData"] = (s, m) => { };
			// rooms
			// The room is not suggested to a player kicked from it, until it joins again.
			_handlers["registerForAutoPairing"] = (s, m) => _Send(s, new JsonObject { ["func"] = "suggestedRoom", ["room"] = s.Player.KickedFrom == RoomNumber ? 0 : RoomNumber });
			_handlers["checkRoomController"] = _OnCheckRoomController;
			_handlers["joinRoom"] = _OnJoinRoom;
			_handlers["leaveRoom"] = _OnLeaveRoom;
			// songs
			_handlers["getSongsPrice"] = (s, m) => _Send(s, new JsonObject { ["func"] = "getSongsPrice", ["songsPrice"] = _catalogue.SongsPrice });
			_handlers["getCategories"] = (s, m) => _Send(s, new JsonObject { ["func"] = "getCategories", ["data"] = _catalogue.Categories.DeepClone() });
			_handlers["navRest"] = _OnNavRest;
			_handlers["getPreviewVideo"] = _OnGetPreviewVideo;
			_handlers["addSongToFavorites"] = (s, m) => _Favorite(s.Player, J.Str(m, "song"), true);
			_handlers["removeSongFromFavorites"] = (s, m) => _Favorite(s.Player, J.Str(m, "song"), false);
			// dance
			_handlers["selectSong"] = _OnSelectSong;
			_handlers["deselectSong"] = _OnDeselectSong;
			_handlers["selectCoach"] = _OnSelectCoach;
			_handlers["discardGhosts"] = _OnDiscardGhosts;
			_handlers["songLaunch"] = _OnSongLaunch;
			_handlers["virtualPayPerPlayPurchase"] = _OnPayPerPlay;
			_handlers["playerScoredPhone"] = _OnPlayerScored;
			_handlers["playerEndScore"] = _OnPlayerEndScore;
			_handlers["navContinue"] = _OnNavContinue;
			_handlers["songSelection"] = _OnSongSelection;
			_handlers["stopSong"] = _OnStopSong;
			// shop
			_handlers["getPromos"] = _OnGetPromos;
			_handlers["getAllPromos"] = _OnGetAllPromos;
			_handlers["virtualPurchase"] = _OnVirtualPurchase;
			_handlers["updateCoinRegenStatus"] = _OnUpdateCoinRegenStatus;
			_handlers["googleValidatePurchase"] = (s, m) => _PurchaseInvalid(s, m, J.Str(m, "productId"));
			_handlers["appleValidatePurchase"] = (s, m) => _PurchaseInvalid(s, m, J.Str(m, "productIdentifier"));
		}

		private void _HandleMessage(Session s, string json)
		{
			if (json == null)
			{
				Log("recv #" + s.Id + " frame whose payload is not a zlib stream: skipped");
				return;
			}
			Log("recv #" + s.Id + " " + json);
			JsonObject m;
			try
			{
				m = JsonNode.Parse(json) as JsonObject;
			}
			catch (Exception e)
			{
				Log("recv #" + s.Id + " not JSON: " + e.Message);
				return;
			}
			string func = J.Str(m, "func");
			Handler handler;
			if (func == null || !_handlers.TryGetValue(func, out handler))
			{
				Log("no handler for [" + func + "]");
				return;
			}
			if (s.Player == null && !s_quiet.Contains(func))
			{
				Log(func + " before hello: ignored");
				return;
			}
			try
			{
				handler(s, m);
			}
			catch (Exception e)
			{
				Log("handler " + func + " error: " + e);
			}
			if (!s_quiet.Contains(func) || func == "hello")
			{
				_players.Save();
			}
		}

		#region dancer card and wallet

		private void _OnHello(Session s, JsonObject m)
		{
			PlayerRecord p = _players.FindOrCreate(J.Str(m, "text"), J.Str(m, "firstPartyId"), _catalogue, _options.StartCoins, NowMs());
			p.Lang = J.Str(m, "lang") ?? p.Lang;
			s.Player = p;
			s.SessionKey = _players.NewId(16);
			int version = _options.ProtocolVersion ?? (int)J.Long(m, "protocolVersion");
			_Send(s, new JsonObject
			{
				["func"] = "hello", ["serverTime"] = (double)NowMs(), ["dancercard"] = _Card(p, s),
				["imageMessagesURL"] = BaseUrl + "images/", ["creditsURL"] = BaseUrl + "help",
				["licensesURL"] = BaseUrl + "help", ["tier"] = "tier1", ["geoLocation"] = "", ["ip"] = "127.0.0.1",
				["lang"] = p.Lang, ["debug"] = false,
				["scoringParams"] = new JsonObject { ["scalingEnabled"] = true, ["clampingEnabled"] = true, ["clampValue"] = 3, ["thdScaling"] = 1, ["slidingWindowsLength"] = 75, ["autoAdjust"] = true },
				["protocolVersion"] = version, ["cdn"] = BaseUrl, ["chromecastAppID"] = "STANDIN0",
				["songsToFilter"] = new JsonArray(), ["api"] = BaseUrl, ["unlockableSongsAvailable"] = false,
				["_id"] = p.Id,
				["routes"] = _Routes(),
			});
			_SendSync(s);
		}

		private void _SendCard(Session s)
		{
			_Send(s, new JsonObject
			{
				["func"] = "getDancerCard", ["dancercard"] = _Card(s.Player, s),
				["compensationInfo"] = new JsonObject { ["execution"] = 0, ["notEligible"] = 1 },
			});
		}

		private void _OnUpdateDancercard(Session s, JsonObject m)
		{
			PlayerRecord p = s.Player;
			string name = J.Str(m, "pName");
			if (!string.IsNullOrWhiteSpace(name))
			{
				p.Name = name.Trim();
			}
			long avatar = J.Long(m, "avatar", -1);
			if (avatar >= 0 && p.UnlockedAvatars.Contains((int)avatar))
			{
				p.Avatar = (int)avatar;
			}
			else if (avatar >= 0)
			{
				Log("avatar " + avatar + " is not unlocked for " + p.Name + ": kept " + p.Avatar);
			}
			string country = J.Str(m, "country");
			if (!string.IsNullOrWhiteSpace(country))
			{
				p.Country = country.Trim();
			}
			if (m.ContainsKey("ftueDatas"))
			{
				p.FtueDatas = J.Str(m, "ftueDatas") ?? "";
			}
			_SendCard(s);
			// The room's phones show the host's card: tell them when the host changes it.
			Member me = _MemberOf(s);
			if (me != null && me == _room.Controller)
			{
				_SendControllerChanged(_room);
			}
		}

		private JsonObject _Card(PlayerRecord p, Session s)
		{
			int gained;
			_ApplyRegen(p, out gained);
			int level = _Level(p.Xp);
			JsonArray highscores = new JsonArray();
			foreach (KeyValuePair<string, int> h in p.Highscores)
			{
				// A song's level is its stars (2000 points each); completed is the way through it to the next.
				int songLevel = Math.Min(5, h.Value / 2000);
				highscores.Add(new JsonObject { ["score"] = h.Value, ["song"] = h.Key, ["level"] = songLevel, ["prevXPLevel"] = 0, ["nextXPLevel"] = 0, ["completed"] = songLevel >= 5 ? 1.0 : h.Value % 2000 / 2000.0, ["xp"] = h.Value / 10 });
			}
			JsonObject seen = new JsonObject();
			foreach (KeyValuePair<string, long> kv in p.SeenPopup)
			{
				seen[kv.Key] = kv.Value;
			}
			return new JsonObject
			{
				["publicID"] = p.PublicId, ["session"] = s?.SessionKey ?? "", ["pName"] = p.Name, ["avatar"] = p.Avatar,
				["averageScore"] = p.TotalDances == 0 ? 0 : (int)(p.ScoreSum / p.TotalDances),
				["largestDanceRoom"] = p.LargestDanceRoom, ["totalDances"] = p.TotalDances,
				["danceStreak"] = p.DanceStreak, ["kcalBurned"] = p.KcalBurned,
				["challengesStats"] = new JsonObject { ["victories"] = 0, ["defeats"] = 0 },
				["country"] = p.Country, ["globalLevel"] = level, ["highscores"] = highscores,
				["friends"] = new JsonArray(), ["unlockedSongs"] = J.Array(p.UnlockedSongs),
				["unlockedAvatars"] = J.Array(p.UnlockedAvatars), ["favorites"] = J.Array(p.Favorites),
				["canUseCoins"] = true, ["_id"] = p.Id,
				["xpInfo"] = new JsonObject { ["globalXP"] = p.Xp, ["preXPlevel"] = (level - 1) * XpPerLevel, ["nextXPlevel"] = level * XpPerLevel, ["completed"] = _Completed(p.Xp) },
				["seenPopup"] = seen, ["expiration"] = 0.0, ["renewalDate"] = 0, ["isPlayerVip"] = false,
				["challenges"] = new JsonObject { ["active"] = new JsonArray(), ["completed"] = new JsonArray(), ["totalRecieved"] = 0 },
				["payedForGame"] = false, ["wallet"] = _Wallet(p), ["ftueDatas"] = p.FtueDatas ?? "",
				["lastScreen"] = p.LastScreen ?? "", ["satellite"] = "", ["lang"] = p.Lang ?? "", ["vendor"] = p.Vendor,
				["paysForRoom"] = 0,
				["connectedFrom"] = new JsonObject { ["EU"] = 0 },
				["nextRegenInMillisecond"] = _NextRegenMs(p), ["regenCoinsGained"] = p.RegenCoinsGained,
				["autoCompensate"] = false,
				["coinRegen"] = new JsonObject
				{
					["regenCoinsCap"] = _options.RegenCap, ["regenTickFrequency"] = _options.RegenSeconds * 1000L,
					["regenTickAmount"] = _options.RegenAmount, ["nextRegenInMillisecond"] = _NextRegenMs(p),
				},
				["nbAdFreePlay"] = 0, ["dnaData"] = p.DnaData ?? "", ["ghostOn"] = p.GhostOn,
				["inputFirst"] = p.InputFirst,
			};
		}

		private static int _Level(int xp)
		{
			return Math.Min(MaxLevel, 1 + xp / XpPerLevel);
		}

		private static double _Completed(int xp)
		{
			return _Level(xp) >= MaxLevel ? 1.0 : (xp % XpPerLevel) / (double)XpPerLevel;
		}

		private static JsonObject _Wallet(PlayerRecord p)
		{
			return new JsonObject { ["balance"] = p.Coins, ["offeredBalance"] = p.OfferedCoins, ["purchasedBalance"] = p.PurchasedCoins };
		}

		/// <summary>Coin regeneration kept by time: RegenAmount coins per RegenSeconds, up to RegenCap.</summary>
		private void _ApplyRegen(PlayerRecord p, out int gained)
		{
			long now = NowMs();
			long tick = _options.RegenSeconds * 1000L;
			gained = 0;
			if (p.IsGuest || p.Coins >= _options.RegenCap)
			{
				p.LastRegenMs = now;
				return;
			}
			long ticks = (now - p.LastRegenMs) / tick;
			if (ticks <= 0)
			{
				return;
			}
			gained = (int)Math.Min(ticks * _options.RegenAmount, _options.RegenCap - p.Coins);
			p.OfferedCoins += gained;
			p.RegenCoinsGained += gained;
			p.LastRegenMs = p.Coins >= _options.RegenCap ? now : p.LastRegenMs + ticks * tick;
		}

		/// <summary>Time to the next regeneration; 0 when none is pending (a guest, or the wallet at the cap).</summary>
		private int _NextRegenMs(PlayerRecord p)
		{
			if (p.IsGuest || p.Coins >= _options.RegenCap)
			{
				return 0;
			}
			return (int)Math.Max(0, _options.RegenSeconds * 1000L - (NowMs() - p.LastRegenMs));
		}

		private bool _Spend(PlayerRecord p, int price, out int spentOffered, out int spentPurchased)
		{
			int gained;
			_ApplyRegen(p, out gained);
			spentOffered = 0;
			spentPurchased = 0;
			if (p.Coins < price)
			{
				return false;
			}
			spentOffered = Math.Min(price, p.OfferedCoins);
			spentPurchased = price - spentOffered;
			p.OfferedCoins -= spentOffered;
			p.PurchasedCoins -= spentPurchased;
			return true;
		}

		private void _OnUpdateCoinRegenStatus(Session s, JsonObject m)
		{
			int gained;
			_ApplyRegen(s.Player, out gained);
			_Send(s, _RegenStatus(s.Player, gained));
		}

		/// <summary>The wallet update of a regeneration tick (also sent when the console sets a wallet).</summary>
		private JsonObject _RegenStatus(PlayerRecord p, int gained)
		{
			return new JsonObject
			{
				["func"] = "updateCoinRegenStatus", ["wallet"] = _Wallet(p), ["amount"] = gained,
				["nextRegenInMillisecond"] = _NextRegenMs(p), ["updated"] = gained > 0,
			};
		}

		#endregion

		#region rooms

		private Member _MemberOf(Session s)
		{
			return _room != null && _room.Open ? _room.Members.FirstOrDefault(m => m.Session == s) : null;
		}

		private Member _FindMember(string nameOrId)
		{
			if (_room == null || !_room.Open || string.IsNullOrEmpty(nameOrId))
			{
				return null;
			}
			return _room.Members.FirstOrDefault(m => m.Player.Id == nameOrId || string.Equals(m.Player.Name, nameOrId, StringComparison.OrdinalIgnoreCase));
		}

		private string _FreeColor(Room room)
		{
			return s_colors.FirstOrDefault(c => room.Members.All(m => m.Color != c)) ?? s_colors[room.Members.Count % s_colors.Length];
		}

		private void _OnCheckRoomController(Session s, JsonObject m)
		{
			long room = J.Long(m, "roomID");
			if (_room != null && _room.Open && room == _room.Number)
			{
				_Send(s, new JsonObject { ["func"] = "roomController", ["catalogVersion"] = _catalogue.CatalogVersion, ["__intid"] = s.Player.Id });
			}
			else
			{
				_Send(s, new JsonObject { ["func"] = "roomController", ["err"] = "roomNotFound", ["__intid"] = s.Player.Id });
			}
		}

		private void _OnJoinRoom(Session s, JsonObject m)
		{
			// A join without roomID (the quick join form) goes to the open room.
			long number = m.ContainsKey("roomID") ? J.Long(m, "roomID") : RoomNumber;
			if (_room == null || !_room.Open || number != _room.Number)
			{
				_Send(s, new JsonObject { ["func"] = "joinRoom", ["err"] = "roomNotFound" });
				return;
			}
			PlayerRecord p = s.Player;
			if (string.IsNullOrWhiteSpace(p.Name) && !string.IsNullOrWhiteSpace(J.Str(m, "pName")))
			{
				p.Name = J.Str(m, "pName").Trim();
			}
			Member me = _room.Members.FirstOrDefault(x => x.Player == p);
			bool isNew = me == null;
			if (isNew)
			{
				me = new Member { Player = p, Color = _FreeColor(_room) };
				_room.Members.Add(me);
			}
			me.Session = s;
			if (_room.Controller == null || !_room.Members.Contains(_room.Controller))
			{
				_room.Controller = me;
			}
			p.LastScreen = "screen-" + _room.Number;
			p.KickedFrom = 0;
			p.LargestDanceRoom = Math.Max(p.LargestDanceRoom, _room.Members.Count);
			_Send(s, _PlayerJoined(_room, me));
			if (isNew)
			{
				foreach (Member other in _room.Phones.Where(x => x != me))
				{
					_Send(other.Session, new JsonObject { ["func"] = "otherPlayerJoined", ["isRoomVip"] = _room.Vip, ["otherPlayerVip"] = false });
				}
			}
		}

		private JsonObject _PlayerJoined(Room room, Member me)
		{
			PlayerRecord c = room.Controller.Player;
			return new JsonObject
			{
				["func"] = "playerJoined", ["inProgress"] = room.Playing, ["roomID"] = room.Number,
				["trialMode"] = false, ["controller"] = c.PublicId, ["controllerName"] = c.Name,
				["controllerAvatar"] = c.Avatar, ["controllerGlobalLevel"] = _Level(c.Xp),
				["controllerCountry"] = c.Country, ["isController"] = room.Controller == me, ["song"] = room.Song,
				["isPlayingAd"] = false, ["isPlayingTutorial"] = false, ["lastScreen"] = me.Player.LastScreen,
				["isRoomVip"] = room.Vip, ["isPlayerVip"] = false, ["numberOfPlayersInRoom"] = room.Members.Count,
				["secondScreenInfo"] = new JsonObject
				{
					["browser"] = new JsonObject { ["name"] = "StandInBrowser", ["version"] = 1, ["major"] = 1 },
					["engine"] = new JsonObject { ["name"] = "StandInEngine", ["version"] = 1 },
					["os"] = new JsonObject { ["name"] = "StandInScreenOS", ["version"] = 1 },
					["device"] = new JsonObject { ["model"] = "StandInScreen" },
					["cpu"] = new JsonObject { ["architecture"] = "x64" },
				},
			};
		}

		private void _OnLeaveRoom(Session s, JsonObject m)
		{
			Member me = _MemberOf(s);
			if (me != null)
			{
				_RemoveMember(_room, me, "otherPlayerLeft");
			}
		}

		private void _RemoveMember(Room room, Member m, string tellOthers)
		{
			room.Members.Remove(m);
			foreach (Member other in room.Phones)
			{
				_Send(other.Session, new JsonObject { ["func"] = tellOthers, ["isRoomVip"] = room.Vip, ["otherPlayerVip"] = false });
			}
			if (!room.Phones.Any())
			{
				room.Playing = false;
			}
			if (room.Controller == m)
			{
				// Control passes to a phone; with none left, the next phone to join takes it.
				room.Controller = room.Phones.FirstOrDefault();
				if (room.Controller != null)
				{
					_SendControllerChanged(room);
				}
			}
		}

		private void _SendControllerChanged(Room room)
		{
			PlayerRecord c = room.Controller.Player;
			foreach (Member m in room.Phones)
			{
				_Send(m.Session, new JsonObject
				{
					["func"] = "controllerChanged",
					["newController"] = new JsonObject { ["name"] = c.Name, ["avatar"] = c.Avatar, ["country"] = c.Country, ["globalLevel"] = _Level(c.Xp) },
					["isController"] = m == room.Controller,
				});
			}
		}

		private Member _AddGuest(string name)
		{
			PlayerRecord g = _players.NewRecord("guest-" + _players.NewId(8), _catalogue, 0, NowMs());
			g.IsGuest = true;
			g.Name = name;
			g.Avatar = _catalogue.Avatars[name.Sum(ch => ch) % _catalogue.Avatars.Count];
			g.Country = "CA";
			g.Xp = 3 * XpPerLevel + 500;
			Member m = new Member { Player = g, Color = _FreeColor(_room) };
			_room.Members.Add(m);
			foreach (Member other in _room.Phones)
			{
				_Send(other.Session, new JsonObject { ["func"] = "otherPlayerJoined", ["isRoomVip"] = _room.Vip, ["otherPlayerVip"] = false });
			}
			Log("guest " + name + " joined room " + _room.Number);
			return m;
		}

		/// <summary>The phones of the sender's room, or just the sender when it is in no room.</summary>
		private IEnumerable<Session> _Audience(Session s)
		{
			return _MemberOf(s) != null ? _room.Phones.Select(m => m.Session).ToList() : new List<Session> { s };
		}

		#endregion

		#region songs

		private void _OnNavRest(Session s, JsonObject m)
		{
			// A screen can't rest on no song: a list shown before any song is chosen is not relayed.
			if (string.IsNullOrEmpty(J.Str(m, "song"))) { return; }
			foreach (Session to in _Audience(s))
			{
				_Send(to, new JsonObject { ["func"] = "navRest", ["song"] = J.Str(m, "song"), ["category"] = J.Str(m, "category"), ["sender"] = J.Str(m, "sender") ?? "app" });
			}
		}

		private void _OnGetPreviewVideo(Session s, JsonObject m)
		{
			SongEntry e = _catalogue.Find(J.Str(m, "song"));
			if (e == null)
			{
				Log("preview asked for unknown song " + J.Str(m, "song"));
				return;
			}
			_Send(s, new JsonObject { ["func"] = "previewVideo", ["url"] = BaseUrl + "songs/" + e.Id + "/preview.mp4", ["cookie"] = "", ["song"] = e.Id });
		}

		// No answer is sent: the client's favoritesUpdated handler reads the message as a bare
		// string (ConnectionManager._OnFavoritesUpdates), which throws on a JSON object.
		private void _Favorite(PlayerRecord p, string song, bool add)
		{
			if (!add)
			{
				p.Favorites.Remove(song);
			}
			else if (_catalogue.Find(song) == null)
			{
				Log("favourite: unknown song " + song);
			}
			else if (!p.Favorites.Contains(song))
			{
				p.Favorites.Add(song);
			}
		}

		#endregion

		#region dance

		private Member _RoomMember(Session s, string func)
		{
			Member me = _MemberOf(s);
			if (me == null)
			{
				Log(func + " from a player in no room: ignored");
			}
			return me;
		}

		private void _OnSelectSong(Session s, JsonObject m)
		{
			Member me = _RoomMember(s, "selectSong");
			SongEntry e = _catalogue.Find(J.Str(m, "song"));
			if (me == null || e == null)
			{
				return;
			}
			_room.Song = e.Id;
			foreach (Member to in _room.Phones)
			{
				bool unlocked = _catalogue.IsFree(e.Id) || to.Player.UnlockedSongs.Contains(e.Id);
				_Send(to.Session, new JsonObject { ["func"] = "songSelected", ["song"] = e.Id, ["sender"] = s.Player.Name, ["songUnlocked"] = unlocked });
			}
		}

		private void _OnDeselectSong(Session s, JsonObject m)
		{
			if (_RoomMember(s, "deselectSong") == null)
			{
				return;
			}
			_room.Song = "";
			foreach (Member to in _room.Phones)
			{
				_Send(to.Session, new JsonObject { ["func"] = "songDeselected" });
			}
		}

		// Each phone picks its own coach, and the client sets its coach from coachSelected without
		// looking at the player, so only the sender is told.
		private void _OnSelectCoach(Session s, JsonObject m)
		{
			Member me = _RoomMember(s, "selectCoach");
			if (me == null)
			{
				return;
			}
			SongEntry e = _catalogue.Find(_room.Song);
			me.Coach = (int)Math.Max(0, Math.Min(J.Long(m, "coach"), (e?.Coaches ?? 1) - 1));
			_Send(s, new JsonObject { ["func"] = "coachSelected", ["coach"] = me.Coach, ["player"] = s.Player.Name });
		}

		private void _OnDiscardGhosts(Session s, JsonObject m)
		{
			bool disabled = J.Bool(m, "ghostsDisabled");
			s.Player.GhostOn = !disabled;
			if (_MemberOf(s) != null)
			{
				_room.GhostsDisabled = disabled;
			}
		}

		private void _OnSongLaunch(Session s, JsonObject m)
		{
			Member me = _RoomMember(s, "songLaunch");
			SongEntry e = _catalogue.Find(J.Str(m, "song"));
			if (me == null || e == null)
			{
				Log("songLaunch refused: " + (me == null ? "no room" : "unknown song"));
			}
			else if (me != _room.Controller)
			{
				Log("songLaunch refused: " + s.Player.Name + " is not the room's controller");
			}
			else if (!_catalogue.IsFree(e.Id) && !s.Player.UnlockedSongs.Contains(e.Id) && !_room.Vip)
			{
				Log("songLaunch refused: " + e.Id + " is not free and was not paid (virtualPayPerPlayPurchase) in a room that is not VIP");
			}
			else
			{
				_LaunchSong(_room, e);
			}
		}

		private void _OnPayPerPlay(Session s, JsonObject m)
		{
			PlayerRecord p = s.Player;
			SongEntry e = _catalogue.Find(J.Str(m, "trade"));
			int spentOffered = 0;
			int spentPurchased = 0;
			string err = e == null ? "unknownSong" : _Spend(p, _catalogue.SongsPrice, out spentOffered, out spentPurchased) ? null : "notEnoughCoins";
			JsonObject reply = new JsonObject
			{
				["func"] = "virtualPayPerPlayPurchase", ["trade"] = J.Str(m, "trade"), ["balance"] = p.Coins,
				["spentOffered"] = spentOffered, ["spentPurchased"] = spentPurchased, ["unlockedAvatars"] = J.Array(p.UnlockedAvatars),
			};
			if (err != null)
			{
				reply["err"] = err;
			}
			_Send(s, reply);
			Member me = _MemberOf(s);
			// The paid launch: the client sends no songLaunch after paying.
			if (err == null && me != null && me == _room.Controller)
			{
				_LaunchSong(_room, e);
			}
		}

		private void _LaunchSong(Room room, SongEntry e)
		{
			room.SongNr++;
			int nr = room.SongNr;
			room.Song = e.Id;
			room.Current = e;
			room.Playing = true;
			foreach (Member m in room.Members)
			{
				m.Score = 0;
				m.Moves = 0;
				m.Ratings.Clear();
			}
			foreach (Member m in room.Phones)
			{
				_Send(m.Session, new JsonObject { ["func"] = "countdownStarted", ["song"] = e.Id, ["songNr"] = nr, ["countdown"] = _options.CountdownMs });
			}
			_Schedule(_options.CountdownMs, () => _StartSong(room, e, nr));
		}

		private void _StartSong(Room room, SongEntry e, int nr)
		{
			if (room != _room || !room.Playing || room.SongNr != nr)
			{
				return;
			}
			long now = NowMs();
			room.SongStartMs = now;
			foreach (Member m in room.Phones)
			{
				_Send(m.Session, new JsonObject
				{
					["func"] = "songStart", ["songStart"] = now, ["songName"] = e.Id, ["songNr"] = nr,
					["coachNbr"] = Math.Min(m.Coach, e.Coaches - 1), ["videoDelay"] = 0, ["reportScore"] = true,
					["inRoomCounter"] = room.Members.Count, ["racetrackColor"] = m.Color, ["scoreWhenLeftRoom"] = 0,
					["serverTimeWhenSongStarted"] = now,
				});
			}
			_Schedule(e.LengthMs, () => _EndSong(room, nr));
		}

		private void _OnPlayerScored(Session s, JsonObject m)
		{
			Member me = _RoomMember(s, "playerScoredPhone");
			if (me == null || !_room.Playing || J.Long(m, "songNr", _room.SongNr) != _room.SongNr)
			{
				Log("playerScoredPhone outside the running song: ignored");
				return;
			}
			me.Score = (int)J.Long(m, "totalScore");
			me.Moves++;
			me.Ratings.Add(J.Str(m, "rating") ?? "");
		}

		private void _EndSong(Room room, int nr)
		{
			if (room != _room || !room.Playing || room.SongNr != nr)
			{
				return;
			}
			room.Playing = false;
			SongEntry e = room.Current;
			List<Member> dancers = room.Phones.OrderByDescending(m => m.Score).ToList();
			long day = NowMs() / 86400000L;
			for (int i = 0; i < dancers.Count; i++)
			{
				Member m = dancers[i];
				PlayerRecord p = m.Player;
				int score = Math.Max(0, m.Score);
				int rank = dancers.Count(x => x.Score > m.Score) + 1;
				int xpBefore = p.Xp;
				int levelBefore = _Level(xpBefore);
				int gain = score / 10;
				p.Xp += gain;
				int level = _Level(p.Xp);
				p.TotalDances++;
				p.ScoreSum += score;
				p.DanceStreak = p.LastDanceDay == day ? Math.Max(1, p.DanceStreak) : p.LastDanceDay == day - 1 ? p.DanceStreak + 1 : 1;
				p.LastDanceDay = day;
				p.LargestDanceRoom = Math.Max(p.LargestDanceRoom, room.Members.Count);
				int best;
				if (!p.Highscores.TryGetValue(e.Id, out best) || score > best)
				{
					p.Highscores[e.Id] = score;
				}
				JsonArray rewards = new JsonArray();
				int stars = Math.Min(5, score / 2000);
				if (stars >= 3 && e.Avatar > 0 && !p.UnlockedAvatars.Contains(e.Avatar))
				{
					p.UnlockedAvatars.Add(e.Avatar);
					rewards.Add(new JsonObject { ["reason"] = "starsGained", ["type"] = "avatar", ["value"] = e.Avatar, ["songLevel"] = stars });
				}
				JsonObject xp = new JsonObject
				{
					["reason"] = "score",
					["start"] = new JsonObject { ["level"] = levelBefore, ["xp"] = xpBefore, ["startBracket"] = (levelBefore - 1) * XpPerLevel, ["endBracket"] = levelBefore * XpPerLevel },
					["end"] = new JsonObject { ["level"] = level, ["xp"] = p.Xp, ["startBracket"] = (level - 1) * XpPerLevel, ["endBracket"] = level * XpPerLevel },
					["xpGain"] = gain,
				};
				_Send(m.Session, new JsonObject
				{
					["func"] = "songEnd", ["scoreIndex"] = rank,
					["xpDetails"] = new JsonObject
					{
						["levelStartBracket"] = (level - 1) * XpPerLevel, ["levelEndBracket"] = level * XpPerLevel,
						["completed"] = _Completed(p.Xp), ["globalLevel"] = level,
						["globalLevelGain"] = level - levelBefore,
						["panels"] = new JsonObject { ["score"] = new JsonObject { ["scaledScore"] = score, ["rank"] = rank, ["nbPlayers"] = dancers.Count, ["xp"] = new JsonArray(xp) } },
						["rewards"] = rewards, ["maxLevel"] = MaxLevel, ["__intid"] = p.Id,
					},
				});
				Log("song " + e.Id + " #" + nr + " ended for " + p.Name + ": score " + score + " from " + m.Moves + " moves (" + string.Join(",", m.Ratings) + ")");
			}
			_players.Save();
		}

		private void _OnPlayerEndScore(Session s, JsonObject m)
		{
			PlayerRecord p = s.Player;
			p.KcalBurned += (int)Math.Max(0, J.Long(m, "kcalBurned"));
			int total = (int)J.Long(m, "totalScore");
			string song = _room?.Current?.Id;
			int best;
			if (song != null && (!p.Highscores.TryGetValue(song, out best) || total > best))
			{
				p.Highscores[song] = total;
			}
		}

		private void _OnNavContinue(Session s, JsonObject m)
		{
			foreach (Session to in _Audience(s))
			{
				_Send(to, new JsonObject { ["func"] = "navRest", ["song"] = J.Str(m, "song"), ["category"] = J.Str(m, "category"), ["sender"] = "screen" });
			}
		}

		private void _OnSongSelection(Session s, JsonObject m)
		{
			if (_MemberOf(s) != null)
			{
				_room.Song = "";
				Log("room " + _room.Number + " back to the song choice");
			}
		}

		private void _OnStopSong(Session s, JsonObject m)
		{
			Member me = _RoomMember(s, "stopSong");
			if (me == null || !_room.Playing)
			{
				Log("stopSong with no song playing: ignored");
				return;
			}
			_room.Playing = false;
			foreach (Member to in _room.Phones)
			{
				_Send(to.Session, new JsonObject { ["func"] = "songAborted", ["song"] = _room.Current.Id });
			}
		}

		#endregion

		#region shop

		private void _OnGetPromos(Session s, JsonObject m)
		{
			JsonObject promo = _catalogue.ActivePromos(DateTime.Now).FirstOrDefault();
			JsonObject reply = new JsonObject { ["func"] = "getPromos" };
			if (promo != null)
			{
				reply["data"] = new JsonObject { ["promo_id"] = J.Long(promo, "promo_id") };
			}
			_Send(s, reply);
		}

		private void _OnGetAllPromos(Session s, JsonObject m)
		{
			JsonArray data = new JsonArray();
			foreach (JsonObject promo in _catalogue.ActivePromos(DateTime.Now))
			{
				data.Add(new JsonObject { ["promo_id"] = J.Long(promo, "promo_id") });
			}
			_Send(s, new JsonObject { ["func"] = "getAllPromos", ["data"] = data });
		}

		/// <summary>A coin trade of the store (secondaryStore): price from its "for" items less any active rebate.</summary>
		private void _OnVirtualPurchase(Session s, JsonObject m)
		{
			PlayerRecord p = s.Player;
			long tradeId = J.Long(m, "trade", -1);
			JsonObject trade = _catalogue.Trades("secondaryStore").FirstOrDefault(t => J.Long(t, "trade_id") == tradeId);
			string err = null;
			int spentOffered = 0;
			int spentPurchased = 0;
			List<int> avatars = new List<int>();
			int coins = 0;
			if (trade == null)
			{
				err = _catalogue.Trades("primaryStore").Any(t => J.Long(t, "trade_id") == tradeId) ? "notACoinTrade" : "unknownTrade";
			}
			else
			{
				double price = J.Long(trade["for"]?["items"]?[0], "amount");
				double rebate = _catalogue.ActivePromos(DateTime.Now)
					.Where(pr => (pr["trade_ids"] as JsonArray)?.Any(x => (long)x == tradeId) == true)
					.Select(pr => double.TryParse(J.Str(pr, "rebate"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double r) ? r : 0)
					.DefaultIfEmpty(0).Max();
				int cost = (int)Math.Ceiling(price - price * rebate / 100);
				foreach (JsonNode pack in trade["get"]?["items"] as JsonArray ?? new JsonArray())
				{
					JsonObject item = (_catalogue.Store["items"] as JsonArray)?.FirstOrDefault(i => J.Long(i, "item_id") == J.Long(pack, "item_id"))?.AsObject();
					string type = (item?["params"] as JsonArray)?.FirstOrDefault(x => J.Str(x, "key") == "type") is JsonNode t ? J.Str(t, "value") : null;
					string title = J.Str(item, "title") ?? "";
					int avatar;
					if (type == "avatar" && int.TryParse(title.Substring(title.IndexOf('_') + 1), out avatar))
					{
						avatars.Add(avatar);
					}
					else if (type == "coin")
					{
						coins += (int)J.Long(pack, "amount");
					}
				}
				if (coins == 0 && avatars.All(a => p.UnlockedAvatars.Contains(a)))
				{
					err = "alreadyOwned";
				}
				else if (!_Spend(p, cost, out spentOffered, out spentPurchased))
				{
					err = "notEnoughCoins";
				}
				else
				{
					p.UnlockedAvatars.AddRange(avatars.Where(a => !p.UnlockedAvatars.Contains(a)));
					p.OfferedCoins += coins;
				}
			}
			JsonObject reply = new JsonObject
			{
				["func"] = "virtualPurchase", ["trade"] = tradeId, ["balance"] = p.Coins, ["spentOffered"] = spentOffered,
				["spentPurchased"] = spentPurchased, ["unlockedAvatars"] = J.Array(p.UnlockedAvatars),
			};
			if (err != null)
			{
				reply["err"] = err;
			}
			_Send(s, reply);
		}

		// No real store exists here, so no receipt can be verified: every purchase is invalid.
		private void _PurchaseInvalid(Session s, JsonObject m, string product)
		{
			_Send(s, new JsonObject
			{
				["func"] = "purchaseInvalid", ["product"] = product ?? "", ["err"] = "purchaseNotVerified",
				["status"] = J.Str(m, "status") ?? "buy", ["__intid"] = s.Player.Id,
			});
		}

		#endregion
	}
}
