// Stand-ins for the game's own types that the plug-in reads by name through GlassReflection: the run's
// level count, the level kind, level generation, the level's points and rooms, the local player, the
// enemies' investigate call, and one of the objects that glass may not lie on.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Photon.Pun;
using UnityEngine;

public class RunManager : MonoBehaviour
{
    public static RunManager? instance;
    public int levelsCompleted;
    public bool levelIsRun;

    private void Awake() => instance = this;
}

public static class SemiFunc
{
    public static bool RunIsLevel() => RunManager.instance != null && RunManager.instance.levelIsRun;
}

public class LevelGenerator : MonoBehaviour
{
    public bool Generated;

    // Kept out of line so that a Harmony patch reaches every call.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void GenerateDone() => Generated = true;
}

public class LevelPoint : MonoBehaviour
{
    public bool Truck;
}

public class RoomVolume : MonoBehaviour
{
}

public class ExtractionPoint : MonoBehaviour
{
}

public class ValuableObject : MonoBehaviour
{
}

/// <summary>instance is the local player's avatar; the others' avatars have their actors' PhotonViews.</summary>
public class PlayerAvatar : MonoBehaviour
{
    public static PlayerAvatar? instance;
    public bool isCrouching;
    public bool isSprinting;
    public bool isGrounded = true;
}

public class EnemyDirector : MonoBehaviour
{
    public static EnemyDirector? instance;
    public readonly List<(Vector3 Position, float Radius, float Time)> Investigations = new();

    private void Awake() => instance = this;

    public void SetInvestigate(Vector3 position, float radius) => Investigations.Add((position, radius, Time.time));
}
