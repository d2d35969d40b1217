/*
 * Exposes the tags of an NVehicleDetails as a read-only collection of NNameConfidencePair values
 * fetched from the native library on access. The base collection calls GetCountNative, GetNative
 * or GetAllOutNative to obtain native NNameConfidencePair_ records, converts each with
 * NNameConfidencePair_.ToStruct and releases it with NNameConfidencePair_.Dispose. Change
 * notification, the caller-buffer bulk read and the owner-to-collection mapping throw
 * NotSupportedException.
 */
using System;
using System.Runtime.InteropServices;
using Neurotec.Collections.ObjectModel;
using Neurotec.Surveillance.Interop;
using Neurotec.Interop;

namespace Neurotec.Surveillance
{
	public partial class NVehicleDetails
	{
		public class TagCollection : DisposableStructReadOnlyCollection<NNameConfidencePair, NNameConfidencePair_>
		{
			[DllImport("NSurveillance", EntryPoint = "NVehicleDetailsGetTagCount")]
			private static extern int NVehicleDetailsGetTagCount(HNObject hDetails, out int value);

			[DllImport("NSurveillance", EntryPoint = "NVehicleDetailsGetTag")]
			private static extern int NVehicleDetailsGetTag(HNObject hDetails, int index, out NNameConfidencePair_ value);

			[DllImport("NSurveillance", EntryPoint = "NVehicleDetailsGetTags")]
			private static extern int NVehicleDetailsGetTags(HNObject hDetails, out IntPtr arValues, out int valueCount);

			public TagCollection(NVehicleDetails owner)
				: base(owner)
			{
			}

			protected override int GetAllOutNative(HNObject handle, out IntPtr arValues, out int valueCount)
			{
				return NVehicleDetailsGetTags(handle, out arValues, out valueCount);
			}

			protected override int GetCountNative(HNObject handle, out int value)
			{
				return NVehicleDetailsGetTagCount(handle, out value);
			}

			/// <summary>
			/// Hands the base class the routine that releases a native record, the counterpart of
			/// the records that GetNative and GetAllOutNative produce.
			/// </summary>
			protected override NTypes.DisposeNativeStruct<NNameConfidencePair_> GetDispose()
			{
				return NNameConfidencePair_.Dispose;
			}

			/// <summary>
			/// The index goes to the native call as is; any range error comes back as its int
			/// result code.
			/// </summary>
			protected override int GetNative(HNObject handle, int index, out NNameConfidencePair_ value)
			{
				return NVehicleDetailsGetTag(handle, index, out value);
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
