/*
 * Checks DistributionUtils.FindPosition, which picks a 2D spot inside a circle of a given radius
 * for one piece out of a set. Small counts go on rings, eight pieces spread by angle from an
 * offset, and large counts choose a spot away from the pieces already placed. SetUp fixes the
 * random seed so every run sees the same draws.
 */
using System.Collections.Generic;
using NUnit.Framework;
using UnityEngine;

public class DistributionUtilsTests
{
    [SetUp]
    public void SetUp()
    {
        Random.InitState(1234);
    }

    // Up to 24 pieces go in rings whatever type is asked: (pieces, index, inner, outer) as fractions of the radius.
    [TestCase(8, 0, 0.4f, 0.8f)]
    [TestCase(8, 7, 0.4f, 0.8f)]
    [TestCase(12, 3, 0.6f, 1f)]
    [TestCase(12, 10, 0.3f, 0.6f)]
    [TestCase(24, 2, 0.7f, 1f)]
    [TestCase(24, 12, 0.4f, 0.8f)]
    [TestCase(24, 20, 0.2f, 0.4f)]
    public void SmallCounts_PlacePiecesOnRings(int pieces, int index, float inner, float outer)
    {
        const float radius = 2f;
        // Placement is random, so each case draws 20 times; the 1e-4 slack allows float error
        // right at a ring's edge.
        for (int i = 0; i < 20; i++)
        {
            Vector2 pos = DistributionUtils.FindPosition(DistributionType.ManyPieces, 100, radius, new List<Vector2>(), index, pieces, 0);
            Assert.That(pos.magnitude, Is.InRange(inner * radius - 1e-4f, outer * radius + 1e-4f));
        }
    }

    [Test]
    public void EightPieces_SpreadRoundTheCircleFromOffset()
    {
        for (int index = 0; index < 8; index++)
        {
            Vector2 pos = DistributionUtils.FindPosition(DistributionType.ByCount, 100, 1f, new List<Vector2>(), index, 8, 90f);
            // With 8 pieces and a 90° offset, piece i is expected near 90 + 45·i degrees, so piece
            // 2 sits near 180°; 30° of slack allows jitter.
            float expected = 90f + 45f * index;
            Assert.That(Mathf.Abs(Mathf.DeltaAngle(Mathf.Atan2(pos.y, pos.x) * Mathf.Rad2Deg, expected)), Is.LessThan(30f), "piece " + index);
        }
    }

    [Test]
    public void LargeCounts_PickCandidateFarFromPlacedPieces()
    {
        var placed = new List<Vector2> { new Vector2(1, 0), new Vector2(0.7f, 0.7f), new Vector2(0.7f, -0.7f) };

        for (int i = 0; i < 10; i++)
        {
            // Index 30 of 30, with all three placed points on the right (x ≥ 0.7): the pick must
            // fall inside the unit circle and well to the left, at x < -0.3.
            Vector2 pos = DistributionUtils.FindPosition(DistributionType.ByCount, 100, 1f, placed, 30, 30, 0);
            Assert.LessOrEqual(pos.magnitude, 1f);
            Assert.Less(pos.x, -0.3f);
        }
    }
}
