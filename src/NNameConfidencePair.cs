/*
 * Managed name/confidence value returned by the clothing-details getters and the Values
 * collection. A static constructor pairs it with the native NNameConfidencePair_ form in NTypeMap.
 * As a mutable struct, each copy carries its own Name and Confidence.
 */
using System;
using System.Runtime.InteropServices;
using Neurotec.Collections.ObjectModel;
using Neurotec.Collections.Specialized;
using Neurotec.Media;
using Neurotec.Interop;
using System.Linq.Expressions;
using Neurotec.Devices;
using Neurotec.Biometrics;
using Neurotec.Surveillance.Interop;

namespace Neurotec.Surveillance
{
	[Serializable]
	public struct NNameConfidencePair
	{
		#region Native methods and types

		#region N_DECLARE_TYPE(NNameConfidencePair)

		[DllImport("NSurveillance")]
		private static extern int NNameConfidencePairTypeOf(out HNObject hValue);

		#endregion
		#endregion

		#region Custom code
		#region Static constructor
		static NNameConfidencePair()
		{
			// AddDisposable links the managed struct to NNameConfidencePair_, the native form that
			// the clothing getters release with Dispose after conversion.
			NTypeMap.AddDisposable(new NObject.GetObjectPlain(NNameConfidencePairTypeOf), typeof(NNameConfidencePair), typeof(NNameConfidencePair_));
		}
		#endregion

		#region Native type
		public static NType NativeType
		{
			get { return NObject.GetObject<NType>(NNameConfidencePairTypeOf, true); }
		}
		#endregion

		#region Construction
		/// <summary>
		/// A default instance, made without this constructor, has a null Name and a zero
		/// Confidence.
		/// </summary>
		public NNameConfidencePair(string name, float confidence)
		{
			_name = name;
			_confidence = confidence;
		}
		#endregion

		#region Properties
		private string _name;

		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		private float _confidence;

		public float Confidence
		{
			get { return _confidence; }
			set { _confidence = value; }
		}
		#endregion

		#endregion
	}
}
