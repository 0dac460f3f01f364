using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One row of the score list; the background is enabled only on the player's own row.
/// </summary>
public class SingelScoreEntry : MonoBehaviour
{
  public TMP_Text Rank;
  public TMP_Text UserName;
  public TMP_Text Score;
  public Image Background;
}
