/*
 * Drops the points of a sauce spline onto physics surfaces below them and writes the points back
 * to the spline. PlaceSauce gives each point a random size and a small horizontal jitter before
 * casting down. UpdateSauce reprojects the points unchanged, but only while needsUpdate is set,
 * which RebuildMesh does after rebuilding the spline and tube. Without a spline assigned, every
 * call returns without effect.
 */
using UnityEngine;
using Dreamteck.Splines;
using UnityEngine.Events;

public class Sauce : MonoBehaviour
{
    // Inspector assigned
    [SerializeField] private SplineComputer spline;
    [SerializeField] private TubeGenerator tube;

    // value used to skew topping mounding etc
    private float minThick = 7e-3f;
    private float maxThick = 8e-3f;
    /// <summary>
    /// Horizontal jitter of up to ±0.005 on x and z, applied by PlaceSauce only.
    /// </summary>
    private float positionMod = 5e-3f;

    /// <summary>
    /// Lowers each landed point by 0.001 before the clearance is added.
    /// </summary>
    private Vector3 heightFudge = new Vector3(0, -1e-3f, 0);

    /// <summary>
    /// Starts true, so a first UpdateSauce reprojects; both placement methods clear it, and
    /// RebuildMesh sets it again.
    /// </summary>
    private bool needsUpdate = true;

    // Start is called before the first frame update
    private void Start()
    {
        if (spline != null)
        {
            // The tube mesh is generated from this spline.
            tube.computer = spline;
        }
    }

    public void Rebuild()
    {
        if (spline != null)
        {
            spline.RebuildImmediate();
        }
    }

    public void PlaceSauce(int layerMask, float spawnClearance)
    {
        if(spline == null)
        {
            needsUpdate = false;
            return;
        }

        // Works on a copy of the points in world space; each edited point is stored back into the
        // array, which SetPoints then writes to the spline.
        var points = spline.GetPoints(SplineComputer.Space.World);

        for (int i = 0; i < points.Length; i++)
        {
            var point = points[i];

            point.size = Random.Range(minThick, maxThick);

            // The cast starts 1 above the point and reaches 2, so surfaces from 1 above to 1 below
            // are found. Example: point y = 0.05, hit y = 0.02, clearance 0.003 gives a final y of
            // 0.02 - 0.001 + 0.003 = 0.022.
            Vector3 spawnPosition = point.position + new Vector3(Random.Range(-positionMod, positionMod), 1f, Random.Range(-positionMod, positionMod));

            RaycastHit hit = new RaycastHit();
            if (Physics.Raycast(spawnPosition, Vector3.down, out hit, 2, layerMask))
            {
                spawnPosition = hit.point;
                Vector3 fudgedPosition = spawnPosition + heightFudge;
                fudgedPosition.y += spawnClearance;
                point.SetPosition(fudgedPosition);
            }
            else
            {
                // On a miss, the point keeps its original position but still gets its new random
                // size.
                Debug.LogWarning("Didn't hit a physics surface");
            }

            points[i] = point;
        }

        spline.SetPoints(points, SplineComputer.Space.World);
        needsUpdate = false;
    }

    public void UpdateSauce(int layerMask, float spawnClearance)
    {
        if (needsUpdate && spline != null)
        {
            var points = spline.GetPoints(SplineComputer.Space.World);

            for (int i = 0; i < points.Length; i++)
            {
                var point = points[i];


                // Casts from 1 unit straight above the point, with no jitter and no size change.
                Vector3 position = point.position + Vector3.up;

                RaycastHit hit = new RaycastHit();
                if (Physics.Raycast(position, Vector3.down, out hit, 2, layerMask))
                {
                    position = hit.point;
                    Vector3 fudgedPosition = position + heightFudge;
                    fudgedPosition.y += spawnClearance;
                    point.SetPosition(fudgedPosition);
                }
                else
                {
                    Debug.LogWarning("Didn't hit a physics surface");
                }

                points[i] = point;
            }

            spline.SetPoints(points, SplineComputer.Space.World);
            needsUpdate = false;
        }
    }


    /// <summary>
    /// Rebuilds the spline, then the tube from it, and sets needsUpdate so that the next
    /// UpdateSauce reprojects the points.
    /// </summary>
    public void RebuildMesh()
    {
        if(spline == null)
        {
            return;
        }

        spline.RebuildImmediate();
        tube.RebuildImmediate(true);

        needsUpdate = true;
    }
}
