/*
 * Component with no behaviour; its Start and Update are empty.
 */
using UnityEngine;

public class PlayerCollisionDetector : MonoBehaviour
{
    private void Start()
    {
    }

    private void Update()
    {
    }
}
