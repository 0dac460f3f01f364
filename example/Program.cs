// The host's part, for the game scripts: builds scene 0 in code as the editor's scene file would,
// runs the frame loop on the engine stand-in and reads the player's commands from standard input.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class Scene
{
  /// <summary>
  /// Every object, component and field of scene 0; art and sounds are blank placeholders.
  /// </summary>
  public static void Build()
  {
    var canvas = new GameObject("Canvas");
    var ui = canvas.AddComponent<UIManager>();
    ui.Canvas = canvas;
    ui.titleScreen = Child(canvas, "TitleScreen");
    Text(ui.titleScreen, "Title", "Mine cart run: lean with A/D or the arrows, duck with S or down");
    ui.ScoreDisplay = Child(canvas, "ScoreDisplay");
    ui.ScoreDisplay.AddComponent<TMP_Text>();
    ui.ScoreDisplay.SetActive(false);
    var chickens = Enumerable.Range(1, 3).Select(i => Child(canvas, "Chicken" + i, new Vector3(i, 0, 0))).ToArray();
    var quitDialog = Child(canvas, "QuitDialog");
    var quit = quitDialog.AddComponent<QuitDialog>();
    Text(quitDialog, "Question", "Quit the game?");
    Button(quitDialog, "Quit").onClick.AddListener(quit.Quit);
    Button(quitDialog, "Cancel").onClick.AddListener(quit.Cancel);
    quitDialog.SetActive(false);
    Set(ui, "quitDialog", quitDialog);

    var nameWindow = Prefab(NameWindow());
    var gameManagerObject = new GameObject("GameManager");
    var gameManager = gameManagerObject.AddComponent<GameManager>();
    Set(gameManager, "EnterNameWindow", nameWindow);
    gameManagerObject.AddComponent<GradualSpeedIncrease>().SpeedChangePerSecond = 1;
    gameManagerObject.AddComponent<ResetScoreOnAwake>();
    Button(ui.titleScreen, "Play").onClick.AddListener(gameManager.StartGame);

    var player = new GameObject("Player") { tag = PlayerManager.PlayerTag };
    var switcher = player.AddComponent<CollisionBoxSwitcher>();
    switcher.Neutral = Hitbox(player, "Neutral", 0, 1, 2);
    switcher.Left = Hitbox(player, "Left", -1, 1, 2);
    switcher.Right = Hitbox(player, "Right", 1, 1, 2);
    switcher.Down = Hitbox(player, "Down", 0, 0.5f, 1);
    var cart = player.AddComponent<Player>();
    Set(cart, "cartAnimator", player.AddComponent<Animator>());
    Set(cart, "leanSpeed", 5f);
    Set(cart, "sparklesLeft", Child(player, "SparklesLeft").AddComponent<ParticleSystem>());
    Set(cart, "sparklesRight", Child(player, "SparklesRight").AddComponent<ParticleSystem>());
    Set(cart, "grindingSound", Sound(player, "GrindingSound"));
    Set(cart, "rollingSound", Sound(player, "RollingSound"));
    var health = player.AddComponent<PlayerHealth>();
    health.MaxHealth = 3;
    health.ChickenArray = chickens;
    health.ChickenHitSounds = new[] { Clip() };
    health.hitSounds = new[] { Clip() };
    health.stars = Child(player, "Stars").AddComponent<ParticleSystem>();
    health.ScoreBoard = Prefab(ScoreBoard(nameWindow));
    var feathers = new GameObject("FeatherExplosion");
    var featherParticles = feathers.AddComponent<ParticleSystem>();
    var featherMain = featherParticles.main;
    featherMain.duration = 1;
    feathers.AddComponent<DestroyOnParticleFinish>().ParticleSystem = featherParticles;
    Set(health, "featherExplosion", Prefab(feathers));

    var path = new GameObject("Path").AddComponent<Path>();
    Set(path, "straightTrackPrefab", Prefab(Scrolling("StraightTrack")));
    Set(path, "initalStepCount", 10);

    var spawner = new GameObject("SegmentSpawner").AddComponent<SegmentSpawner>();
    spawner.transform.position = new Vector3(0, 0, 40);
    var heal = Scrolling("HealSegment");
    Obstacle(heal, 1, 1, 1, 1, -1).AddComponent<DestroyOnPlayerCollision>();
    Set(spawner, "harmlessSegments", new[] { Prefab(Scrolling("PlainSegment")), Prefab(heal) });
    Set(spawner, "harmfulSegments", new[] { Segment("BlockLeftSegment", -0.75f, 1, 0.8f, 2), Segment("BlockRightSegment", 0.75f, 1, 0.8f, 2), Segment("BarSegment", 0, 2, 4, 1) });
  }

  private static GameObject ScoreBoard(GameObject nameWindow)
  {
    var board = new GameObject("ScoreBoard");
    var list = board.AddComponent<ScoreListDisplay>();
    var buttons = board.AddComponent<ScoreBoardButtons>();
    buttons.scoreList = list;
    list.EnterNameWindow = nameWindow;
    list.Scrollbar = board.AddComponent<ScrollRect>();
    Text(board, "Heading", "Leaderboard");
    Button(board, "Restart").onClick.AddListener(buttons.RestartGame);
    Button(board, "Change name").onClick.AddListener(buttons.ChangeNameClick);
    var entry = new GameObject("SingleScoreEntry");
    var row = entry.AddComponent<SingelScoreEntry>();
    row.Rank = Text(entry, "Rank", "");
    row.UserName = Text(entry, "UserName", "");
    row.Score = Text(entry, "Score", "");
    row.Background = entry.AddComponent<Image>();
    row.Background.enabled = false;
    list.SingleScoreEntry = Prefab(entry);
    return board;
  }

  private static GameObject NameWindow()
  {
    var window = new GameObject("EnterNameWindow");
    var setter = window.AddComponent<NameSetter>();
    Text(window, "Prompt", "Enter your name");
    setter.PlayerName = Child(window, "PlayerName").AddComponent<TMP_InputField>();
    setter.PlaceHolder = Text(window, "Placeholder", "Your name");
    setter.SubmitButton = Button(window, "Submit");
    setter.SubmitButton.enabled = false;
    setter.SubmitButton.onClick.AddListener(setter.SetPlayerName);
    return window;
  }

  /// <summary>
  /// A segment with one obstacle halfway along, taking a life on contact.
  /// </summary>
  private static GameObject Segment(string name, float x, float y, float width, float height)
  {
    var segment = Scrolling(name);
    Obstacle(segment, x, y, width, height, 1);
    return Prefab(segment);
  }

  private static GameObject Obstacle(GameObject segment, float x, float y, float width, float height, int damage)
  {
    var obstacle = Child(segment, "Obstacle", new Vector3(x, y, 10), new Vector3(width, height, 4));
    obstacle.AddComponent<Collider>();
    obstacle.AddComponent<DamagePlayerOnCollision>().HealtDamage = damage;
    return obstacle;
  }

  private static GameObject Scrolling(string name)
  {
    var scrolling = new GameObject(name);
    scrolling.AddComponent<ObjectMover>();
    scrolling.AddComponent<DestroyAfterDelay>().Delay = 15;
    return scrolling;
  }

  private static Collider Hitbox(GameObject player, string name, float x, float y, float height)
  {
    var hitbox = Child(player, name, new Vector3(x, y, 0), new Vector3(1, height, 1));
    hitbox.tag = PlayerManager.PlayerTag;
    var collider = hitbox.AddComponent<Collider>();
    collider.enabled = false;
    return collider;
  }

  private static AudioSource Sound(GameObject parent, string name)
  {
    var source = Child(parent, name).AddComponent<AudioSource>();
    source.clip = Clip();
    return source;
  }

  private static AudioClip Clip() => AudioClip.Create("Blank", 44100, 1, 44100, false);

  private static TMP_Text Text(GameObject parent, string name, string text)
  {
    var label = Child(parent, name).AddComponent<TMP_Text>();
    label.text = text;
    return label;
  }

  private static Button Button(GameObject parent, string name) => Child(parent, name).AddComponent<Button>();

  private static GameObject Child(GameObject parent, string name, Vector3 position = default, Vector3? scale = null)
  {
    var child = new GameObject(name);
    child.transform.parent = parent.transform;
    child.transform.localPosition = position;
    child.transform.localScale = scale ?? child.transform.localScale;
    return child;
  }

  private static GameObject Prefab(GameObject root)
  {
    Engine.MarkPrefab(root);
    return root;
  }

  /// <summary>
  /// Sets a serialized field, private ones too, as the scene file does.
  /// </summary>
  private static void Set(object target, string field, object value) =>
    target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
}

