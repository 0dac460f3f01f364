/*
 * Drives the cart's look and sound from the key held in the sibling CollisionBoxSwitcher. Each
 * frame the lean eases toward -1, 0 or 1 and feeds the animator's Blend value, and down keys set
 * Duck. A lean past particleStartThreshold on either side plays the grinding sound and that side's
 * sparks. The rolling sound follows whether the cart is moving, and Awake registers this object
 * with PlayerManager.
 */
using UnityEngine;

public class Player : MonoBehaviour
{
  [SerializeField] private Animator cartAnimator;
  private float lean;
  [SerializeField] private float leanSpeed;


  [SerializeField] private float particleStartThreshold = 0.9f;
  [Header("Particles")]
  [SerializeField] private ParticleSystem sparklesLeft;
  [SerializeField] private ParticleSystem sparklesRight;
  /// <summary>
  /// Emission modules come from the particle systems, so enabling them switches those systems'
  /// emission.
  /// </summary>
  private ParticleSystem.EmissionModule emissionLeft;
  private ParticleSystem.EmissionModule emissionRight;



  private CollisionBoxSwitcher _collisionBoxSwitcher;
  [SerializeField] private AudioSource grindingSound;


  [SerializeField] private AudioSource rollingSound;


  private void Awake()
  {
    PlayerManager.Instance.Player = this.gameObject;
    emissionLeft = sparklesLeft.emission;
    emissionRight = sparklesRight.emission;
    emissionLeft.enabled = false;
    emissionRight.enabled = false;
    _collisionBoxSwitcher = GetComponent<CollisionBoxSwitcher>();
  }


  private void Update()
  {
    var activeButton = _collisionBoxSwitcher.ActiveButton;
    switch (_collisionBoxSwitcher.ActiveButton)
    {
      case null:
      case KeyCode.S:
      case KeyCode.DownArrow:
        // Easing is per frame; with leanSpeed 5 at 60 fps each frame closes about 8% of the gap.
        lean = Mathf.Lerp(lean, 0, Time.deltaTime * leanSpeed);
        cartAnimator.SetFloat("Blend", lean);
        break;
      case KeyCode.D:
      case KeyCode.RightArrow:
        lean = Mathf.Lerp(lean, 1, Time.deltaTime * leanSpeed);
        cartAnimator.SetFloat("Blend", lean);
        break;
      case KeyCode.A:
      case KeyCode.LeftArrow:
        lean = Mathf.Lerp(lean, -1, Time.deltaTime * leanSpeed);
        cartAnimator.SetFloat("Blend", lean);
        break;
    }


    cartAnimator.SetBool("Duck", activeButton == KeyCode.DownArrow || activeButton == KeyCode.S);
    if (lean >= particleStartThreshold || lean <= -particleStartThreshold)
    {
      if (!grindingSound.isPlaying)
      {
        // A random start point and slight pitch change make repeated grinds sound different.
        grindingSound.time = Random.Range(0f, grindingSound.clip.length);
        grindingSound.pitch = Random.Range(0.9f, 1.1f);
        grindingSound.Play();
      }
    }
    else
    {
      grindingSound.Stop();
    }

    emissionRight.enabled = lean >= particleStartThreshold;
    emissionLeft.enabled = lean <= -particleStartThreshold;

    // Play or Stop is called only when the state differs, not every frame.
    if (rollingSound.isPlaying != GameManager.instance.CartIsMoving)
    {
      if (GameManager.instance.CartIsMoving)
        rollingSound.Play();
      else
      {
        rollingSound.Stop();
      }
    }
  }
}
