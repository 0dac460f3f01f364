// Stand-in for the game's leaderboard server, which can't be had here: answers the requests that
// ScoreListDisplay sends, on 127.0.0.1 and the port given on the command line, with the scores kept
// in memory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Web;

public class LeaderboardServer
{
  private const int TopCount = 10;
  private readonly HttpListener listener = new HttpListener();
  private readonly List<(string nickname, int score)> scores = new List<(string, int)>();

  public static void Main(string[] args)
  {
    Start(int.Parse(args[0]));
    Console.WriteLine($"Leaderboard stand-in listening on http://127.0.0.1:{args[0]}/");
    Thread.Sleep(Timeout.Infinite);
  }

  public static LeaderboardServer Start(int port)
  {
    var server = new LeaderboardServer();
    server.listener.Prefixes.Add($"http://127.0.0.1:{port}/");
    server.listener.Start();
    new Thread(server.Serve) { IsBackground = true }.Start();
    return server;
  }

  public void Stop() => listener.Close();

  private void Serve()
  {
    while (listener.IsListening)
    {
      HttpListenerContext context;
      try
      {
        context = listener.GetContext();
      }
      catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException)
      {
        return;
      }
      var form = HttpUtility.ParseQueryString(new StreamReader(context.Request.InputStream).ReadToEnd());
      string answer = null;
      lock (scores)
      {
        switch (context.Request.Url.AbsolutePath)
        {
          // Stores the entry; scores are kept whole, as the game compares them.
          case "/scorespacejam/put_score.php":
            scores.Add((form["nickname"], (int)float.Parse(form["score"], CultureInfo.InvariantCulture)));
            answer = "ok";
            break;
          // The top entries, highest first.
          case "/scorespacejam/get_score_top.php":
            answer = JsonSerializer.Serialize(scores.OrderByDescending(s => s.score).Take(TopCount).Select(s => new { s.nickname, s.score }));
            break;
          // How many stored scores are higher than the one given.
          case "/scorespacejam/get_rank.php":
            var score = float.Parse(form["score"], CultureInfo.InvariantCulture);
            answer = scores.Count(s => s.score > score).ToString();
            break;
        }
      }
      context.Response.StatusCode = answer == null ? 404 : 200;
      var body = Encoding.UTF8.GetBytes(answer ?? "not found");
      context.Response.OutputStream.Write(body);
      context.Response.Close();
    }
  }
}
