// Stand-in for the Unity engine, which can't run here: web requests over HttpClient, and scene loads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
  /// <summary>
  /// Sends for real; when LEADERBOARD_URL is set, its scheme, host and port replace the request's.
  /// </summary>
  public class UnityWebRequest : IDisposable
  {
    private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
    private HttpRequestMessage request;
    public bool isNetworkError { get; private set; }
    public bool isHttpError { get; private set; }
    public string error { get; private set; }
    public DownloadHandler downloadHandler { get; } = new DownloadHandler();

    public static UnityWebRequest Get(string uri) => new UnityWebRequest { request = new HttpRequestMessage(HttpMethod.Get, Address(uri)) };

    public static UnityWebRequest Post(string uri, Dictionary<string, string> formFields) =>
      new UnityWebRequest { request = new HttpRequestMessage(HttpMethod.Post, Address(uri)) { Content = new FormUrlEncodedContent(formFields) } };

    private static string Address(string uri)
    {
      var server = Environment.GetEnvironmentVariable("LEADERBOARD_URL");
      return server == null ? uri : server.TrimEnd('/') + new Uri(uri).PathAndQuery;
    }

    /// <summary>
    /// The request is done when this returns, so the coroutine resumes in the next frame.
    /// </summary>
    public UnityWebRequestAsyncOperation SendWebRequest()
    {
      try
      {
        using var response = client.Send(request);
        downloadHandler.text = new StreamReader(response.Content.ReadAsStream()).ReadToEnd();
        isHttpError = (int)response.StatusCode >= 400;
        error = isHttpError ? $"HTTP/1.1 {(int)response.StatusCode} {response.ReasonPhrase}" : null;
      }
      catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException)
      {
        isNetworkError = true;
        error = e.Message;
      }
      return new UnityWebRequestAsyncOperation();
    }

    public void Dispose() => request.Dispose();
  }

  public class DownloadHandler
  {
    public string text { get; internal set; }
  }

  public class UnityWebRequestAsyncOperation { }
}

namespace UnityEngine.SceneManagement
{
  public static class SceneManager
  {
    /// <summary>
    /// The scene is loaded at the end of the frame.
    /// </summary>
    public static void LoadScene(int sceneBuildIndex) => Engine.pendingScene = sceneBuildIndex;
  }
}
