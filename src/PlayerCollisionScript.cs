/*
 * Base for trigger reactions: subclasses run OnPlayerCollision when a collider tagged as the
 * player enters.
 */
using UnityEngine;

public abstract class PlayerCollisionScript : MonoBehaviour
{
    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.CompareTag(PlayerManager.PlayerTag))
        {
            OnPlayerCollision();
        }
    }

    protected abstract void OnPlayerCollision();
}
