// Stand-in for the game's web service, not the service: answers, on any path, the four methods that
// gameController calls, with its players kept in memory while it runs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json;

public class RankingServer
{
	class Player
	{
		public int id, pontos;
		public string nick, idSocial;
	}

	readonly List<Player> players = new List<Player>();
	readonly HttpListener listener = new HttpListener();

	public RankingServer(string prefix)
	{
		listener.Prefixes.Add(prefix);
		listener.Start();
		Task.Run(() =>
		{
			while (listener.IsListening)
			{
				var context = listener.GetContext();
				var body = Encoding.UTF8.GetBytes(Answer(context.Request));
				context.Response.OutputStream.Write(body);
				context.Response.Close();
			}
		});
	}

	public void Stop() => listener.Close();

	string Answer(HttpListenerRequest request)
	{
		var query = request.QueryString;
		var form = HttpUtility.ParseQueryString(new StreamReader(request.InputStream).ReadToEnd());
		switch (query["method"])
		{
			case "register_nick":
				var player = new Player { id = players.Count + 1, nick = query["nick"] };
				players.Add(player);
				return player.id.ToString();
			case "get_account":
				var account = players.Find(p => p.idSocial != null && p.idSocial == query["id_social"]);
				return account == null ? "false" : JsonConvert.SerializeObject(new { account.pontos, account.id, account.nick });
			case "get_ranking_new":
			case "get_ranking_new_social":
				var me = players.Find(p => p.id.ToString() == query["id"]);
				if (me == null || !int.TryParse(query["pontos"], out var pontos))
					return "erro";
				me.pontos = Math.Max(me.pontos, pontos);
				me.nick = form["nick"] ?? me.nick;
				if (query["method"] == "get_ranking_new_social")
					me.idSocial = form["id_social"];
				return JsonConvert.SerializeObject(players.OrderByDescending(p => p.pontos)
					.Select((p, i) => new { posicao = i + 1, p.id, p.pontos, p.nick, player = p == me }));
			default:
				return "erro";
		}
	}
}
