// Stand-in for the game's RoundManager: the facility's powered lights and the spawned creatures.
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

public class RoundManager : NetworkBehaviour
{
    public static RoundManager Instance;

    public List<Light> allPoweredLights = new();
    public List<EnemyAI> SpawnedEnemies = new();

    private void Awake() => Instance = this;
}
