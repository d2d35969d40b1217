using System;

namespace Neurotec.Surveillance.Encoding
{
	/// <summary>
	/// Enumeration specifying possible scaling methods.
	/// </summary>
	[Serializable]
	public enum NScaleMethod
	{
		/// <summary>
		/// Scaling method indicator. Indicates nearest neighbor scale method.
		/// </summary>
		NearestNeighbor = 1,

		/// <summary>
		/// Scaling method indicator. Indicates linear scale method.
		/// </summary>
		Linear = 2,
		
		/// <summary>
		/// Scaling method indicator. Indicates cubic scale method.
		/// </summary>
		Cubic = 3,
		
		/// <summary>
		/// Scaling method indicator. Indicates cubic spline scale method.
		/// </summary>
		CubicSpline = 4,
		
		/// <summary>
		/// Scaling method indicator. Indicates cubic Catmull-Rom scale method.
		/// </summary>
		CubicCatmullRom = 5,
		
		/// <summary>
		/// Scaling method indicator. Indicates cubic B05C03 scale method.
		/// </summary>
		CubicB05C03 = 6,
		
		/// <summary>
		/// Scaling method indicator. Indicates super sampling scale method.
		/// </summary>
		SuperSampling = 7,
		
		/// <summary>
		/// Scaling method indicator. Indicates lanczos scale method.
		/// </summary>
		Lanczos = 8,
		
		/// <summary>
		/// Scaling method indicator. Indicates lanczos advanced scale method.
		/// </summary>
		LanczosAdvanced = 9,
		
		/// <summary>
		/// Scaling method indicator. Indicates smooth edge scale method.
		/// </summary>
		SmoothEdge = 10
	}
}
