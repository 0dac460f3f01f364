/*
 * Destroys its game object once the assigned particle system stops playing.
 */
using UnityEngine;

public class DestroyOnParticleFinish : MonoBehaviour
{
    public ParticleSystem ParticleSystem;
    void Update()
    {
        if (!ParticleSystem.isPlaying)
        {
            Destroy(gameObject);
        }
    }
}
