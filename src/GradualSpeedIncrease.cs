using UnityEngine;

/// <summary>
/// Raises cart speed each frame while speed changes are allowed.
/// </summary>
public class GradualSpeedIncrease : MonoBehaviour
{
    public float SpeedChangePerSecond = 0.1f;
    public bool IsInPercent;
    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

        var speed = SpeedChangePerSecond;
        // In percent mode the rate compounds: 0.1 at speed 40 adds 4 per second.
        if (IsInPercent)
        {
            speed = GameManager.instance.CurrentSegmentSpeed * SpeedChangePerSecond;
        }
        // Scaled by frame time so the rate holds at any frame rate.
        GameManager.instance.ChangeSpeed(speed * Time.deltaTime);

    }
}
