/*
 * Handlers for the score board buttons. Restart reloads the game scene. Change name reopens the
 * name window, then renames the last result and uploads it again.
 */
using System.Collections;
using UnityEngine;

public class ScoreBoardButtons : MonoBehaviour
{
  public ScoreListDisplay scoreList;


  public void RestartGame()
  {
    GameManager.LoadGameScene();
  }

  public void ChangeNameClick()
  {
    StartCoroutine(SetPlayerName());
  }

  private IEnumerator SetPlayerName()
  {
    yield return GameManager.instance.OpenSetPlayerNameWindow();
    ScoreManager.Instance.LastPlayerScore.nickname = PlayerManager.Instance.PlayerName;
    yield return scoreList.Upload(ScoreManager.Instance.LastPlayerScore);
  }
}
