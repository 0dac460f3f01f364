/*
 * Tracks lives, each shown by one chicken in ChickenArray. ChangeHealth sends negative changes to
 * DealDamage and all others to HealDamage. Damage is ignored while invincible or dead; otherwise
 * it hides a chicken with a feather burst, plays sounds and starts a realtime invincibility
 * window. At zero health, ResetScene stops the cart, asks for a name if none is set, stores the
 * final score and opens the score board.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class PlayerHealth : MonoBehaviour
{
  [SerializeField] private bool _isInvincible;
  public bool AlwaysInvincible;
  /// <summary>
  /// AlwaysInvincible protects the player regardless of the timed window.
  /// </summary>
  public bool IsInvincible => _isInvincible || AlwaysInvincible;
  public float InvincibilityTime = 2;
  public int MaxHealth;
  public GameObject[] ChickenArray;
  [SerializeField] private GameObject featherExplosion;
  [SerializeField] private int currentHealth;
  public int CurrentHealth => currentHealth;

    public GameObject ScoreBoard;
    public bool PlayerIsAlive => CurrentHealth > 0;


  public AudioClip[] ChickenHitSounds;
  public AudioClip[] hitSounds;
  public float PitchRandomMin = 0.9f;
  public float PitchRandomMax = 1.1f;


  public ParticleSystem stars;
  private ParticleSystem.EmissionModule starsEmission;
  private ParticleSystem.MainModule starsMain;


  private void Start()
  {
    currentHealth = MaxHealth;
    starsEmission = stars.emission;
    stars.Stop();
    starsMain = stars.main;
    // The stars effect lasts as long as the invincibility window.
    starsMain.duration = InvincibilityTime;
  }
    private void Awake()
    {
        currentHealth = MaxHealth;
    }


  public void ChangeHealth(int healthChange)
  {
    if (healthChange < 0)
    {
      DealDamage(Math.Abs(healthChange));
    }
    else
    {
      HealDamage(healthChange);
    }
  }

  private void HealDamage(int healthChange)
  {
    // The index equals current health, so with 2 lives ChickenArray[2] shows again before health
    // becomes 3; health has no upper cap here.
    ReviveChicken(currentHealth);
    currentHealth += healthChange;
  }

  private void ReviveChicken(int index)
  {
    PlayHitSound(GetRandomChickenSound());
    if (index >= 0 && index < ChickenArray.Length)
    {
      ChickenArray[index].SetActive(true);
    }
  }

  public void DealDamage(int damage)
  {
    if (IsInvincible)
      return;
    // A dead player takes no further damage, so ResetScene starts only once.
    if (CurrentHealth <= 0) return;
    currentHealth -= damage;
    // The chicken at the new health value goes: from 3 to 2 lives hides ChickenArray[2]. An
    // out-of-range index only skips the visual.
    ExplodeChicken(currentHealth);
    PlayHitSound(GetRandomChickenSound());
    PlayHitSound(GetRandomHitSound());
    StartCoroutine(ActivateInvincibilityPeriod());
    if (currentHealth <= 0)
    {
      Debug.Log($"Score: {ScoreManager.Instance.Score}");
      StartCoroutine(ResetScene());
    }
  }

  private void ExplodeChicken(int index)
  {
    if (index >= 0 && index < ChickenArray.Length)
    {
      ChickenArray[index].SetActive(false);
      Instantiate(featherExplosion, ChickenArray[index].transform.position, Quaternion.identity);
    }
  }

  public void PlayHitSound(AudioClip clip)
  {
    var newGameObject = new GameObject();
    var source = newGameObject.AddComponent<AudioSource>();
    source.clip = clip;
    source.pitch = UnityEngine.Random.Range(PitchRandomMin, PitchRandomMax);
    source.Play();
    // Each sound gets its own temporary object so overlapping hits do not cut each other off.
    // A pitch below 1 plays the clip longer than its length.
    Destroy(newGameObject, source.clip.length / source.pitch);
  }

  public AudioClip GetRandomChickenSound() => ChickenHitSounds[UnityEngine.Random.Range(0, ChickenHitSounds.Length)];
  public AudioClip GetRandomHitSound() => hitSounds[UnityEngine.Random.Range(0, hitSounds.Length)];

  private IEnumerator ResetScene()
  {
    GameManager.instance.StopCart(1.5f);
    // Realtime wait, unaffected by time scale; the cart eases to a stop in the first 1.5 s.
    yield return new WaitForSecondsRealtime(2);

    if (string.IsNullOrWhiteSpace(PlayerManager.Instance.PlayerName))
    {
      yield return GameManager.instance.OpenSetPlayerNameWindow();
    }
    // The clamped score is stored before ScoreManager.Reset is called.
    ScoreManager.Instance.LastPlayerScore = new ScoreData
    {
      nickname = PlayerManager.Instance.PlayerName,
      score = ScoreManager.Instance.ClampedScore
    };

    UIManager.instance.ScoreDisplay.SetActive(false);
    ScoreManager.Instance.Reset();
    Instantiate(ScoreBoard, UIManager.instance.Canvas.transform);
  }

  private IEnumerator ActivateInvincibilityPeriod()
  {
    _isInvincible = true;
    if (currentHealth > 0)
    {
      stars.Play();
    }

    // Hits are ignored while this runs, so only one window is active at a time.
    yield return new WaitForSecondsRealtime(InvincibilityTime);
    _isInvincible = false;
  }
}
