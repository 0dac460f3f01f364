/*
 * Destroys its own game object when the player enters its trigger.
 */
using UnityEngine;

public class DestroyOnPlayerCollision : PlayerCollisionScript
{
    protected override void OnPlayerCollision()
    {
        Destroy(gameObject);
    }
}
