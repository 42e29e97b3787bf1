/*
 * Empty marker component; on a prefab it makes the catalogue file it as a boss.
 */
using UnityEngine;

public class BossController : MonoBehaviour { }
