/*
 * Moves this object toward negative Z each frame at the current segment speed.
 */
using UnityEngine;

public class ObjectMover : MonoBehaviour
{


  void Start()
  {

  }

  void Update()
  {
    transform.position += Vector3.back * Time.deltaTime * GameManager.instance.CurrentSegmentSpeed;
  }
}
