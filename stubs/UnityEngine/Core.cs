// Stand-in for the Unity engine, which can't run here: values, time, input, randomness, logging,
// saved preferences, JSON, attributes, and the components with no renderer behind them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
  public struct Vector3
  {
    public float x, y, z;
    public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    public static Vector3 back => new Vector3(0, 0, -1);
    public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
  }

  public struct Vector2Int
  {
    public int x, y;
    public Vector2Int(int x, int y) { this.x = x; this.y = y; }
    public static Vector2Int zero => new Vector2Int(0, 0);
    public static Vector2Int up => new Vector2Int(0, 1);
    public static Vector2Int right => new Vector2Int(1, 0);
    public static Vector2Int down => new Vector2Int(0, -1);
    public static Vector2Int left => new Vector2Int(-1, 0);
    public static Vector2Int operator +(Vector2Int a, Vector2Int b) => new Vector2Int(a.x + b.x, a.y + b.y);
  }

  public struct Quaternion
  {
    public static Quaternion identity => default;
  }

  public struct Color
  {
    public float r, g, b, a;
    public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
    public static Color white => new Color(1, 1, 1, 1);
  }

  public static class Mathf
  {
    public static float Lerp(float a, float b, float t) => a + (b - a) * Math.Clamp(t, 0, 1);
  }

  public static class Random
  {
    private static System.Random random = new System.Random();
    public static void InitState(int seed) => random = new System.Random(seed);
    public static float Range(float minInclusive, float maxInclusive) => minInclusive + (float)random.NextDouble() * (maxInclusive - minInclusive);
    public static int Range(int minInclusive, int maxExclusive) => random.Next(minInclusive, maxExclusive);
  }

  /// <summary>
  /// Each frame is 1/60 s of game time, and real time advances with the frames.
  /// </summary>
  public static class Time
  {
    public static float deltaTime => 1f / 60;
    internal static float now => Engine.frame / 60f;
  }

  public class WaitForSecondsRealtime
  {
    internal readonly float until;
    public WaitForSecondsRealtime(float time) => until = Time.now + time;
  }

  public enum KeyCode { A, D, S, LeftArrow, RightArrow, DownArrow, Escape, F3 }

  public static class Input
  {
    internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>();
    public static bool GetKey(KeyCode key) => held.Contains(key);
    public static bool GetKeyDown(KeyCode key) => down.Contains(key);
  }

  public static class Debug
  {
    public static void Log(object message) => Console.WriteLine(message);
  }

  public static class Application
  {
    public static void Quit() => Engine.QuitCalled = true;
  }

  /// <summary>
  /// Kept in a JSON file, at PLAYERPREFS_PATH when that is set.
  /// </summary>
  public static class PlayerPrefs
  {
    private static string FilePath => Environment.GetEnvironmentVariable("PLAYERPREFS_PATH")
      ?? System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "playerprefs.json");

    private static Dictionary<string, string> Read() =>
      File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new Dictionary<string, string>();

    public static string GetString(string key) => Read().GetValueOrDefault(key, "");

    public static void SetString(string key, string value)
    {
      var prefs = Read();
      prefs[key] = value;
      Directory.CreateDirectory(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(FilePath)));
      File.WriteAllText(FilePath, JsonSerializer.Serialize(prefs));
    }
  }

  public static class JsonUtility
  {
    public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, new JsonSerializerOptions { IncludeFields = true });
  }

  public class SerializeField : Attribute { }
  public class HideInInspector : Attribute { }
  public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
  public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }

  /// <summary>
  /// Nothing is drawn: there is no renderer.
  /// </summary>
  public static class Gizmos
  {
    public static Color color { get; set; }
    public static void DrawCube(Vector3 center, Vector3 size) { }
  }

  /// <summary>
  /// A trigger box at the transform's position, localScale in size.
  /// </summary>
  public class Collider : Behaviour
  {
    internal bool Overlaps(Collider other)
    {
      Vector3 a = transform.position, b = other.transform.position, sa = transform.localScale, sb = other.transform.localScale;
      return Math.Abs(a.x - b.x) * 2 < sa.x + sb.x && Math.Abs(a.y - b.y) * 2 < sa.y + sb.y && Math.Abs(a.z - b.z) * 2 < sa.z + sb.z;
    }
  }

  /// <summary>
  /// Keeps the parameters it is given, so they can be read back.
  /// </summary>
  public class Animator : Behaviour
  {
    private readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
    public void SetFloat(string name, float value) => parameters[name] = value;
    public void SetBool(string name, bool value) => parameters[name] = value;
    public float GetFloat(string name) => (float)parameters.GetValueOrDefault(name, 0f);
    public bool GetBool(string name) => (bool)parameters.GetValueOrDefault(name, false);
  }

  /// <summary>
  /// Plays from creation until main.duration has passed, or until stopped.
  /// </summary>
  public class ParticleSystem : Component
  {
    private bool playing, emitting = true;
    private float startTime, duration = 5;

    internal override void Init() => Play();
    public bool isPlaying => playing && Time.now - startTime < duration;
    public void Play() { playing = true; startTime = Time.now; }
    public void Stop() => playing = false;
    public EmissionModule emission => new EmissionModule { system = this };
    public MainModule main => new MainModule { system = this };

    public struct EmissionModule
    {
      internal ParticleSystem system;
      public bool enabled { get => system.emitting; set => system.emitting = value; }
    }

    public struct MainModule
    {
      internal ParticleSystem system;
      public float duration { get => system.duration; set => system.duration = value; }
    }
  }

  /// <summary>
  /// Plays silently: isPlaying holds until the clip's end, from time, at pitch.
  /// </summary>
  public class AudioSource : Behaviour
  {
    private bool playing;
    private float startTime;
    public AudioClip clip;
    public float time;
    public float pitch = 1;

    public bool isPlaying => playing && time + (Time.now - startTime) * pitch < clip.length;
    public void Play() { playing = true; startTime = Time.now; }
    public void Stop() => playing = false;
  }

  public class AudioClip : Object
  {
    public float length { get; private set; }
    public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
      new AudioClip { name = name, length = (float)lengthSamples / frequency };
  }
}
