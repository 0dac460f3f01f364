/*
 * Enables the collider for the direction key held (left, right, down, or none for Neutral) and
 * disables the one enabled before. Update drops the stored key once it is released or the player
 * dies. ResetActiveButton then asks GetNewActiveButton for the key now held and, if it differs,
 * assigns it through ActiveButton, whose setter switches collider and transform together. Start
 * must run before any switch, since the switch first disables ActiveCollider.
 */
using UnityEngine;

public class CollisionBoxSwitcher : MonoBehaviour
{
  public Collider Left;
  public Collider Right;
  public Collider Down;
  public Collider Neutral;

  private Transform _leftTransform;
  /// <summary>
  /// Each transform is looked up on first use and cached in its field.
  /// </summary>
  public Transform LeftTransform => _leftTransform ?? (_leftTransform = Left.transform);
  private Transform _rightTransform;
  public Transform RightTransform => _rightTransform ?? (_rightTransform = Right.transform); 
  private Transform _downTransform;
  public Transform DownTransform => _downTransform ?? (_downTransform = Down.transform);
  private Transform _neutralTransform;
  public Transform NeutralTransform => _neutralTransform ?? (_neutralTransform = Neutral.transform);

  /// <summary>
  /// Hidden in the Inspector because code sets these; OnDrawGizmos reads ActiveTransform.
  /// </summary>
  [HideInInspector] public Collider ActiveCollider;
  [HideInInspector] public Transform ActiveTransform;
  

  /// <summary>
  /// Null means no direction key is stored, which maps to Neutral.
  /// </summary>
  private KeyCode? _activeButton;
  public KeyCode? ActiveButton
  {
    get => _activeButton;
    set
    {
      _activeButton = value;
      SetActiveColliderAndTransform(_activeButton);


    }
  }

  // Start is called before the first frame update
  void Start()
  {
    ActiveCollider = Neutral;
    SetActiveColliderAndTransform(null);
  }

  // Update is called once per frame
  void Update()
  {
    // A dead player is sent back to neutral even while a key is still held.
    if (ActiveButton != null && (!Input.GetKey(ActiveButton.Value) || !PlayerManager.Instance.PlayerHealth.PlayerIsAlive))
    {
      ActiveButton = null;
    }

    if (ActiveButton == null)
    {
      // Runs only with no stored key, so a held key wins over keys pressed later. For example,
      // holding D and then pressing A stays Right until D is let go.
      ResetActiveButton();
    }
  }

  public void ResetActiveButton()
  {
    var newActiveButton = GetNewActiveButton();
    if (newActiveButton != ActiveButton)
    {
      ActiveButton = newActiveButton;
      SetActiveColliderAndTransform(ActiveButton);
    }
  }

  /// <summary>
  /// Left beats right beats down when several are held; the key held is returned, the arrow before
  /// the letter, so Update can check that same key. Dead players always get neutral.
  /// </summary>
  public KeyCode? GetNewActiveButton()
  {
    if (!PlayerManager.Instance.PlayerHealth.PlayerIsAlive)
    {
      return null;
    }

    if (Input.GetKey(KeyCode.LeftArrow) || Input.GetKey(KeyCode.A))
    {
      return Input.GetKey(KeyCode.LeftArrow) ? KeyCode.LeftArrow : KeyCode.A;
    }
    if (Input.GetKey(KeyCode.RightArrow) || Input.GetKey(KeyCode.D))
    {
      return Input.GetKey(KeyCode.RightArrow) ? KeyCode.RightArrow : KeyCode.D;
    }
    if (Input.GetKey(KeyCode.DownArrow) || Input.GetKey(KeyCode.S))
    {
      return Input.GetKey(KeyCode.DownArrow) ? KeyCode.DownArrow : KeyCode.S;
    }
    return null;
  }

  private void SetActiveColliderAndTransform(KeyCode? activeButton)
  {
    // A key outside the cases below leaves both fields as they were, so the same collider is
    // enabled again.
    ActiveCollider.enabled = false;
    switch (activeButton)
    {
      case KeyCode.LeftArrow:
      case KeyCode.A:
        ActiveCollider = Left;
        ActiveTransform = LeftTransform;
        break;
      case KeyCode.D:
      case KeyCode.RightArrow:
        ActiveCollider = Right;
        ActiveTransform = RightTransform;
        break;
      case KeyCode.S:
      case KeyCode.DownArrow:
        ActiveCollider = Down;
        ActiveTransform = DownTransform;
        break;
      case null:
        ActiveCollider = Neutral;
        ActiveTransform = NeutralTransform;
        break;
    }

    ActiveCollider.enabled = true;

  }

  private void OnDrawGizmos()
  {
    // Draws the active box half-transparent red, sized by its local scale.
    Gizmos.color = new Color(1, 0, 0, 0.5f);
    if (ActiveTransform != null)
    {
      Gizmos.DrawCube(ActiveTransform.position, ActiveTransform.localScale);
    }
  }
}