public static class Program
{
  public static void Main()
  {
    UnityEngine.Random.InitState(1);
    Engine.RegisterScene(GameManager.GameScene, Scene.Build);
    Engine.LoadScene(GameManager.GameScene);
    for (string line; !Engine.QuitCalled && (line = Console.ReadLine()) != null;)
    {
      try
      {
        Console.Write(Execute(line));
      }
      catch (Exception e) when (e is ArgumentException || e is FormatException)
      {
        Console.WriteLine(e.Message);
      }
    }
  }

  /// <summary>
  /// Runs one command (wait, hold, release, press, click, type, show) and returns what it prints.
  /// </summary>
  public static string Execute(string line)
  {
    var words = line.Trim().Split(' ', 2);
    var argument = words.Length > 1 ? words[1] : "";
    switch (words[0])
    {
      case "wait":
        for (var frames = Math.Round(double.Parse(argument, CultureInfo.InvariantCulture) * 60); frames > 0 && !Engine.QuitCalled; frames--)
        {
          Engine.Step();
        }
        return "";
      case "hold":
        Engine.Hold(Enum.Parse<KeyCode>(argument, true));
        return "";
      case "release":
        Engine.Release(Enum.Parse<KeyCode>(argument, true));
        return "";
      case "press":
        Execute("hold " + argument);
        Engine.Step();
        return Execute("release " + argument);
      case "click":
        var button = Find<Button>(argument);
        button?.Press();
        return button == null ? $"no button {argument}\n" : "";
      case "type":
        var field = argument.Split(' ', 2);
        var input = Find<TMP_InputField>(field[0]);
        if (input == null)
        {
          return $"no field {field[0]}\n";
        }
        input.text = field.Length > 1 ? field[1] : "";
        return "";
      case "show":
        return Show();
      default:
        return words[0] == "" ? "" : $"unknown command: {line}\n";
    }
  }

