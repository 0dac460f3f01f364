// Stand-in for the Unity engine, which can't run here: UI components, events and TextMesh Pro text,
// with no layout or drawing behind them.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace UnityEngine.Events
{
  public delegate void UnityAction();

  public class UnityEvent
  {
    private readonly List<UnityAction> listeners = new List<UnityAction>();

    public void AddListener(UnityAction call) => listeners.Add(call);

    public void Invoke() => listeners.ToList().ForEach(listener => listener());

    /// <summary>
    /// A copy whose listeners call the counterparts that map gives for their targets.
    /// </summary>
    internal UnityEvent Clone(Func<object, object> map)
    {
      var copy = new UnityEvent();
      foreach (var listener in listeners)
      {
        copy.listeners.Add(listener.Target == null ? listener : (UnityAction)Delegate.CreateDelegate(typeof(UnityAction), map(listener.Target), listener.Method));
      }
      return copy;
    }
  }
}

namespace UnityEngine.UI
{
  public class Button : Behaviour
  {
    public UnityEvent onClick = new UnityEvent();

    /// <summary>
    /// A press reaches the listeners only while the button is enabled and shown.
    /// </summary>
    public void Press()
    {
      if (enabled && gameObject.activeInHierarchy)
      {
        onClick.Invoke();
      }
    }
  }

  public class Image : Behaviour { }

  public class ScrollRect : Behaviour
  {
    public float verticalNormalizedPosition = 1;
  }

  public static class LayoutRebuilder
  {
    public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
  }
}

namespace TMPro
{
  public class TMP_Text : Behaviour
  {
    public string text = "";
  }

  public class TMP_InputField : Behaviour
  {
    public string text = "";
  }
}
