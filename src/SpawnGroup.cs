/*
 * Serializable spawn instruction array with a border proportion limited to 0–1 in the Inspector.
 */
using UnityEngine;

[System.Serializable]
public struct SpawnGroup
{
  public SpawnInstruction[] spawnInstructions;

  [Range(0, 1)]
  public float borderProportion;
}
