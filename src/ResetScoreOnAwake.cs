/*
 * Resets the score through ScoreManager when its object wakes.
 */
using UnityEngine;

public class ResetScoreOnAwake : MonoBehaviour
{
    private void Awake()
    {
        ScoreManager.Instance.Reset();
    }
}