  /// <summary>
  /// The cart's state, then every active text, field and button under the canvas.
  /// </summary>
  private static string Show()
  {
    var health = PlayerManager.Instance.PlayerHealth;
    var animator = health.GetComponent<Animator>();
    var switcher = health.GetComponent<CollisionBoxSwitcher>();
    var pose = new[] { switcher.Neutral, switcher.Left, switcher.Right, switcher.Down }.Where(c => c.enabled).Select(c => c.gameObject.name);
    var screen = new StringBuilder();
    screen.AppendLine($"speed {GameManager.instance.CurrentSegmentSpeed:0.0}  score {ScoreManager.Instance.Score:0.0}  lives {health.CurrentHealth} (chickens {health.ChickenArray.Count(c => c.activeSelf)})  invincible {health.IsInvincible}");
    screen.AppendLine($"pose {string.Join("+", pose)}  lean {animator.GetFloat("Blend"):0.00}  duck {animator.GetBool("Duck")}  sparks left {Find<ParticleSystem>("SparklesLeft").emission.enabled} right {Find<ParticleSystem>("SparklesRight").emission.enabled}");
    screen.AppendLine($"grinding {Find<AudioSource>("GrindingSound").isPlaying}  rolling {Find<AudioSource>("RollingSound").isPlaying}  segments {Engine.Objects.Count(o => o.name.EndsWith("Segment(Clone)"))}  track {Engine.Objects.Count(o => o.name == "StraightTrack(Clone)")}");
    Canvas(UIManager.instance.Canvas.transform, screen, "");
    return screen.ToString();
  }

  private static void Canvas(Transform parent, StringBuilder screen, string indent)
  {
    foreach (Transform child in parent)
    {
      var item = child.gameObject;
      var row = item.GetComponent<SingelScoreEntry>();
      var text = item.GetComponent<TMP_Text>();
      var field = item.GetComponent<TMP_InputField>();
      var button = item.GetComponent<Button>();
      var scroll = item.GetComponent<ScrollRect>();
      if (!item.activeSelf)
      {
        continue;
      }
      if (row != null)
      {
        screen.AppendLine($"{indent}{row.Rank.text}. {row.UserName.text}  {row.Score.text}{(row.Background.enabled ? "  <- you" : "")}");
        continue;
      }
      if (text != null && text.enabled)
      {
        screen.AppendLine($"{indent}{item.name}: {text.text}");
      }
      if (field != null)
      {
        screen.AppendLine($"{indent}{item.name}: [{field.text}]");
      }
      if (button != null)
      {
        screen.AppendLine($"{indent}<{item.name}>{(button.enabled ? "" : " (disabled)")}");
      }
      if (scroll != null)
      {
        screen.AppendLine($"{indent}scroll {scroll.verticalNormalizedPosition:0.00}");
      }
      Canvas(child, screen, indent + "  ");
    }
  }

  /// <summary>
  /// The first component of that type on an active live object of that name.
  /// </summary>
  public static T Find<T>(string name) where T : Component =>
    Engine.Objects.Where(o => o.name == name && o.activeInHierarchy).Select(o => o.GetComponent<T>()).FirstOrDefault(c => c != null);
}
