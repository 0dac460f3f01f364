using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using TMPro;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts the example's scene 0 afresh, with its own saved preferences and leaderboard
/// stand-in, and plays it through the example's commands.
/// </summary>
public class GameTests : IDisposable
{
  private readonly int port;
  private readonly LeaderboardServer server;

  public GameTests()
  {
    // Binding to port 0 lets the OS choose a free port; the probe stops when the using block ends,
    // and the server then takes that port.
    using (var probe = new TcpListener(IPAddress.Loopback, 0))
    {
      probe.Start();
      port = ((IPEndPoint)probe.LocalEndpoint).Port;
    }
    server = LeaderboardServer.Start(port);
    Environment.SetEnvironmentVariable("LEADERBOARD_URL", $"http://127.0.0.1:{port}");
    // A new GUID-named file per test means saved preferences start empty and never carry over from
    // another test.
    Environment.SetEnvironmentVariable("PLAYERPREFS_PATH", System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid() + ".json"));
    NewStart();
  }

  public void Dispose() => server.Stop();

  /// <summary>
  /// As a new start of the program: no player data in memory, the scene loaded anew.
  /// </summary>
  private static void NewStart()
  {
    // Clearing the private static field makes the next PlayerManager.Instance build a fresh
    // manager; the last test relies on a saved name surviving this reset.
    typeof(PlayerManager).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
    Engine.QuitCalled = false;
    // Releases every key so a key held by an earlier test or run does not steer the new one.
    Enum.GetValues<KeyCode>().ToList().ForEach(Engine.Release);
    // A fixed seed keeps the random choices the same on every run, so segment layouts repeat.
    UnityEngine.Random.InitState(1);
    Engine.RegisterScene(GameManager.GameScene, Scene.Build);
    Engine.LoadScene(GameManager.GameScene);
  }

  private static void Run(params string[] commands) => commands.ToList().ForEach(command => Program.Execute(command));

  private static void RunUntil(Func<bool> done, int seconds)
  {
    // Assumes 60 frames per second: 120 seconds allows up to 7200 frames. The loop stops as soon
    // as done is true, and the final assert fails the test if the limit came first.
    for (var frame = 0; frame < seconds * 60 && !done(); frame++)
    {
      Engine.Step();
    }
    Assert.True(done());
  }

  private static PlayerHealth Health => PlayerManager.Instance.PlayerHealth;
  private static float Speed => GameManager.instance.CurrentSegmentSpeed;
  /// <summary>
  /// Inactive objects are skipped, so a hidden window counts as absent and this returns null.
  /// </summary>
  private static GameObject Live(string name) => Engine.Objects.FirstOrDefault(o => o.name == name && o.activeInHierarchy);
  private static List<GameObject> Segments() => Engine.Objects.Where(o => o.name.EndsWith("Segment(Clone)")).ToList();
  private static List<GameObject> Track() => Engine.Objects.Where(o => o.name == "StraightTrack(Clone)").ToList();
  /// <summary>
  /// Objects tagged as the player whose collider is enabled; the lean and duck checks expect
  /// exactly one name here.
  /// </summary>
  private static string[] Hitboxes() => Engine.Objects.Where(o => o.CompareTag(PlayerManager.PlayerTag) && o.GetComponent<Collider>()?.enabled == true).Select(o => o.name).ToArray();

  /// <summary>
  /// The nearest obstacle ahead of the cart that takes (or, with a negative damage, gives) a life.
  /// </summary>
  private static GameObject NextObstacle(int damage) => Engine.Objects
    .Where(o => o.GetComponent<DamagePlayerOnCollision>()?.HealtDamage == damage && o.transform.position.z > 2)
    .OrderBy(o => o.transform.position.z).First();

  /// <summary>
  /// Children without a SingelScoreEntry are skipped; a trailing " *" marks a row whose background
  /// is enabled, the player's own row.
  /// </summary>
  private static string[] Rows() => Live("ScoreBoard(Clone)").transform.Cast<Transform>()
    .Select(t => t.GetComponent<SingelScoreEntry>()).Where(r => r != null)
    .Select(r => $"{r.Rank.text} {r.UserName.text} {r.Score.text}{(r.Background.enabled ? " *" : "")}").ToArray();

  private static float Scroll => Live("ScoreBoard(Clone)").GetComponent<UnityEngine.UI.ScrollRect>().verticalNormalizedPosition;

  private void PutScore(string nickname, int score) =>
    new HttpClient().PostAsync($"http://127.0.0.1:{port}/scorespacejam/put_score.php",
      new FormUrlEncodedContent(new Dictionary<string, string> { ["nickname"] = nickname, ["score"] = score.ToString() })).Result.EnsureSuccessStatusCode();

  /// <summary>
  /// Plays without dodging, under a saved name, until the scoreboard opens.
  /// </summary>
  private static void PlayToScoreBoard(string name)
  {
    PlayerManager.Instance.PlayerName = name;
    Run("click Play");
    RunUntil(() => Live("ScoreBoard(Clone)") != null, 120);
    // A sent request finishes at once but its coroutine resumes only in a later frame, so these
    // frames let the scoreboard fill its rows.
    Run("wait 0.1");
  }

  [Fact]
  public void TitleIdlesAtMenuSpeedScoresNothingAndSpawnsOnlyHarmlessSegments()
  {
    Run("wait 5");
    Assert.True(UIManager.instance.titleScreen.activeSelf);
    // On the title screen the cart runs at menu speed 5 and earns no score.
    Assert.Equal(5, Speed);
    Assert.Equal(0, ScoreManager.Instance.Score);
    Assert.NotEmpty(Segments());
    Assert.All(Segments(), s => Assert.Matches("^(Plain|Heal)Segment", s.name));
  }

  [Fact]
  public void PlayRampsToStartSpeedThenRisesAndScoresBySpeedOverStartSpeed()
  {
    Health.AlwaysInvincible = true;
    Run("click Play");
    Assert.False(UIManager.instance.titleScreen.activeSelf);
    Assert.True(UIManager.instance.ScoreDisplay.activeSelf);
    Run("wait 1.5");
    // After 1.5 seconds of play the speed is partway up the ramp; by 3.1 seconds it has reached 40
    // and then grows about 1 per second, so 42 after two more.
    Assert.InRange(Speed, 22, 23);
    Run("wait 1.6");
    Assert.InRange(Speed, 40, 40.2);
    var score = ScoreManager.Instance.Score;
    Run("wait 2");
    Assert.InRange(Speed, 42, 42.2);
    Assert.Equal(Speed / 40, ScoreManager.Instance.ScoreMultiplier, 4);
    // The score rises by the multiplier each second: an average speed near 41 gives 41/40 × 2 ≈
    // 2.05 over these two seconds.
    Assert.InRange(ScoreManager.Instance.Score - score, 2.04, 2.06);
    Assert.Equal(((int)ScoreManager.Instance.Score).ToString(), UIManager.instance.ScoreDisplay.GetComponent<TMP_Text>().text);
  }

  [Fact]
  public void WorldScrollsTowardTheCartAndClearsItself()
  {
    Run("wait 0.1");
    var track = Track().Select(t => t.transform.position.z).ToList();
    Assert.Equal(10, track.Count);
    // Track pieces sit 10 apart and segments about 20 apart, each list ordered by z.
    Assert.All(track.Skip(1).Zip(track), pair => Assert.Equal(10, pair.First - pair.Second, 3));
    var segments = Segments().Select(s => s.transform.position.z).ToList();
    Assert.All(segments.Skip(1).Zip(segments), pair => Assert.InRange(pair.First - pair.Second, 19.99, 20.1));
    var first = Segments()[0];
    var z = first.transform.position.z;
    Run("wait 1");
    // At speed 5 everything moves 5 units toward the cart in one second.
    Assert.Equal(z - 5, first.transform.position.z, 3);
    Run("wait 15");
    // Relies on a destroyed object comparing equal to null.
    Assert.True(first == null);
    Assert.Empty(Track());
  }

  [Fact]
  public void LeanAndDuckSwitchTheOneHitboxAnimationSparksAndSounds()
  {
    Run("wait 0.1");
    Assert.Equal(new[] { "Neutral" }, Hitboxes());
    // The key pressed last decides the lean: with A then D held the Left hitbox is on, and
    // pressing A again switches to Right.
    Run("hold A", "wait 1", "hold D", "wait 0.1");
    var animator = Live("Player").GetComponent<Animator>();
    Assert.Equal(new[] { "Left" }, Hitboxes());
    Assert.True(animator.GetFloat("Blend") < -0.9f);
    Assert.True(Live("SparklesLeft").GetComponent<ParticleSystem>().emission.enabled);
    Assert.False(Live("SparklesRight").GetComponent<ParticleSystem>().emission.enabled);
    Assert.True(Live("GrindingSound").GetComponent<AudioSource>().isPlaying);
    Run("release A", "wait 0.1", "hold A", "wait 0.1");
    Assert.Equal(new[] { "Right" }, Hitboxes());
    Run("release A", "release D", "hold S", "wait 1");
    Assert.Equal(new[] { "Down" }, Hitboxes());
    Assert.True(animator.GetBool("Duck"));
    Assert.False(Live("SparklesLeft").GetComponent<ParticleSystem>().emission.enabled);
    Assert.False(Live("GrindingSound").GetComponent<AudioSource>().isPlaying);
    Assert.True(Live("RollingSound").GetComponent<AudioSource>().isPlaying);
  }

  [Fact]
  public void ObstacleCostsALifeWithFeathersSoundsStarsAndInvincibility()
  {
    Run("click Play");
    // Without steering, the first obstacle reaches the cart within 30 seconds.
    RunUntil(() => Health.CurrentHealth < 3, 30);
    Assert.Equal(2, Health.CurrentHealth);
    Assert.False(Health.ChickenArray[2].activeSelf);
    Assert.NotNull(Live("FeatherExplosion(Clone)"));
    // Each hit sound plays on its own unnamed object; two play together.
    Assert.Equal(2, Engine.Objects.Count(o => o.GetComponent<AudioSource>()?.isPlaying == true && o.name == "New Game Object"));
    Assert.True(Health.stars.isPlaying);
    Assert.True(Health.IsInvincible);
    // Damage taken while invincible is ignored.
    Health.ChangeHealth(-1);
    Assert.Equal(2, Health.CurrentHealth);
    Run("wait 2");
    Assert.False(Health.IsInvincible);
    Assert.Null(Live("FeatherExplosion(Clone)"));
  }

  [Fact]
  public void DodgedObstacleCostsNothingAndHealPickupGivesALifeBackAndDisappears()
  {
    Run("click Play", "wait 0.1");
    var obstacle = NextObstacle(1);
    // Maps each obstacle segment to the key that avoids it.
    var dodge = new Dictionary<string, string> { ["BlockLeftSegment(Clone)"] = "D", ["BlockRightSegment(Clone)"] = "A", ["BarSegment(Clone)"] = "S" };
    Run("hold " + dodge[obstacle.transform.parent.gameObject.name]);
    // The obstacle counts as passed once it is 3 units behind the cart.
    RunUntil(() => obstacle.transform.position.z < -3, 10);
    Assert.Equal(3, Health.CurrentHealth);

    // Releasing every key lets the next obstacle hit, so there is a lost life to give back.
    Enum.GetValues<KeyCode>().ToList().ForEach(Engine.Release);
    RunUntil(() => Health.CurrentHealth < 3, 30);
    // Keeps further obstacles from costing a life while the cart is steered onto the pickup.
    Health.AlwaysInvincible = true;
    var pickup = NextObstacle(-1);
    Run("hold D");
    RunUntil(() => pickup == null, 60);
    Assert.Equal(3, Health.CurrentHealth);
    Assert.True(Health.ChickenArray[2].activeSelf);
  }

  [Fact]
  public void GameOverStopsTheCartAsksForANameKeepsTheScoreAndOpensTheScoreBoard()
  {
    Run("click Play");
    RunUntil(() => !Health.PlayerIsAlive, 120);
    var score = ScoreManager.Instance.Score;
    Run("wait 1.6");
    Assert.False(GameManager.instance.CartIsMoving);
    // A name of spaces alone leaves Submit disabled and opens no scoreboard.
    Run("wait 0.5", "type PlayerName   ", "wait 0.1", "click Submit", "wait 0.1");
    Assert.False(Live("Submit").GetComponent<UnityEngine.UI.Button>().enabled);
    Assert.Null(Live("ScoreBoard(Clone)"));
    Run("type PlayerName ann", "wait 0.1", "click Submit", "wait 0.1");
    Assert.Null(Live("EnterNameWindow(Clone)"));
    Assert.NotNull(Live("ScoreBoard(Clone)"));
    Assert.False(UIManager.instance.ScoreDisplay.activeSelf);
    Assert.Equal("ann", ScoreManager.Instance.LastPlayerScore.nickname);
    // The kept score may exceed the one read at death by less than 1.
    Assert.InRange(ScoreManager.Instance.LastPlayerScore.score, score, score + 1);
    // The running score is reset once the name is submitted.
    Assert.Equal(0, ScoreManager.Instance.Score);
  }

  [Fact]
  public void LeaderboardUploadsAndShowsTheTopListWithThePlayersRowHighlighted()
  {
    PutScore("bea", 1000);
    PutScore("cid", 1);
    PlayToScoreBoard("ann");
    var score = ((int)ScoreManager.Instance.LastPlayerScore.score).ToString();
    // Uploaded rows are ordered by score with the player's row placed by its own score; with three
    // rows and the player second the scroll sits at 1 - 1/3 ≈ 0.667.
    Assert.Equal(new[] { "1 bea 1000", $"2 ann {score} *", "3 cid 1" }, Rows());
    Assert.Equal(1 - 1 / 3f, Scroll, 3);
  }

  [Fact]
  public void LeaderboardAddsTheServerRankRowWhenThePlayerIsOutsideTheTopList()
  {
    Enumerable.Range(0, 10).ToList().ForEach(i => PutScore("top" + i, 1000 + i));
    PlayToScoreBoard("ann");
    var rows = Rows();
    // Ten top entries plus the player's row at its server rank 11, scrolled fully down to 0.
    Assert.Equal(11, rows.Length);
    Assert.Equal("1 top9 1009", rows[0]);
    Assert.Equal($"11 ann {(int)ScoreManager.Instance.LastPlayerScore.score} *", rows[10]);
    Assert.Equal(0, Scroll);
  }

  [Fact]
  public void LeaderboardWithNoServerLogsTheErrorAndShowsThePlayersRowAlone()
  {
    // With the server stopped the request fails with a refused connection, which is logged to the
    // console; Console.Out is restored in finally so later tests still write to the real output.
    server.Stop();
    var log = new StringWriter();
    var console = Console.Out;
    Console.SetOut(log);
    try
    {
      PlayToScoreBoard("ann");
    }
    finally
    {
      Console.SetOut(console);
    }
    Assert.Contains("refused", log.ToString());
    Assert.Equal(new[] { $"1 ann {(int)ScoreManager.Instance.LastPlayerScore.score} *" }, Rows());
    Assert.Equal(1, Scroll);
  }

  [Fact]
  public void RestartStartsAtOnceAndChangeNameUploadsUnderTheNewSavedName()
  {
    PlayToScoreBoard("ann");
    Run("click Change name", "wait 0.1");
    // Change name fills the input with the current name.
    Assert.Equal("ann", Live("PlayerName").GetComponent<TMP_InputField>().text);
    Run("type PlayerName bob", "wait 0.1", "click Submit", "wait 0.1");
    var top = new HttpClient().GetStringAsync($"http://127.0.0.1:{port}/scorespacejam/get_score_top.php").Result;
    // Both names appear, so the score is uploaded again under the new name while the first upload
    // stays.
    Assert.Contains("\"nickname\":\"bob\"", top);
    Assert.Contains("\"nickname\":\"ann\"", top);

    // Restart skips the title: half a second later the cart is already speeding up and the score
    // is under 1.
    Run("click Restart", "wait 0.5");
    Assert.False(UIManager.instance.titleScreen.activeSelf);
    Assert.InRange(Speed, 6, 40);
    Assert.True(ScoreManager.Instance.Score < 1);
  }

  [Fact]
  public void EscapeOpensAndClosesTheQuitDialogCancelClosesItQuitEndsTheGame()
  {
    Run("press Escape");
    Assert.True(UIManager.instance.quitDialogOpen);
    Run("press Escape");
    Assert.False(UIManager.instance.quitDialogOpen);
    Run("press Escape", "click Cancel");
    Assert.False(UIManager.instance.quitDialogOpen);
    Run("press Escape", "click Quit");
    Assert.True(Engine.QuitCalled);
  }

  [Fact]
  public void F3ReloadsTheSceneAndASavedNameIsThereOnTheNextStart()
  {
    var gameManager = GameManager.instance;
    // F3 reloads the scene with new managers; from the title it returns to the title.
    Run("wait 0.1", "press F3");
    Assert.NotSame(gameManager, GameManager.instance);
    Assert.True(UIManager.instance.titleScreen.activeSelf);
    // Reloading during play goes straight back into play instead of the title.
    Run("click Play", "wait 1", "press F3", "wait 0.1");
    Assert.False(UIManager.instance.titleScreen.activeSelf);
    Assert.True(Speed > 5);

    PlayerManager.Instance.PlayerName = "ann";
    // The same PLAYERPREFS_PATH stays set, so the name read after this fresh start comes from the
    // saved preferences.
    NewStart();
    Assert.Equal("ann", PlayerManager.Instance.PlayerName);
  }
}
