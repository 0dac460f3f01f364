using UnityEngine;

/// <summary>
/// Scene singleton that lays segments end to end ahead of the cart; the segments scroll and clear
/// themselves.
/// </summary>
public class SegmentSpawner : MonoBehaviour
{
  public static SegmentSpawner instance;

  /// <summary>
  /// Set until the game starts, so the title screen shows no obstacles.
  /// </summary>
  public bool SpawnOnlyHarmlessSegments = true;
  [SerializeField] private GameObject[] harmlessSegments;
  [SerializeField] private GameObject[] harmfulSegments;
  [SerializeField] private float segmentLength = 20;
  [Tooltip("How far ahead of the spawner segments are laid.")]
  [SerializeField] private float spawnDistance = 60;

  private Transform lastSegment;

  /// <summary>
  /// A second instance removes only this component, leaving its GameObject in place.
  /// </summary>
  private void Awake()
  {
    if (instance == null)
    {
      instance = this;
    }
    else
    {
      Destroy(this);
    }
  }

  // Update is called once per frame
  void Update()
  {
    // The first segment starts at the spawner; each next one starts where the last one ends.
    while (lastSegment == null || lastSegment.position.z - transform.position.z < spawnDistance)
    {
      var position = lastSegment == null ? transform.position : lastSegment.position - Vector3.back * segmentLength;
      lastSegment = Instantiate(PickSegment(), position, Quaternion.identity).transform;
    }
  }

  /// <summary>
  /// Random pick among the harmless segments, or among all while harmful ones are allowed.
  /// </summary>
  private GameObject PickSegment()
  {
    var count = harmlessSegments.Length + (SpawnOnlyHarmlessSegments ? 0 : harmfulSegments.Length);
    var index = Random.Range(0, count);
    return index < harmlessSegments.Length ? harmlessSegments[index] : harmfulSegments[index - harmlessSegments.Length];
  }
}
