// Stand-in for the game's server (a test stand-in, not the real service): the platform services.
// The in-game messages (server popups) it keeps, each with a blank image served under images/, the
// web links the hello answer hands out ("locId:url" routes) and the plain pages behind them, and the
// game's web page that the tablet second screen shows (the root page), and the online services'
// maintenance entities (the planned maintenance the client asks for).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;

namespace GameServerStandIn
{
	public sealed partial class GameServer
	{
		// Localization ids of the link names (src/Resources/Localization).
		private const int FaqLocId = 3300;
		private const int SupportLocId = 3301;

		private readonly List<JsonObject> _messages = new List<JsonObject>();
		private JsonObject _maintenance;

		/// <summary>
		/// Plans the maintenance the online services report: its start, end and the time players are
		/// told of it, in minutes from now (negative for the past). Replaces the one planned before.
		/// </summary>
		public void SetMaintenance(double startMinutes, double endMinutes, double notifyMinutes)
		{
			lock (_lock)
			{
				long now = NowMs();
				_maintenance = new JsonObject
				{
					["type"] = "full", ["startTime"] = now + (long)(startMinutes * 60000),
					["endTime"] = now + (long)(endMinutes * 60000), ["notifyPlayersTime"] = now + (long)(notifyMinutes * 60000),
				};
				Log("maintenance planned: " + _maintenance.ToJsonString());
			}
		}

		/// <summary>No maintenance planned any more.</summary>
		public void ClearMaintenance()
		{
			lock (_lock)
			{
				_maintenance = null;
				Log("maintenance cleared");
			}
		}

		/// <summary>
		/// Adds an in-game message sent to every client that asks for them from now on; link is its
		/// deep link (may be null). Returns the message's id.
		/// </summary>
		public string AddMessage(string text, string link = null, int weight = 0)
		{
			lock (_lock)
			{
				string id = "msg" + (_messages.Count + 1);
				_messages.Add(new JsonObject
				{
					["id"] = id, ["name"] = "message " + (_messages.Count + 1), ["weight"] = weight, ["deepLink"] = link,
					["messageType"] = "popup", ["text"] = text, ["forced"] = false,
					["images"] = new JsonArray(new JsonObject { ["width"] = 1, ["height"] = 1, ["publicUrl"] = BaseUrl + "images/" + id + ".png" }),
				});
				Log("message " + id + " added: " + text + (link != null ? " (link " + link + ")" : ""));
				return id;
			}
		}

		private void _OnGetInGameMessages(Session s, JsonObject m)
		{
			JsonArray data = new JsonArray();
			string type = J.Str(m, "messageType");
			foreach (JsonObject message in _messages.Where(x => type == null || J.Str(x, "messageType") == type))
			{
				data.Add(message.DeepClone());
			}
			_Send(s, new JsonObject { ["func"] = "getInGameMessages", ["data"] = data });
		}

		/// <summary>
		/// The links of the settings: ConnectionManager._ComputeWebViewLinks keeps one slot less than
		/// the routes it is sent (the support route is kept aside) and puts each kind of link in its
		/// own slot; the FAQ takes the first one.
		/// </summary>
		private JsonArray _Routes()
		{
			return J.Array(new[] { FaqLocId + ":" + BaseUrl + "help/faq", SupportLocId + ":" + BaseUrl + "help/csts" });
		}

		/// <summary>The images of the messages, the help pages and the game's web page; null for any other path.</summary>
		private HttpReply _PlatformPage(string path, Dictionary<string, string> query)
		{
			string[] parts = path.TrimEnd('/').Split('/');
			if (parts.Length == 2 && parts[0] == "images" && _messages.Any(x => parts[1] == J.Str(x, "id") + ".png"))
			{
				return new HttpReply { ContentType = "image/png", Body = Catalogue.BlankPng };
			}
			if (parts.Length == 4 && parts[0] == "v2" && parts[1] == "spaces" && parts[3] == "entities")
			{
				JsonArray entities = new JsonArray();
				if (_maintenance != null)
				{
					entities.Add(new JsonObject
					{
						["entityId"] = "maintenance", ["spaceId"] = parts[2], ["type"] = "maintenance", ["name"] = "maintenance",
						["obj"] = new JsonObject { ["maintenances"] = new JsonArray(_maintenance.DeepClone()) },
						["lastModified"] = DateTime.UtcNow.ToString("o"), ["revision"] = 1,
					});
				}
				return _Json(new JsonObject { ["entities"] = entities }.ToJsonString());
			}
			if (parts[0] == "help")
			{
				string topic = parts.Length > 1 ? parts[1] : "help";
				return _Page(topic, "Test stand-in of the game's server: no real " + topic + " page here."
					+ (query.Count > 0 ? " Asked with " + string.Join(", ", query.Select(q => q.Key + "=" + q.Value)) + "." : ""));
			}
			if (path.Length == 0)
			{
				string lang;
				return _Page("second screen", "The game's web page for a tablet (stand-in), room " + RoomNumber
					+ (query.TryGetValue("lang", out lang) ? ", language " + lang : "") + ".");
			}
			return null;
		}

		private static HttpReply _Page(string title, string text)
		{
			return new HttpReply { ContentType = "text/html", Body = Encoding.UTF8.GetBytes("<html><body><h1>" + title + "</h1><p>" + text + "</p></body></html>") };
		}
	}
}
