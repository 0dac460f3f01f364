/*
 * Builds the leaderboard when it wakes. It clears the cached list, uploads the last result (asking
 * for a name first if it has none), downloads the top scores as a bare JSON array, and adds one
 * row per entry in descending score order. The row that matches the player's name and whole-number
 * score is highlighted and gives the rank. If none matches, the server is asked for the rank and
 * an extra highlighted row is added. The list then scrolls to the player's position.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class ScoreListDisplay : MonoBehaviour
{
  public GameObject SingleScoreEntry;
  public GameObject EnterNameWindow;
  public ScrollRect Scrollbar;
  /// <summary>
  /// Zero-based row index of the player's result, used for its label and the scroll position.
  /// </summary>
  private int _rank;

  void Awake()
  {
    StartCoroutine(ScoreListStartup());
  }

  private IEnumerator ScoreListStartup()
  {
    ScoreManager.Instance.ScoreList.Clear();

    yield return GetTopScores();
  }

  private IEnumerator GetTopScores()
  {
    var playerScore = ScoreManager.Instance.LastPlayerScore;
    // A result without a nickname makes the player enter one first.
    if (playerScore?.nickname == null)
    {
      yield return GameManager.instance.OpenSetPlayerNameWindow();
      playerScore.nickname = PlayerManager.Instance.PlayerName;
    }
    // Uploading before fetching lets the new score appear in the fetched list.
    yield return Upload(playerScore);



    using var www = UnityWebRequest.Get("https://leaderboard.example/scorespacejam/get_score_top.php");
    yield return www.SendWebRequest();

    // On failure the list stays empty, so only the player's own row is added below.
    if (www.isNetworkError || www.isHttpError)
    {
      Debug.Log(www.error);
    }
    else
    {
      var scores = JsonHelper.GetJsonArray<ScoreData>(www.downloadHandler.text);
      ScoreManager.Instance.ScoreList.AddRange(scores);
    }


    var orderedScore = from s in ScoreManager.Instance.ScoreList orderby s.score descending select s;

    var scoreDatas = orderedScore.ToArray();

    for (int i = 0; i < scoreDatas.Length; i++)
    {
      var scoreData = scoreDatas[i];
      // Scores match after truncation, so 1234.7 and 1234.2 both count as 1234. Duplicates
      // highlight every matching row and keep the last index as rank.
      var isCurrentResult = scoreData.nickname == playerScore.nickname && (int) scoreData.score == (int) playerScore.score;
      if (isCurrentResult)
      {
        _rank = i;
      }
      AddSingleScoreEntry(i, scoreData, isCurrentResult);
    }


    // If the rank request fails, _rank keeps its earlier value for this row and the scroll.
    if (!ScoreManager.Instance.ScoreList.Any(s => s.nickname == playerScore.nickname && (int) s.score == (int)playerScore.score))
    {
      yield return GetUserRank((int) playerScore.score);
      AddSingleScoreEntry(_rank, playerScore, true);
    }

    LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponent<RectTransform>());

    // Scrolls to the player's share of the list; e.g. rank 5 of 20 gives t 0.25 and scroll 0.75.
    // An empty list counts as one row, so the player's lone row is shown at the top.
    var t = _rank / (float)Math.Max(scoreDatas.Length, 1);
    t = Math.Max(0, Math.Min(t, 1));
    Scrollbar.verticalNormalizedPosition = 1 - t;
  }

  class JsonHelper
  {
    public static T[] GetJsonArray<T>(string json)
    {
      // JsonUtility cannot read a top-level array, so the text is wrapped as the array field of an
      // object.
      Wrapper<T> wrapper = JsonUtility.FromJson<Wrapper<T>>("{ \"array\": " + json + "}");
      return wrapper.array;
    }

    [Serializable]
    private class Wrapper<T>
    {
      public T[] array;
    }
  }

  private void AddSingleScoreEntry(int rank, ScoreData scoreData, bool isCurrentResult)
  {
    var singleEntry = Instantiate(SingleScoreEntry, this.transform);
    var singleScoreEntry = singleEntry.GetComponent<SingelScoreEntry>();
    // Ranks are shown one-based, and the "0" format rounds the score to a whole number.
    singleScoreEntry.Rank.text = (rank + 1).ToString();
    singleScoreEntry.UserName.text = scoreData.nickname;
    singleScoreEntry.Score.text = scoreData.score.ToString("0");
    if (isCurrentResult)
    {
      singleScoreEntry.Background.enabled = true;
    }
  }

  private IEnumerator GetUserRank(int score)
  {
    Dictionary<string, string> form = new Dictionary<string, string>();
    form.Add("score", score.ToString());

    using var www = UnityWebRequest.Post("https://leaderboard.example/scorespacejam/get_rank.php", form);

    yield return www.SendWebRequest();

    if (www.isNetworkError || www.isHttpError)
    {
      Debug.Log(www.error);
    }
    else
    {
      Debug.Log(www.downloadHandler.text);
      // The reply body is parsed as a plain integer and shown plus one as the row's rank.
      _rank = Int32.Parse(www.downloadHandler.text);
    }
  }

  public IEnumerator Upload(ScoreData playerScore)
  {
    Dictionary<string, string> form = new Dictionary<string, string>();
    form.Add("nickname", playerScore.nickname);
    // The float is formatted with the invariant culture, so the decimal separator is always a point.
    form.Add("score", playerScore.score.ToString(CultureInfo.InvariantCulture));

    using var www = UnityWebRequest.Post("https://leaderboard.example/scorespacejam/put_score.php", form);

    yield return www.SendWebRequest();

    if (www.isNetworkError || www.isHttpError)
    {
      Debug.Log(www.error);
    }
    else
    {
      Debug.Log("Form upload complete!");
    }
  }
}
