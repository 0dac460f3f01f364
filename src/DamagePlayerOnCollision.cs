/*
 * Takes HealtDamage health from the player when the player enters this trigger.
 */
using UnityEngine;

public class DamagePlayerOnCollision : PlayerCollisionScript
{
    public int HealtDamage = 1;
    protected override void OnPlayerCollision()
    {
        PlayerManager.Instance.PlayerHealth.ChangeHealth(-HealtDamage);
    }
}
