/*
 * Describes a spawnable prefab by type, scale and ambient, and gives the balance weight it
 * contributes. LevelGenerator loads these prefabs, calls Init to correct the type and sets the
 * per-scale weight table they read. Obstacle types weigh negative, scaled by LevelGenerator's
 * obstacleBalanceWeight. On a spawned instance the component removes itself in Start.
 */
using UnityEngine;
using System.Collections.Generic;

public enum SpawnType { Undefined, Enemy, Boss, Trap, Deco, Loot }

public enum SpawnScale { Small, Medium, Large }

public enum AmbientType { Default }

public class SpawnObject : MonoBehaviour
{

    [Range(0f, 1f)]
    public float instantiateProbability = 1;

    public SpawnScale scale;
    public SpawnType type;
    public AmbientType ambient;

    [Range(0f, 1f)]
    public float rotationCone = 0.5f;

    [Range(0f, 0.5f)]
    public float spawnBoundary;



    /// <summary>
    /// The defaults match LevelGenerator's spawnWeight. SetSpawnWeight replaces this with the
    /// caller's dictionary by reference.
    /// </summary>
    static Dictionary<SpawnScale, float> m_SpawnWeight = new Dictionary<SpawnScale, float>
    {
        { SpawnScale.Small, 1f },
        { SpawnScale.Medium, 4f },
        { SpawnScale.Large, 10f }
    };

    public static void SetSpawnWeight(Dictionary<SpawnScale, float> spawnWeight)
    {
        m_SpawnWeight = spawnWeight;
    }

    void Start()
    {
        // Removes only this component; the game object stays.
        DestroyImmediate(this);
    }

    public void Init()
    {
        // Boss is checked first, so a prefab with both controllers counts as Boss. With neither
        // controller, the inspector type stays.
        BossController bossCheck = gameObject.GetComponent<BossController>();
        if (bossCheck != null)
        {
            type = SpawnType.Boss;
            return;
        }
        EnemyController enemyCheck = gameObject.GetComponent<EnemyController>();
        if (enemyCheck != null)
        {
            type = SpawnType.Enemy;
            return;
        }
    }

    /// <summary>
    /// A Medium Trap at difficulty 2 gives -4 * 0.5 = -2. Enemy, Loot and Deco return the plain
    /// weight.
    /// </summary>
    public float GetWeight()
    {
        if ((type == SpawnType.Boss || type == SpawnType.Undefined || type == SpawnType.Trap))
        {
            return -m_SpawnWeight[scale] * LevelGenerator.Instance.obstacleBalanceWeight;
        }
        return m_SpawnWeight[scale];
    }

    /// <summary>
    /// Deco and Boss weigh zero here; Enemy and Loot return the plain weight.
    /// </summary>
    public static float GetWeight(SpawnScale scale, SpawnType type)
    {
        if (type == SpawnType.Deco || type == SpawnType.Boss)
        {
            return 0;
        }
        else if (type == SpawnType.Undefined || type == SpawnType.Trap)
        {
            return -m_SpawnWeight[scale] * LevelGenerator.Instance.obstacleBalanceWeight;
        }

        return m_SpawnWeight[scale];
    }

    void OnDrawGizmosSelected()
    {
        float size = SpawnPoint.GetSpawnPointScale(scale);

        //draw sphere to indicate the size of the spawnpoint this object uses
        Gizmos.color = new Color(0, 0, 1, 0.2f);
        Gizmos.DrawSphere(transform.position, size / 2);

        // With rotationCone 0.5, count is 5 and i runs from -2.5 to 2.5 in steps of 0.5, at 36
        // degrees per unit. That draws 11 lines from -90 to 90 degrees, and in general the fan
        // spans ±180 * rotationCone.
        int count = (int)(rotationCone * 10);
        for (float i = -rotationCone * count; i < rotationCone * (count + 1.0001f); i += rotationCone)
        {
            Vector3 dir = (Quaternion.AngleAxis((180f / count) * i, Vector3.up) * transform.forward);
            Gizmos.DrawLine(transform.position + Vector3.up * size / 4, transform.position + dir * size + Vector3.up * size / 4);
        }

        if (spawnBoundary != 0)
        {
            // A spawnBoundary of 0.25 halves the diameter of the inner sphere.
            size *= 1 - spawnBoundary * 2;
            Gizmos.color = new Color(0, 0, 1, 0.5f);
            Gizmos.DrawSphere(transform.position, size / 2);
        }
    }
}
