/*
 * Serializable pair of a prefab and an integer count.
 */
using UnityEngine;

[System.Serializable]
public struct SpawnInstruction
{
  public GameObject prefab;
  public int count;
}
