// Stands in for the game's master server, which is not reachable here: a plain HTTP program on
// 127.0.0.1 that answers the pages MasterServerCommunicator asks for, from what hosts told it.
//   mono bin/MasterServer.exe [port] [version]
// Point the game at it with <MasterServer>http://127.0.0.1:port/</MasterServer> in the Game
// element of ../config.xml.
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;

namespace MasterServer
{
	class Program
	{
		class Game
		{
			public string Address, Name, Host, Players, Map, Version;
		}

		/// <summary>
		/// One listed game per caller address; a host reporting again replaces its entry.
		/// </summary>
		static readonly Dictionary<string, Game> games = new Dictionary<string, Game>();
		/// <summary>
		/// What version.txt answers: by default the NetVersion the game posts with its games.
		/// </summary>
		static int version = 2;

		static void Main(string[] args)
		{
			int port = args.Length > 0 ? int.Parse(args[0]) : 8095;
			if (args.Length > 1)
				version = int.Parse(args[1]);

			var listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
			Console.WriteLine("Master server stand-in on http://127.0.0.1:" + port + "/");

			while (true)
			{
				HttpListenerContext ctx = listener.GetContext();
				string answer;
				try
				{
					answer = Answer(ctx.Request);
					ctx.Response.StatusCode = answer == null ? 404 : 200;
				}
				catch (Exception e)
				{
					answer = e.Message;
					ctx.Response.StatusCode = 400;
				}
				Console.WriteLine(ctx.Request.HttpMethod + " " + ctx.Request.Url.AbsolutePath + " -> " + ctx.Response.StatusCode);
				byte[] bytes = Encoding.UTF8.GetBytes(answer ?? "");
				ctx.Response.ContentType = "text/plain";
				ctx.Response.ContentLength64 = bytes.Length;
				ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
				ctx.Response.Close();
			}
		}

		/// <summary>
		/// Answers by the last part of the path, so any base path the game is given works.
		/// </summary>
		static string Answer(HttpListenerRequest req)
		{
			string path = req.Url.AbsolutePath;
			string caller = req.RemoteEndPoint.Address.ToString();
			Dictionary<string, string> form = ReadForm(req);

			switch (path.Substring(path.LastIndexOf('/') + 1))
			{
				case "version.txt":
					return version + "\n";
				case "host_game.php":
					games[caller] = new Game
					{
						Address = caller,
						Name = form["name"],
						Host = form["host"],
						Players = form["players"],
						Map = form["map"],
						Version = form["version"]
					};
					// The game's id is its caller's address, which the lobby shows as the host IP.
					return "s: " + caller;
				case "list_games.php":
					var sb = new StringBuilder("s:\n");
					foreach (Game g in games.Values)
					{
						if (g.Version == form["version"])
							sb.Append(g.Address + "\n" + g.Name + "\n" + g.Host + "\n" + g.Players + "\n" + g.Map + "\n");
					}
					return sb.ToString();
				case "remove_game.php":
					games.Remove(caller);
					return "s:";
			}
			return null;
		}

		/// <summary>
		/// Reads a posted application/x-www-form-urlencoded body.
		/// </summary>
		static Dictionary<string, string> ReadForm(HttpListenerRequest req)
		{
			var form = new Dictionary<string, string>();
			if (!req.HasEntityBody)
				return form;
			string body;
			using (var sr = new System.IO.StreamReader(req.InputStream, Encoding.UTF8))
				body = sr.ReadToEnd();
			foreach (string pair in body.Split('&'))
			{
				int eq = pair.IndexOf('=');
				if (eq > 0)
					form[Decode(pair.Substring(0, eq))] = Decode(pair.Substring(eq + 1));
			}
			return form;
		}

		static string Decode(string s)
		{
			return Uri.UnescapeDataString(s.Replace('+', ' '));
		}
	}
}
