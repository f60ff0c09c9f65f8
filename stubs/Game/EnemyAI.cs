// Stand-in for the game's EnemyAI and EnemyType. HitEnemyServerRpc takes the hit's force off the creature's HP; it is
// dead at 0.
using System.Runtime.CompilerServices;
using Unity.Netcode;
using UnityEngine;

public class EnemyAI : NetworkBehaviour
{
    public EnemyType enemyType;
    public int enemyHP;
    public bool isEnemyDead;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void HitEnemyServerRpc(int force, int playerWhoHit)
    {
        enemyHP -= force;
        if (enemyHP <= 0) isEnemyDead = true;
    }
}

public class EnemyType : ScriptableObject
{
    public string enemyName;
}
