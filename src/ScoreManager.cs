using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the running score, the last finished score and the fetched leaderboard across scene loads.
/// </summary>
public class ScoreManager : MonoBehaviour
{
  private static ScoreManager _instance;

  /// <summary>
  /// Created on first use on its own GameObject, which survives scene loads.
  /// </summary>
  public static ScoreManager Instance
  {
    get
    {
      if (_instance == null)
      {
        var scoreManagerObject = new GameObject(nameof(ScoreManager));
        DontDestroyOnLoad(scoreManagerObject);
        _instance = scoreManagerObject.AddComponent<ScoreManager>();
      }
      return _instance;
    }
  }

  public float Score;
  public float ScoreMultiplier;
  public ScoreData LastPlayerScore;
  public List<ScoreData> ScoreList = new List<ScoreData>();

  /// <summary>
  /// Score kept within 0 and int.MaxValue, since the score list casts it to int.
  /// </summary>
  public float ClampedScore => Math.Max(0, Math.Min(Score, int.MaxValue));

  // Update is called once per frame
  void Update()
  {
    Score += Time.deltaTime * ScoreMultiplier;
  }

  public void Reset()
  {
    Score = 0;
  }
}
