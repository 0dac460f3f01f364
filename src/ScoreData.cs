/*
 * Leaderboard entry, a nickname and score, read from JSON and uploaded.
 */
using System;

[Serializable]
public class ScoreData
{
  public string nickname;
  public float score;
}
