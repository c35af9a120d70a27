using System;

using NUnit.Framework;

using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Tools.Math
{
/// <summary>
/// Numerical integration methods. 
/// </summary>
public class Integration
{
/// <summary>
/// Compute the value of the integral of y from <paramref name="indexStart"/> to 
/// <paramref name="indexEnd"/> using the trapezoidal approximation. 
/// </summary>
/// <param name="y"></param>
/// <param name="indexStart"></param>
/// <param name="indexEnd"></param>
/// <param name="timeStep_ms"></param>
/// <param name="integral"></param>
/// <returns>
/// Returns null if successful, or a C# string explaining the failure. 
/// </returns>
public static string TrapezoidalRule(double[]  y,
								uint      indexStart,
								uint      indexEnd,
								double    timeStep_ms,	// disance between trapezoids on x-axis
								out double    integral
				)
	{
	integral = double.NaN;
	
	if (y == null)
		return "y is null";
		
	if (timeStep_ms < 0 || double.IsNaN(timeStep_ms))
		return "invalid timeStep_ms";
		
	if (indexEnd <= indexStart || indexEnd >= y.Length)
		return "invalid integration indices";

	integral = 0;	
	for (uint i = indexStart; i < indexEnd; i++)
		integral += timeStep_ms * (y[i] + y[i+1])/2;
	
	return null;
	}
}

}
