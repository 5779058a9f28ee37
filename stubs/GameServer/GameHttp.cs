// Stand-in for the game's server (a test stand-in, not the real service): the few HTTP services
// the client calls, on the same port as the game protocol. A minimal HTTP/1.1 handler (request
// line, headers, Content-Length body; answers with Content-Length and Connection: close).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace GameServerStandIn
{
	public sealed partial class GameServer
	{
		private sealed class HttpReply
		{
			public int Status = 200;
			public string ContentType = "application/json";
			public byte[] Body = new byte[0];
		}

		private async Task _ServeHttpAsync(int id, TcpClient client, NetworkStream stream, byte first)
		{
			MemoryStream head = new MemoryStream();
			head.WriteByte(first);
			byte[] buffer = new byte[4096];
			int end;
			while ((end = _HeaderEnd(head)) < 0)
			{
				int read = await stream.ReadAsync(buffer, 0, buffer.Length);
				if (read == 0 || head.Length > 65536)
				{
					return;
				}
				head.Write(buffer, 0, read);
			}
			byte[] all = head.ToArray();
			string[] lines = Encoding.ASCII.GetString(all, 0, end).Split(new[] { "\r\n" }, StringSplitOptions.None);
			string[] requestLine = lines[0].Split(' ');
			string method = requestLine[0];
			string target = requestLine.Length > 1 ? requestLine[1] : "/";
			int contentLength = 0;
			foreach (string line in lines.Skip(1))
			{
				int colon = line.IndexOf(':');
				if (colon > 0 && line.Substring(0, colon).Trim().Equals("Content-Length", StringComparison.OrdinalIgnoreCase))
				{
					int.TryParse(line.Substring(colon + 1).Trim(), out contentLength);
				}
			}
			int have = all.Length - (end + 4);
			while (have < contentLength)
			{
				int read = await stream.ReadAsync(buffer, 0, Math.Min(buffer.Length, contentLength - have));
				if (read == 0)
				{
					break;
				}
				have += read;
			}

			HttpReply reply;
			lock (_lock)
			{
				reply = _HttpAnswer(method, target);
			}
			bool withBody = method != "HEAD" && reply.Status != 204;
			string header = "HTTP/1.1 " + reply.Status + " " + _Reason(reply.Status) + "\r\n"
				+ "Content-Type: " + reply.ContentType + "\r\n"
				+ "Content-Length: " + (reply.Status == 204 ? 0 : reply.Body.Length) + "\r\n"
				+ (method == "OPTIONS" ? "Allow: GET, HEAD, OPTIONS\r\n" : "")
				+ "Connection: close\r\n\r\n";
			byte[] headerBytes = Encoding.ASCII.GetBytes(header);
			await stream.WriteAsync(headerBytes, 0, headerBytes.Length);
			if (withBody)
			{
				await stream.WriteAsync(reply.Body, 0, reply.Body.Length);
			}
			await stream.FlushAsync();
			Log("http #" + id + " " + method + " " + target + " -> " + reply.Status + " (" + reply.Body.Length + " bytes)");
		}

		private static int _HeaderEnd(MemoryStream ms)
		{
			byte[] b = ms.GetBuffer();
			for (int i = 0; i + 3 < ms.Length; i++)
			{
				if (b[i] == '\r' && b[i + 1] == '\n' && b[i + 2] == '\r' && b[i + 3] == '\n')
				{
					return i;
				}
			}
			return -1;
		}

		private static string _Reason(int status)
		{
			switch (status)
			{
				case 200: return "OK";
				case 204: return "No Content";
				case 404: return "Not Found";
				case 405: return "Method Not Allowed";
				default: return "Status";
			}
		}

		private HttpReply _HttpAnswer(string method, string target)
		{
			if (method == "OPTIONS")
			{
				return new HttpReply { Status = 204, ContentType = "text/plain" };
			}
			if (method != "GET" && method != "HEAD")
			{
				return _Text(405, "only GET and HEAD are served here");
			}
			int q = target.IndexOf('?');
			string path = Uri.UnescapeDataString(q >= 0 ? target.Substring(0, q) : target).TrimStart('/');
			Dictionary<string, string> query = _Query(q >= 0 ? target.Substring(q + 1) : "");
			string[] parts = path.Split('/');

			if (path == "songs/published")
			{
				return _Json(_SongList().ToJsonString());
			}
			if (parts.Length >= 3 && parts[0] == "songs")
			{
				SongEntry e = _catalogue.Find(parts[1]);
				string rest = string.Join("/", parts.Skip(2));
				// A song without its folder has no bundle: refused (404), as a missing file would be.
				if (e != null && rest == "bundle.zip" && Directory.Exists(e.Folder))
				{
					return new HttpReply { ContentType = "application/zip", Body = _catalogue.Bundle(e) };
				}
				if (e != null && rest == "assets/app/" + e.Id.ToLowerInvariant() + "_cover.jpg")
				{
					return new HttpReply { ContentType = "image/png", Body = Catalogue.BlankPng };
				}
				if (e != null && rest == "preview.mp4")
				{
					return new HttpReply { ContentType = "video/mp4", Body = Encoding.ASCII.GetBytes("stand-in preview video of " + e.Id + " (no real video)") };
				}
			}
			if (path == "avatars")
			{
				JsonObject index = new JsonObject();
				foreach (int a in _catalogue.Avatars)
				{
					index[a.ToString()] = BaseUrl + "avatars/" + a + ".png";
				}
				return _Json(index.ToJsonString());
			}
			if (parts.Length == 2 && parts[0] == "avatars" && _catalogue.Avatars.Any(a => parts[1] == a + ".png"))
			{
				return new HttpReply { ContentType = "image/png", Body = Catalogue.BlankPng };
			}
			if (path == "store/v2" || path == "store/v2/")
			{
				return _Json(_catalogue.StoreText.Replace("{base}", BaseUrl));
			}
			if (parts.Length == 3 && parts[0] == "store" && parts[1] == "images" && parts[2].EndsWith(".png"))
			{
				return new HttpReply { ContentType = "image/png", Body = Catalogue.BlankPng };
			}
			if (path == "partners/user_purchases.php")
			{
				string device;
				PlayerRecord p = query.TryGetValue("deviceid", out device) ? _players.Find(device) : null;
				return _Json(new JsonObject { ["packs"] = J.Array(p?.Purchases ?? new List<string>()) }.ToJsonString());
			}
			return _PlatformPage(path, query) ?? _Text(404, "not found: /" + path);
		}

		/// <summary>The song list as SongData reads it (SongInfo fields; catIds left for the client to fill).</summary>
		private JsonArray _SongList()
		{
			JsonArray list = new JsonArray();
			foreach (SongEntry e in _catalogue.Songs)
			{
				list.Add(new JsonObject
				{
					["id"] = e.Id, ["duration"] = (e.LengthMs + 999) / 1000, ["artist"] = e.Artist,
					["avatars"] = J.Array(e.Avatar > 0 ? new[] { e.Avatar } : new int[0]),
					["credits"] = J.Array(e.Credits), ["coaches"] = e.Coaches, ["version"] = e.Version,
					["name"] = e.Name, ["base"] = BaseUrl + "songs/" + e.Id, ["app_avatars"] = "",
					["catIds"] = new JsonArray(),
				});
			}
			return list;
		}

		private static Dictionary<string, string> _Query(string query)
		{
			Dictionary<string, string> d = new Dictionary<string, string>();
			foreach (string pair in query.Split('&').Where(x => x.Length > 0))
			{
				int eq = pair.IndexOf('=');
				d[Uri.UnescapeDataString(eq >= 0 ? pair.Substring(0, eq) : pair)] = eq >= 0 ? Uri.UnescapeDataString(pair.Substring(eq + 1)) : "";
			}
			return d;
		}

		private static HttpReply _Json(string json)
		{
			return new HttpReply { Body = Encoding.UTF8.GetBytes(json) };
		}

		private static HttpReply _Text(int status, string text)
		{
			return new HttpReply { Status = status, ContentType = "text/plain", Body = Encoding.UTF8.GetBytes(text) };
		}
	}
}
