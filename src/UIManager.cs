using TMPro;
using UnityEngine;

/// <summary>
/// Scene singleton that holds the canvas parts the game scripts switch, and the quit dialog.
/// </summary>
public class UIManager : MonoBehaviour
{
  public static UIManager instance;

  public GameObject Canvas;
  public GameObject titleScreen;
  public GameObject ScoreDisplay;
  [SerializeField] private GameObject quitDialog;
  private TMP_Text scoreText;

  public bool quitDialogOpen => quitDialog.activeSelf;

  /// <summary>
  /// A second instance removes only this component, leaving its GameObject in place.
  /// </summary>
  private void Awake()
  {
    if (instance == null)
    {
      instance = this;
      scoreText = ScoreDisplay.GetComponent<TMP_Text>();
    }
    else
    {
      Destroy(this);
    }
  }

  public void ShowQuitDialog()
  {
    quitDialog.SetActive(true);
  }

  public void CloseQuitDialog()
  {
    quitDialog.SetActive(false);
  }

  // Update is called once per frame
  void Update()
  {
    // Shown as a whole number.
    scoreText.text = ((int)ScoreManager.Instance.ClampedScore).ToString();
  }
}
