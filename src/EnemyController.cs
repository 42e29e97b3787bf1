/*
 * Empty marker component; on a prefab it makes the catalogue file it as an enemy.
 */
using UnityEngine;

public class EnemyController : MonoBehaviour { }
