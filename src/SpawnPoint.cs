using UnityEngine;
using System.Collections.Generic;

public class SpawnPoint : MonoBehaviour
{
    public SpawnType type;
    public SpawnScale scale;
    public AmbientType ambient;

    SpawnObject spawnObject;

    static Dictionary<SpawnScale, float> m_SpawnPointScale = new Dictionary<SpawnScale, float>
    {
        { SpawnScale.Small, 0.075f },
        { SpawnScale.Medium, 0.15f },
        { SpawnScale.Large, 0.20f }
    };

    public static void SetSpawnPointScaleWeight(Dictionary<SpawnScale, float> spawnPointScale)
    {
        m_SpawnPointScale = spawnPointScale;
    }

    public static float GetSpawnPointScale(SpawnScale scale)
    {
        return m_SpawnPointScale[scale];
    }

    public static float MaxSpawnCount(SpawnScale scale)
    {
        // How many of the smallest spawns fit on a point of this scale, by area.
        float ratio = m_SpawnPointScale[scale] / m_SpawnPointScale[SpawnScale.Small];
        return ratio * ratio;
    }

    public virtual void Awake()
    {
        // Null when the catalogue has nothing for this slot: then the point spawns nothing.
        spawnObject = LevelGenerator.Instance.GetRndSpawnObject(type, scale, ambient);
    }

    public void Spawn()
    {
        if (spawnObject == null || Random.value >= spawnObject.instantiateProbability)
        {
            return;
        }

        // Turned about the up axis within the object's rotation cone, as its gizmo draws it.
        float angle = Random.Range(-180f, 180f) * spawnObject.rotationCone;
        GameObject go = Instantiate(spawnObject.gameObject, transform.position, Quaternion.AngleAxis(angle, Vector3.up) * transform.rotation);
        go.transform.SetParent(transform.parent);

        float weight = spawnObject.GetWeight();
        LevelGenerator.Instance.globalBalanceLevel += weight;
        if (weight < 0)
        {
            LevelGenerator.Instance.obstacleCounter++;
        }
    }
}
