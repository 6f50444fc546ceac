/*
 * Converts an angle from degrees to radians by multiplying it by π/180.
 */
using UnityEngine;

public class MathUtils
{
	public MathUtils ()
	{
	}
	
	public static double ConvertToRadians(double angle)
	{
		return (Mathf.PI/180) * angle;
	}
}
