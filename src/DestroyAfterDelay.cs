using UnityEngine;

/// <summary>
/// Removes its own GameObject Delay seconds after it starts, for short-lived effects.
/// </summary>
public class DestroyAfterDelay : MonoBehaviour
{
    public float Delay = 2;
    // Start is called before the first frame update
    void Start()
    {
        Destroy(this.gameObject, Delay);
    }
}
