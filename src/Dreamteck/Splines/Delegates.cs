/*
 * Two parameterless void delegate types in the Dreamteck.Splines namespace.
 */
using UnityEngine;
using Dreamteck.Splines;

namespace Dreamteck.Splines
{
    public delegate void EmptySplineHandler();
    public delegate void SplineReachHandler();
}
