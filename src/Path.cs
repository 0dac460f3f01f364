/*
 * Lays straight track prefabs on a grid of 10-unit cells, one per PlaceNextSegment call; Start
 * places initalStepCount of them. Each Segment holds a cell and a direction. GetNextPosition moves
 * the current segment one cell along its direction, and a new north-facing segment is then made at
 * that cell, so track runs north from the origin.
 */
using System.Collections.Generic;
using UnityEngine;

public class Path : MonoBehaviour
{
  [SerializeField] private GameObject straightTrackPrefab;
  [SerializeField] private GameObject curvedTrackPrefab;
  [Tooltip("Count of segments that will be generated on start.")]
  [SerializeField] private int initalStepCount;



  private Queue<Segment> segments;
  private Segment currentSegment;
  private const float segmentSize = 10;
  private void Start()
  {
    for (int i = 0; i < initalStepCount; i++)
    {
      PlaceNextSegment();
    }
  }

  public void PlaceNextSegment()
  {
    if (currentSegment == null)
    {
      // The first call begins at cell (0,0) facing north.
      currentSegment = new Segment(Vector2Int.zero, Direction.North);
    }


    var newPos = GetWorldPosition(currentSegment.position);
    Random.Range(0, System.Enum.GetNames(typeof(Direction)).Length);
    Instantiate(straightTrackPrefab, newPos, Quaternion.identity);

    var position = GetNextPosition(currentSegment);


    currentSegment = new Segment(position, Direction.North);
  }

  /// <summary>
  /// Places each piece at its cell's centre; cell (2,3) maps to world (25, 0, 35).
  /// </summary>
  private Vector3 GetWorldPosition(Vector2Int graphPosition) => new Vector3(5 + graphPosition.x * segmentSize, 0, 5 + graphPosition.y * segmentSize);

  private Vector2Int GetNextPosition(Segment segment)
  {
    var dir = segment.direction;
    switch (dir)
    {
      case Direction.North:
        // The current segment's position is changed in place as well as returned.
        return currentSegment.position += Vector2Int.up;
      case Direction.East:
        return currentSegment.position += Vector2Int.right;
      case Direction.South:
        return currentSegment.position += Vector2Int.down;
      case Direction.West:
        return currentSegment.position += Vector2Int.left;
      default:
        return segment.position;
    }
  }

  private void OnDrawGizmos()
  {
    Gizmos.color = Color.white;
  }

  enum Direction
  {
    North = 0,
    East = 1,
    South = 2,
    West = 3
  }
  class Segment
  {
    public Vector2Int position;
    public List<Segment> neighbors = new List<Segment>();
    public Direction direction;

    public Segment(Vector2Int position, Direction direction)
    {
      this.position = position;
      this.direction = direction;
    }
  }
}
