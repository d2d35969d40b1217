/*
 * Mirrors a native name-and-confidence record in sequential layout so it can pass by value to and
 * from the NSurveillance library. Create builds the native record from a managed
 * NNameConfidencePair, ToStruct reads one back, and Dispose releases a record the native side
 * filled in.
 */
using System;
using System.Runtime.InteropServices;
using Neurotec.Interop;

namespace Neurotec.Surveillance.Interop
{
	[StructLayout(LayoutKind.Sequential)]
	public struct NNameConfidencePair_
	{
		public IntPtr hName;
		public float confidence;

		[DllImport("NSurveillance", EntryPoint = "NNameConfidencePairCreate")]
		private static extern int NNameConfidencePairCreate(HNString hName, float confidence, out NNameConfidencePair_ value);

		[DllImport("NSurveillance", EntryPoint = "NNameConfidencePairDispose")]
		private static extern int NNameConfidencePairDispose([In] ref NNameConfidencePair_ value);

		public static NNameConfidencePair ToStruct(ref NNameConfidencePair_ value)
		{
			return new NNameConfidencePair(new HNString(value.hName, false).ToString(), value.confidence);
		}

		public static void Create(NNameConfidencePair value, out NNameConfidencePair_ v)
		{
			// The wrapper is disposed right after the native call, so its string handle is valid
			// only during NNameConfidencePairCreate.
			using (NStringWrapper hName = new NStringWrapper(value.Name))
			{
				NResult.Check(NNameConfidencePairCreate(hName, value.Confidence, out v));
			}
		}

		public static void Dispose(ref NNameConfidencePair_ value)
		{
			NResult.Check(NNameConfidencePairDispose(ref value));
		}
	}
}
