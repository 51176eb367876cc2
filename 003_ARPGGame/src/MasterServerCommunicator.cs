/*
 * Sends HTTP requests to the master server in the background. Completion callbacks never call the
 * caller directly; they put actions into the responses queue, and Update runs them on whichever
 * thread calls it. Initialize must run before any request or Update, because it creates that
 * queue. Network and parse failures are caught and dropped, and in that case the caller's callback
 * is never invoked.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Collections.Specialized;

using TiltedEngine;
using TiltedEngine.Drawing;
using ARPGGame.Menus;


namespace ARPGGame
{
	static class MasterServerCommunicator
	{
		/// <summary>
		/// The master server's base address; the Game/MasterServer element of the config replaces it.
		/// </summary>
		public static string masterServer = "http://master.example/hwms/";
		
		static ConcurrentQueue<Action> responses;
		
		public static void Initialize()
		{
			responses = new ConcurrentQueue<Action>();
		}
		
		public static void Update()
		{
			Action resp;
			// Update drains every queued response on each call, running them in the order they
			// arrived.
			while (responses.TryDequeue(out resp))
			{
				resp.Invoke();
			}
		}
		
		/// <summary>
		/// The first line of version.txt is parsed as an int and handed back through the queue.
		/// </summary>
		public static void CheckVersion(Action<int> onGotVersion)
		{
			AsyncCallback onDone = (r) =>
			{
				try {
					WebResponse gotResponse = ((WebRequest)r.AsyncState).EndGetResponse(r);
					using (StreamReader sr = new StreamReader(gotResponse.GetResponseStream()))
					{
						string response = sr.ReadLine();
						int lv = int.Parse(response);
						
						responses.Enqueue(() => onGotVersion(lv));
					}
				}
				catch (Exception) { }
			};
			
			Action go = () =>
			{
				try {
					WebRequest req = WebRequest.Create(masterServer + "version.txt");
					req.BeginGetResponse(onDone, req);
				}
				catch (WebException) { }
			};
			go.BeginInvoke(null,null);
		}
		
		/// <summary>
		/// Posts the lobby details as form values. A reply of the form "s: &lt;token&gt;" passes
		/// the token to the callback; for example, "s: 42" gives "42".
		/// </summary>
		public static void ReportLobby(Action<string> onReportedLobby, string gameName, string userName, int numPlrs, string mod)
		{
			Action go = () =>
			{
				try {
					using (WebClient wb = new WebClient())
					{
						NameValueCollection parm = new NameValueCollection();
						parm.Add("name", gameName);
						parm.Add("host", userName);
						parm.Add("players", numPlrs.ToString());
						parm.Add("map", mod);
						parm.Add("version", ResourceContext.NetVersion.ToString());
						
						NameValueCollection col = parm;
						
						byte[] response = wb.UploadValues(masterServer + "host_game.php", "POST", col);

						string res = Encoding.ASCII.GetString(response);
						string[] rSplit = res.Split(' ');
						// Any other reply, or one with fewer than two space-separated parts, is
						// ignored.
						if (rSplit.Length >= 2 && rSplit[0] == "s:")
						{
							responses.Enqueue(() => onReportedLobby(rSplit[1]));
						}
					}
				}
				catch (WebException) { }
			};
			go.BeginInvoke(null, null);
		}
		
		/// <summary>
		/// Sends a request to remove_game.php and closes the response without reading it; the
		/// result is ignored.
		/// </summary>
		public static void CloseServerListing()
		{
			AsyncCallback onDone = (r) =>
			{
				try {
					((WebRequest)r.AsyncState).EndGetResponse(r).Close();
				}
				catch (Exception) { }
			};
			
			Action go = () =>
			{
				try {
					WebRequest req = WebRequest.Create(masterServer + "remove_game.php");
					req.BeginGetResponse(onDone, req);
				}
				catch (WebException) { }
			};
			go.BeginInvoke(null,null);
		}

		/// <summary>
		/// Posts the net version. A first reply line of "s:" is followed by groups of five lines:
		/// IP, name, host, player count and map. Ping starts at -1 for every slot.
		/// </summary>
		public static void FetchGames(Action<IEnumerable<ServerSlot>> onFetchedGames)
		{
			AsyncCallback onDone = (r) =>
			{
				try {
					WebResponse gotResponse = ((WebRequest)r.AsyncState).EndGetResponse(r);
					using (StreamReader sr = new StreamReader(gotResponse.GetResponseStream()))
					{
						string response = sr.ReadLine();
						if (response == "s:")
						{
							List<ServerSlot> slots = new List<ServerSlot>();
							while (!sr.EndOfStream)
							{
								ServerSlot ss = new ServerSlot();
								ss.IP = sr.ReadLine();
								ss.Name = sr.ReadLine();
								ss.Host = sr.ReadLine();
								// A bad player count throws, and the catch below drops the whole
								// list.
								ss.NumPlayers = int.Parse(sr.ReadLine());
								ss.Map = sr.ReadLine();
								ss.Ping = -1;
								slots.Add(ss);
							}
							responses.Enqueue(() => onFetchedGames(slots));
						}
					}
				}
				catch (Exception) { }
			};
			
			Action go = () =>
			{
				try {
					WebRequest req = WebRequest.Create(masterServer + "list_games.php");
					
					req.Method = "POST";
					req.ContentType = "application/x-www-form-urlencoded";
					// The request body is written and closed before BeginGetResponse is called.
					using (StreamWriter sw = new StreamWriter(req.GetRequestStream()))
					{
						sw.Write("version=" + Uri.EscapeDataString(ResourceContext.NetVersion.ToString()));
					}
					
					req.BeginGetResponse(onDone, req);
				}
				catch (WebException) { }
			};
			go.BeginInvoke(null,null);
		}
	}
}
