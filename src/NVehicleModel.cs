/*
 * Wraps a native vehicle model result, giving its overall confidence and two read-only collections
 * bound to the same native handle: make-model string pairs and the older name-confidence values.
 * The static constructor registers the private handle constructor with NTypeMap, so wrappers are
 * made around handles the native library returns. The obsolete Make property reads one native
 * name-confidence record, converts it and releases it.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics.CodeAnalysis;
using Neurotec.Collections.ObjectModel;
using Neurotec.Surveillance.Interop;
using Neurotec.Interop;

namespace Neurotec.Surveillance
{
	public partial class NVehicleModel : NObject
	{
		private ValueCollection _values;
		private MakeModelCollection _makeModels;

		[DllImport("NSurveillance", EntryPoint = "NVehicleModelTypeOf")]
		private static extern int NVehicleModelTypeOf(out HNObject type);

		[DllImport("NSurveillance", EntryPoint = "NVehicleModelGetMake")]
		private static extern int NVehicleModelGetMake(HNObject hModel, out NNameConfidencePair_ value);

		[DllImport("NSurveillance", EntryPoint = "NVehicleModelGetConfidence")]
		private static extern int NVehicleModelGetConfidence(HNObject hModel, out float value);

		static NVehicleModel()
		{
			NTypeMap.Add(NVehicleModelTypeOf, typeof(NVehicleModel), hObject => new NVehicleModel(hObject), typeof(NNameConfidencePair));
		}

		/// <summary>
		/// Gets native type object.
		/// </summary>
		public static NType NativeType
		{
			get
			{
				return GetObject<NType>(NVehicleModelTypeOf, true);
			}
		}

		private NVehicleModel(HNObject hObject) : base(hObject)
		{
			// Both collections are created once here with this instance as owner;
			// MakeModelCollection reads _makeModels back through GetObjectToCollection.
			_values = new ValueCollection(this);
			_makeModels = new MakeModelCollection(this);
		}

		/// <summary>
		/// Gets the associated make.
		/// </summary>
		[Obsolete]
		public NNameConfidencePair Make
		{
			get
			{
				NNameConfidencePair_ value;
				NResult.Check(NVehicleModelGetMake(SafeHandle, out value));
				// The finally releases the native record even if conversion throws, so after a
				// successful get the record is freed on every path.
				try
				{
					return NNameConfidencePair_.ToStruct(ref value);
				}
				finally
				{
					NNameConfidencePair_.Dispose(ref value);
				}
			}
		}

		/// <summary>
		/// Gets the associated model with confidence.
		/// </summary>
		[Obsolete]
		public ValueCollection Values
		{
			get
			{
				return _values;
			}
		}

		/// <summary>
		/// Gets the associated makes and models.
		/// </summary>
		public MakeModelCollection MakeModels
		{
			get 
			{
				return _makeModels;
			}
		}

		/// <summary>
		/// Gets confidence of detected vehicle model.
		/// </summary>
		public float Confidence
		{
			get
			{
				float result;
				NResult.Check(NVehicleModelGetConfidence(SafeHandle, out result));
				return result;
			}
		}
	}
}
