/*
 * On Start, spawns pointCount copies of prefab one at a time, waiting delayBetweenInstantiate
 * seconds between copies, and records each position in a local list.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DistributionTest : MonoBehaviour
{
    public GameObject prefab;
    public int pointCount = 20;
    public float radius = 20f;
    public int candidates = 10;
    public float delayBetweenInstantiate = 1f;

    void Start()
    {
        StartCoroutine(CreatePointsRoutine());
    }

    private IEnumerator CreatePointsRoutine()
    {
        List<Vector2> points = new List<Vector2> (  );

        for (int i = 0; i < pointCount; i++)
        {
            // Each point is the origin, so the list holds pointCount zero vectors.
            Vector2 newPos = Vector2.zero;
            points.Add(newPos);

            GameObject.Instantiate(prefab, newPos, Quaternion.identity);

            yield return new WaitForSeconds(delayBetweenInstantiate);
        }
    }
}
