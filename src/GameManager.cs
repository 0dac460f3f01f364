/*
 * Singleton that holds the speed all segments move at and turns it into the score multiplier.
 * Speed starts at menuSpeed with changes locked. StartGame eases it to gameStartSpeed over three
 * seconds and unlocks ChangeSpeed, which keeps speed at or above minSpeed. StopCart locks changes
 * again and eases speed to zero. The class also opens the name window as a coroutine that others
 * wait on, and handles the Escape and F3 keys.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameManager : MonoBehaviour
{
  public static GameManager instance;

  public const int GameScene = 0;


  public float minSpeed;
  [SerializeField] private float menuSpeed = 5f;
  [SerializeField] private float gameStartSpeed = 40f;


  /// <summary>
  /// Write only through currentSegmentSpeed so the score multiplier is updated too.
  /// </summary>
  [SerializeField] private float _currentSegmentSpeed;
  private float currentSegmentSpeed
  {
    get => _currentSegmentSpeed;
    set
    {
      _currentSegmentSpeed = value;
      
      // At or near menu speed, and at zero, scoring is off. Above it the multiplier is linear:
      // speed 60 with gameStartSpeed 40 gives 1.5.
      if (currentSegmentSpeed <= menuSpeed + 0.1f)
      {
        ScoreManager.Instance.ScoreMultiplier = 0;
        return;
      }
      ScoreManager.Instance.ScoreMultiplier = currentSegmentSpeed / gameStartSpeed;
    }
  }
  public float CurrentSegmentSpeed => currentSegmentSpeed;
  public bool CartIsMoving => CurrentSegmentSpeed > 0;


  private void Awake()
  {
    if (instance == null)
    {
      instance = this;
      allowSpeedChange = false;
      currentSegmentSpeed = menuSpeed;
    }
    else
    {
      // Only this component is destroyed on a second manager, not its game object.
      Destroy(this);
    }
  }

  // Start is called before the first frame update
  void Start()
  {
    // When PlayerManager reports an earlier game, play starts at once instead of waiting on the
    // title screen.
    if (PlayerManager.Instance.HasPlayedOnce)
    {
      StartGame();
    }
  }


  private bool allowSpeedChange;
  public void ChangeSpeed(float speedChange)
  {
    if (allowSpeedChange)
    {
      ChangeSpeed(speedChange, enforceMinSpeed: true);
    }
  }

  private void ChangeSpeed(float speedChange, bool enforceMinSpeed)
  {
    currentSegmentSpeed += speedChange;
    
    if (enforceMinSpeed)
    {
      // Only the public path clamps; StopCart and ChangeToDesiredVelocity write speed directly and
      // can reach zero.
      currentSegmentSpeed = Math.Max(currentSegmentSpeed, minSpeed);
    }
  }

  public static void LoadGameScene()
  {
    SceneManager.LoadScene(GameScene);
  }


  public void StopCart(float delay)
  {
    allowSpeedChange = false;
    StartCoroutine(ChangeToDesiredVelocity(0, delay));
  }

  public IEnumerator ChangeToDesiredVelocity(float targetSpeed, float duration)
  {
    var counter = 0f;
    // Eases from the speed at the start; 5 to 40 over 3 s gives about 22.5 at 1.5 s. The final
    // line sets the exact target, also when duration is zero and the loop never runs.
    var startSpeed = CurrentSegmentSpeed;
    while (counter < duration)
    {
      var t = Math.Min(counter / duration, 1f);
      var newSpeed = Mathf.Lerp(startSpeed, targetSpeed, t);
      counter += Time.deltaTime;
      currentSegmentSpeed = newSpeed;
      yield return null;
    }

    currentSegmentSpeed = targetSpeed;
  }

  [SerializeField] private GameObject EnterNameWindow;
  public IEnumerator OpenSetPlayerNameWindow()
  {
    var nameSetter = Instantiate(EnterNameWindow, UIManager.instance.Canvas.transform).GetComponent<NameSetter>();
    // Checked once per frame until the window's NameSetter reports a submitted name.
    while (!nameSetter.NameHasBeenSet)
    {
      yield return null;
    }
  }

    public void StartGame()
    {
        PlayerManager.Instance.HasPlayedOnce = true;
        UIManager.instance.titleScreen.SetActive(false);
        UIManager.instance.ScoreDisplay.SetActive(true);
        StartCoroutine(ChangeToDesiredVelocity(gameStartSpeed, 3));
        SegmentSpawner.instance.SpawnOnlyHarmlessSegments = false;
        allowSpeedChange = true;
    }

  // Update is called once per frame
  void Update()
  {
    if (Input.GetKeyDown(KeyCode.Escape))
    {
      if (UIManager.instance.quitDialogOpen)
      {
        UIManager.instance.CloseQuitDialog();
      }
      else
      {
        UIManager.instance.ShowQuitDialog();
      }
    }
    // F3 reloads the game scene at any time.
    if (Input.GetKeyDown(KeyCode.F3))
    {
      LoadGameScene();
    }
  }
}
