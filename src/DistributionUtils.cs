/*
 * Picks 2D positions for toppings within a circle of the given radius. FindPosition forces ring
 * placement for 24 or fewer toppings, which lays pieces on one to three jittered rings chosen by
 * index. Larger counts use best-candidate sampling, which keeps the random candidate that lies
 * farthest from the points already placed. currentPoints is only read here, so the caller must add
 * each returned point if later calls are to spread away from it.
 */
using System.Collections.Generic;
using UnityEngine;

public class DistributionUtils
{

    public static Vector2 FindPosition(DistributionType distroType, int candidateCount, float radius, List<Vector2> currentPoints, int countIndex, int totalToppingCount, float angleOffset)
    {
        // This random point is returned as is only if distroType matches none of the cases below.
        Vector2 pos = Random.insideUnitCircle * radius;

        // Small counts always use rings, whatever type the caller asked for.
        if (totalToppingCount <= 24)
        {
            distroType = DistributionType.ByCount;
        }

        switch (distroType)
        {
            case DistributionType.ManyPieces:
                pos = FindRandomPoint(candidateCount, radius, currentPoints);
                break;
            case DistributionType.FewPieces:
                pos = FindRandomPoint(candidateCount, radius, currentPoints);
                break;
            case DistributionType.ByCount:
                // Given the override above, the sampling branch is reached here only when a caller
                // passes ByCount with more than 24 toppings.
                if (totalToppingCount > 24)
                {
                    pos = FindRandomPoint(candidateCount, radius, currentPoints);
                }
                else
                {
                    pos = RandomByCount(radius, countIndex, totalToppingCount, angleOffset);
                }
                break;
        }

        return pos;
    }

    /// <summary>
    /// The parameters are floats, so int arguments widen and countIndex / totalToppingCount is a
    /// fractional division rather than an integer one.
    /// </summary>
    private static Vector2 RandomByCount(float radius, float countIndex, float totalToppingCount, float angleOffset)
    {
        var pos = Vector2.zero;

        if (totalToppingCount <= 8)
        {
            // With up to 8 toppings there is one ring. For example, total 4 and index 1 gives 90
            // degrees plus angleOffset, with up to 10 degrees of jitter either way.
            float angle = angleOffset + (360f * (countIndex / totalToppingCount)) + Random.Range(-10f, 10f);
            angle *= Mathf.Deg2Rad;
            // x and z draw separate random radii between 0.4 and 0.8 of radius, so the point sits
            // near the angle's ray but not exactly on it.
            float x = Random.Range(radius * 0.4f, radius * 0.8f) * Mathf.Cos(angle);
            float z = Random.Range(radius * 0.4f, radius * 0.8f) * Mathf.Sin(angle);
            pos = new Vector2(x, z);

        }
        else if (totalToppingCount <= 16)
        {
            // Indices 0 through 7 take the outer ring of 8 steps.
            if (countIndex < 8)
            {
                // For 9 to 16 toppings, the outer 8 are spaced every 45 degrees, between 0.6
                // radius and the full radius.
                float angle = angleOffset + (360f * (countIndex / 8f)) + Random.Range(-10f, 10f);
                angle *= Mathf.Deg2Rad;
                float x = Random.Range(radius * 0.6f, radius) * Mathf.Cos(angle);
                float z = Random.Range(radius * 0.6f, radius) * Mathf.Sin(angle);
                pos = new Vector2(x, z);
            }
            else
            {
                // The rest share the inner ring. For example, total 12 and index 10 gives (2/4) *
                // 360 = 180 degrees, between 0.3 and 0.6 radius.
                float angle = angleOffset + (360f * ((countIndex - 8f) / (totalToppingCount - 8f))) + Random.Range(-10f, 10f);
                angle *= Mathf.Deg2Rad;
                float x = Random.Range(radius * 0.3f, radius * 0.6f) * Mathf.Cos(angle);
                float z = Random.Range(radius * 0.3f, radius * 0.6f) * Mathf.Sin(angle);
                pos = new Vector2(x, z);

            }
        }
        else
        {
            // For 17 to 24 toppings there are three rings of 8 steps each: outer from 0.7 to 1,
            // middle from 0.4 to 0.8, and inner from 0.2 to 0.4 of radius.
            if (countIndex < 8)
            {
                float angle = angleOffset + (360f * (countIndex / 8f)) + Random.Range(-10f, 10f);
                angle *= Mathf.Deg2Rad;
                float x = Random.Range(radius * 0.7f, radius) * Mathf.Cos(angle);
                float z = Random.Range(radius * 0.7f, radius) * Mathf.Sin(angle);
                pos = new Vector2(x, z);
            }
            else if (countIndex < 16)
            {
                float angle = angleOffset + (360f * ((countIndex - 8f) / 8f)) + Random.Range(-10f, 10f);
                angle *= Mathf.Deg2Rad;
                float x = Random.Range(radius * 0.4f, radius * 0.8f) * Mathf.Cos(angle);
                float z = Random.Range(radius * 0.4f, radius * 0.8f) * Mathf.Sin(angle);
                pos = new Vector2(x, z);
            }
            else
            {
                // Indices 16 and up take the inner ring. For example, index 20 gives (4/8) * 360 =
                // 180 degrees.
                float angle = angleOffset + (360f * ((countIndex - 16f) / 8f)) + Random.Range(-10f, 10f);
                angle *= Mathf.Deg2Rad;
                float x = Random.Range(radius * 0.2f, radius * 0.4f) * Mathf.Cos(angle);
                float z = Random.Range(radius * 0.2f, radius * 0.4f) * Mathf.Sin(angle);
                pos = new Vector2(x, z);
            }
        }

        return pos;
    }

    // Good for pepperoni and small ingredients that are plentiful
    private static Vector2 FindRandomPoint(int candidateCount, float radius, List<Vector2> currentPoints)
    {
        // This first point is the fallback that is returned when candidateCount is zero or
        // negative.
        Vector2 pos = Random.insideUnitCircle * radius;
        float maxDist = 0f;

        for (int i = 0; i<candidateCount; i++)
        {
            Vector2 candidate = Random.insideUnitCircle * radius;
            // When currentPoints is empty this stays at MaxValue, so the first candidate is
            // chosen.
            float smallestDistToPoint = float.MaxValue;

            for (int j = 0; j<currentPoints.Count; j++)
            {
                float distToPoint = Vector2.Distance(candidate, currentPoints[j]);

                if (distToPoint < smallestDistToPoint)
                {
                    smallestDistToPoint = distToPoint;
                }
            }

            // Because the test is strict, the earlier candidate wins a tie. For example,
            // candidates whose nearest points are 0.3 and 0.5 away give 0.5, so the second
            // candidate is chosen.
            if (smallestDistToPoint > maxDist)
            {
                maxDist = smallestDistToPoint;
                pos = candidate;
            }
        }

        return pos;
    }
}
