/*
 * Name entry window that prefills the field with the stored name. The submit button stays enabled
 * only while the text is not blank. On submit, the name is stored and NameHasBeenSet is raised,
 * then the window is hidden at once and destroyed 0.1 s later.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class NameSetter : MonoBehaviour
{
  public TMP_InputField PlayerName;
  public TMP_Text PlaceHolder;
  public Button SubmitButton;
  public bool NameHasBeenSet;
  // Start is called before the first frame update
  void Start()
  {
    PlayerName.text = PlayerManager.Instance.PlayerName;
    if (!string.IsNullOrWhiteSpace(PlayerName.text))
    {
      PlaceHolder.enabled = false;
    }
  }

  public void SetPlayerName()
  {
    PlayerManager.Instance.PlayerName = PlayerName.text;
    NameHasBeenSet = true;
    gameObject.SetActive(false);
    Destroy(this.gameObject, 0.1f);
  }

  // Update is called once per frame
  void Update()
  {
    SubmitButton.enabled = !string.IsNullOrWhiteSpace(PlayerName.text);
  }
}
