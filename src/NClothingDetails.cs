/*
 * Wraps a native clothing-detection result. Gender and its confidence are read by calling imported
 * functions directly. The five body-region getters (headwear, torso, arms, legs, feet) copy a
 * native NNameConfidencePair_ into a managed NNameConfidencePair and then release the native copy.
 * The Values collection reads a list of such pairs. Two static methods return the native lists of
 * known values and known details as string arrays, without an instance. Instances come from the
 * factory lambda registered with NTypeMap, and construction also binds a new Values collection to
 * the object.
 */
using System;
using System.Linq;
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
	public class NClothingDetails : NObject
	{
		#region Native methods and types

		#region N_DECLARE_OBJECT_TYPE(NClothingDetails, NObject)

		[DllImport("NSurveillance")]
		private static extern int NClothingDetailsTypeOf(out HNObject hType);

		#endregion

		#region N_DECLARE_ATTRIBUTE_FUNCTIONS(Gender, NGender)

		#region NClothingDetailsGetGender

		[DllImport("NSurveillance")]
		private static extern int NClothingDetailsGetGender(HNObject hDetails, out NGender pValue);

		#endregion

		#region NClothingDetailsGetGenderConfidence

		/// <summary>
		/// This confidence is a byte, so it ranges from 0 to 255, unlike the float confidence
		/// carried by each name/confidence pair.
		/// </summary>
		[DllImport("NSurveillance")]
		private static extern int NClothingDetailsGetGenderConfidence(HNObject hDetails, out byte pValue);

		#endregion

		#endregion

		#region Known values

		/// <summary>
		/// This is a static native function with no object handle. It returns a string array
		/// pointer and its length, which GetKnownValues converts and then hands to
		/// NTypes.FreeStringArray.
		/// </summary>
		[DllImport("NSurveillance")]
		private static extern int NClothingDetailsGetKnownValues(out IntPtr parValues, out int pValueCount);

		#endregion

		#region N_DECLARE_ATTRIBUTE_VALUE_FUNCTIONS(Values, NNameConfidencePair_)

		#region NClothingDetailsGetValueCount

		/// <summary>
		/// These count, indexed and whole-array getters are called only from ValueCollection's
		/// overrides.
		/// </summary>
		[DllImport("NSurveillance")]
		private static extern int NClothingDetailsGetValueCount(HNObject hDetails, out int pValue);

		#endregion

		#region NClothingDetailsGetValue

		[DllImport("NSurveillance")]
		private static extern int NClothingDetailsGetValue(HNObject hDetails, int index, out NNameConfidencePair_ pValue);

		#endregion

		#region NClothingDetailsGetValues

		[DllImport("NSurveillance")]
		private static extern int NClothingDetailsGetValues(HNObject hDetails, out IntPtr arValues, out int valueCount);

		#endregion
		#endregion

		#region N_DECLARE_ATTRIBUTE_FUNCTIONS(Headwear, NNameConfidencePair_)

		[DllImport("NSurveillance")]
		private static extern int NClothingDetailsGetHeadwear(HNObject hDetails, out NNameConfidencePair_ value);

		#endregion

		#region N_DECLARE_ATTRIBUTE_FUNCTIONS(Torso, NNameConfidencePair_)

		[DllImport("NSurveillance")]
		private static extern int NClothingDetailsGetTorso(HNObject hDetails, out NNameConfidencePair_ value);

		#endregion

		#region N_DECLARE_ATTRIBUTE_FUNCTIONS(Arms, NNameConfidencePair_)

		[DllImport("NSurveillance")]
		private static extern int NClothingDetailsGetArms(HNObject hDetails, out NNameConfidencePair_ value);

		#endregion

		#region N_DECLARE_ATTRIBUTE_FUNCTIONS(Legs, NNameConfidencePair_)

		[DllImport("NSurveillance")]
		private static extern int NClothingDetailsGetLegs(HNObject hDetails, out NNameConfidencePair_ value);

		#endregion

		#region N_DECLARE_ATTRIBUTE_FUNCTIONS(Feet, NNameConfidencePair_)

		[DllImport("NSurveillance")]
		private static extern int NClothingDetailsGetFeet(HNObject hDetails, out NNameConfidencePair_ value);

		#endregion

		#region Known details

		[DllImport("NSurveillance")]
		private static extern int NClothingDetailsGetKnownDetails(out IntPtr parhValues, out int pValueCount);

		#endregion
		#endregion

		#region Static constructor
		static NClothingDetails()
		{
			// typeof(NNameConfidencePair) is passed as an extra type argument alongside the
			// factory lambda. The pair's own static constructor registers it separately with
			// AddDisposable.
			NTypeMap.Add(new NObject.GetObjectPlain(NClothingDetailsTypeOf), typeof(NClothingDetails), h => new NClothingDetails(h), typeof(NNameConfidencePair));
		}

		#endregion

		#region Native type
		/// <summary>
		/// Gets the underlying native type.
		/// </summary>
		/// <value>The underlying native type.</value>
		public static NType NativeType
		{
			get
			{
				return NObject.GetObject<NType>(NClothingDetailsTypeOf, true);
			}
		}
		#endregion

		#region Known values
		#region GetKnownValues

		public static string[] GetKnownValues()
		{
			IntPtr values;
			int valueCount;
			// The try block starts only after NResult.Check. The finally block therefore only sees
			// a pointer and count from a call that passed the check.
			NResult.Check(NClothingDetailsGetKnownValues(out values, out valueCount));
			try
			{
				using (StringArray array_ = new StringArray(values, valueCount, true, true))
				{
					// Clearing the locals once array_ exists means finally passes IntPtr.Zero and
					// 0 to FreeStringArray, so the original buffer is not passed there. If the
					// StringArray constructor throws instead, the locals still hold the original
					// pointer and count, and finally passes those.
					values = IntPtr.Zero;
					valueCount = 0;
					// The managed array is produced before the using block disposes array_, so the
					// returned strings do not depend on the disposed wrapper.
					return array_.ToArray();
				}
			}
			finally
			{
				NTypes.FreeStringArray(values, valueCount);
			}
		}

		#endregion
		#endregion

		#region Known details
		#region GetKnownDetails

		public static string[] GetKnownDetails()
		{
			IntPtr values;
			int valueCount;
			// Follows the same pointer-clearing and finally pattern as GetKnownValues, applied to
			// the native list of known details.
			NResult.Check(NClothingDetailsGetKnownDetails(out values, out valueCount));
			try
			{
				using (StringArray array_ = new StringArray(values, valueCount, true, true))
				{
					values = IntPtr.Zero;
					valueCount = 0;
					return array_.ToArray();
				}
			}
			finally
			{
				NTypes.FreeStringArray(values, valueCount);
			}
		}

		#endregion
		#endregion

		#region Construction
		private NClothingDetails(HNObject hObject)
			: base(hObject)
		{
			// The collection is created once per instance and bound to this object, so Values
			// never returns null and always returns the same collection object.
			_values = new ValueCollection(this);
		}
		#endregion

		#region Properties

		public NGender Gender
		{
			get
			{
				NGender value;
				NResult.Check(NClothingDetailsGetGender(SafeHandle, out value));
				return value;
			}
		}

		public byte GenderConfidence
		{
			get
			{
				byte value;
				NResult.Check(NClothingDetailsGetGenderConfidence(SafeHandle, out value));
				return value;
			}
		}
		#region Values

		private ValueCollection _values;

		public ValueCollection Values
		{
			get { return _values; }
		}

		/// <summary>
		/// Read-only view over the native Values list. It supplies the base collection with count,
		/// single-item and whole-list native reads, plus the delegates that convert an
		/// NNameConfidencePair_ to NNameConfidencePair and release it.
		/// </summary>
		public class ValueCollection : Neurotec.Collections.ObjectModel.DisposableStructReadOnlyCollection<NNameConfidencePair, NNameConfidencePair_>
		{
			public ValueCollection(NClothingDetails owner)
				: base(owner)
			{
			}

			protected override int GetCountNative(HNObject handle, out int value)
			{
				return NClothingDetailsGetValueCount(handle, out value);
			}

			protected override int GetNative(HNObject handle, int index, out NNameConfidencePair_ value)
			{
				return NClothingDetailsGetValue(handle, index, out value);
			}

			protected override int GetAllOutNative(HNObject handle, out IntPtr arValues, out int valueCount)
			{
				return NClothingDetailsGetValues(handle, out arValues, out valueCount);
			}

			protected override NTypes.NativeStructToStruct<NNameConfidencePair, NNameConfidencePair_> GetToStruct()
			{
				return NNameConfidencePair_.ToStruct;
			}

			protected override NTypes.DisposeNativeStruct<NNameConfidencePair_> GetDispose()
			{
				return NNameConfidencePair_.Dispose;
			}

			/// <summary>
			/// Change notifications and the caller-buffer bulk read are not available here. These
			/// overrides throw NotSupportedException if the base calls them.
			/// </summary>
			protected override int AddCollectionChangedNative(HNObject hObject, HNCallback hCallback)
			{
				throw new NotSupportedException();
			}

			protected override int GetAllNative(HNObject handle, IntPtr arValues, int valuesLength)
			{
				throw new NotSupportedException();
			}

			/// <summary>
			/// No object-to-collection mapping is provided, unlike the license plate collections,
			/// so this override throws as well.
			/// </summary>
			protected override Func<NObject, object> GetObjectToCollection()
			{
				throw new NotSupportedException();
			}

			protected override int RemoveCollectionChangedNative(HNObject hObject, HNCallback hCallback)
			{
				throw new NotSupportedException();
			}
		}
		#endregion

		#region Headwear

		public NNameConfidencePair Headwear
		{
			get
			{
				NNameConfidencePair_ value;
				// The native getter fills a native pair. The try/finally makes Dispose run on it
				// after the managed pair has been built, and also when ToStruct throws.
				NResult.Check(NClothingDetailsGetHeadwear(SafeHandle, out value));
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
		#endregion

		#region Torso

		/// <summary>
		/// Torso, Arms, Legs and Feet follow the same fill, convert and release sequence as
		/// Headwear, each with its own native getter.
		/// </summary>
		public NNameConfidencePair Torso
		{
			get
			{
				NNameConfidencePair_ value;
				NResult.Check(NClothingDetailsGetTorso(SafeHandle, out value));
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
		#endregion

		#region Arms

		public NNameConfidencePair Arms
		{
			get
			{
				NNameConfidencePair_ value;
				NResult.Check(NClothingDetailsGetArms(SafeHandle, out value));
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
		#endregion

		#region Legs

		public NNameConfidencePair Legs
		{
			get
			{
				NNameConfidencePair_ value;
				NResult.Check(NClothingDetailsGetLegs(SafeHandle, out value));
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
		#endregion

		#region Feet

		public NNameConfidencePair Feet
		{
			get
			{
				NNameConfidencePair_ value;
				NResult.Check(NClothingDetailsGetFeet(SafeHandle, out value));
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
		#endregion

		#endregion
	}
}
