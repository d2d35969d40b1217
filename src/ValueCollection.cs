/*
 * Exposes the name-confidence values of an NVehicleModel as an obsolete read-only collection,
 * reading native NNameConfidencePair_ records on demand. It follows the same pattern as the tag
 * collection of NVehicleDetails: count, single and bulk native getters feed the base class,
 * ToStruct converts each record to NNameConfidencePair and Dispose releases it. Change
 * notification, caller-buffer bulk reads and the owner-to-collection mapping throw
 * NotSupportedException.
 */
using System;
using System.Runtime.InteropServices;
using Neurotec.Collections.ObjectModel;
using Neurotec.Surveillance.Interop;
using Neurotec.Interop;

namespace Neurotec.Surveillance
{
	public partial class NVehicleModel
	{
		/// <summary>
		/// The class is marked obsolete together with the NVehicleModel.Values property that
		/// returns it, so code using either is flagged as obsolete.
		/// </summary>
		[Obsolete]
		public class ValueCollection : DisposableStructReadOnlyCollection<NNameConfidencePair, NNameConfidencePair_>
		{
			[DllImport("NSurveillance", EntryPoint = "NVehicleModelGetValueCount")]
			private static extern int NVehicleModelGetValueCount(HNObject hModel, out int value);

			[DllImport("NSurveillance", EntryPoint = "NVehicleModelGetValue")]
			private static extern int NVehicleModelGetValue(HNObject hModel, int index, out NNameConfidencePair_ value);

			[DllImport("NSurveillance", EntryPoint = "NVehicleModelGetValues")]
			private static extern int NVehicleModelGetValues(HNObject hModel, out IntPtr arValues, out int valueCount);

			public ValueCollection(NVehicleModel owner)
				: base(owner)
			{
			}

			/// <summary>
			/// The native side allocates the record array and reports its count through the out
			/// parameters; this override hands both on unchanged.
			/// </summary>
			protected override int GetAllOutNative(HNObject handle, out IntPtr arValues, out int valueCount)
			{
				return NVehicleModelGetValues(handle, out arValues, out valueCount);
			}

			protected override int GetCountNative(HNObject handle, out int value)
			{
				return NVehicleModelGetValueCount(handle, out value);
			}

			protected override NTypes.DisposeNativeStruct<NNameConfidencePair_> GetDispose()
			{
				return NNameConfidencePair_.Dispose;
			}

			protected override int GetNative(HNObject handle, int index, out NNameConfidencePair_ value)
			{
				return NVehicleModelGetValue(handle, index, out value);
			}

			protected override NTypes.NativeStructToStruct<NNameConfidencePair, NNameConfidencePair_> GetToStruct()
			{
				return NNameConfidencePair_.ToStruct;
			}

			protected override int AddCollectionChangedNative(HNObject hObject, HNCallback hCallback)
			{
				throw new NotSupportedException();
			}

			protected override int GetAllNative(HNObject handle, IntPtr arValues, int valuesLength)
			{
				throw new NotSupportedException();
			}

			protected override Func<NObject, object> GetObjectToCollection()
			{
				throw new NotSupportedException();
			}

			protected override int RemoveCollectionChangedNative(HNObject hObject, HNCallback hCallback)
			{
				throw new NotSupportedException();
			}
		}
	}
}
