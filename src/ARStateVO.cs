/*
 * Holds an AR flag and two viewed statuses as one value, equal only when all three fields match.
 */
using UnityEngine;

public struct ARStateVO : System.IEquatable<ARStateVO>
{
	public bool arEnabled;
	public ViewedStatus pizzaViewStatus, planeViewStatus;

	public ARStateVO(bool arEnabled, ViewedStatus pizzaViewStatus, ViewedStatus planeViewStatus)
	{
		this.arEnabled = arEnabled;
		this.pizzaViewStatus = pizzaViewStatus;
		this.planeViewStatus = planeViewStatus;
	}

	public override bool Equals(object obj)
	{
		// Anything not a boxed ARStateVO, null included, is unequal.
		return obj is ARStateVO && Equals((ARStateVO)obj);
	}

	public bool Equals(ARStateVO other)
	{
		return arEnabled == other.arEnabled && pizzaViewStatus == other.pizzaViewStatus && planeViewStatus == other.planeViewStatus;
	}

	public override int GetHashCode()
	{
		// XOR keeps equal values hashing alike; swapped statuses hash the same but Equals still
		// separates them.
		return (
			arEnabled.GetHashCode() ^
			pizzaViewStatus.GetHashCode() ^
			planeViewStatus.GetHashCode()
		);
	}

	public static bool operator ==(ARStateVO x, ARStateVO y)
	{
		return (
			x.arEnabled == y.arEnabled &&
			x.pizzaViewStatus == y.pizzaViewStatus &&
			x.planeViewStatus == y.planeViewStatus
		);
	}

	public static bool operator !=(ARStateVO x, ARStateVO y)
	{
		// Built on == so both operators always agree.
		return !(x == y);
	}
}
