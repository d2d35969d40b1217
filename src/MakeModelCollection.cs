/*
 * Exposes the make and model pairs of an NVehicleModel as a read-only collection of string
 * key-value pairs, read from the native library on demand. The base collection calls these
 * overrides: the count, index and bulk getters fetch native NNameStringPair_ records, GetToStruct
 * turns each into a KeyValuePair, and GetDispose releases the native record. Change notification
 * and the caller-buffer bulk read are not supported and throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Neurotec.Collections.ObjectModel;
using Neurotec.Interop;

namespace Neurotec.Surveillance
{
	public partial class NVehicleModel
	{
		public class MakeModelCollection : DisposableStructReadOnlyCollection<KeyValuePair<String, String>, NNameStringPair_>
		{
			#region Native imports
			[DllImport("NSurveillance", EntryPoint = "NVehicleModelGetMakeModelCount")]
			private static extern int NVehicleModelGetMakeModelCount(HNObject hModel, out int value);

			[DllImport("NSurveillance", EntryPoint = "NVehicleModelGetMakeModel")]
			private static extern int NVehicleModelGetMakeModel(HNObject hModel, int index, out NNameStringPair_ value);

			[DllImport("NSurveillance", EntryPoint = "NVehicleModelGetMakeModels")]
			private static extern int NVehicleModelGetMakeModels(HNObject hModel, out IntPtr arValues, out int valueCount);
			#endregion

			public MakeModelCollection(NVehicleModel owner)
				: base(owner)
			{

			}
			
			/// <summary>
			/// Reports that all pairs can be fetched in one native-allocated array through
			/// GetAllOutNative; GetAllNative, which would fill a caller buffer, throws instead.
			/// </summary>
			protected override bool SupportsGetAllOut
			{
				get
				{
					return true;
				}
			}

			protected override int AddCollectionChangedNative(HNObject hObject, HNCallback hCallback)
			{
				throw new NotSupportedException();
			}

			protected override int GetAllNative(HNObject handle, IntPtr arValues, int valuesLength)
			{
				throw new NotSupportedException();
			}

			protected override int GetAllOutNative(HNObject handle, out IntPtr arValues, out int valueCount)
			{
				return NVehicleModelGetMakeModels(handle, out arValues, out valueCount);
			}

			protected override int GetCountNative(HNObject handle, out int value)
			{
				return NVehicleModelGetMakeModelCount(handle, out value);
			}

			protected override NTypes.DisposeNativeStruct<NNameStringPair_> GetDispose()
			{
				return NNameStringPair_.Dispose;
			}

			protected override int GetNative(HNObject handle, int index, out NNameStringPair_ value)
			{
				return NVehicleModelGetMakeModel(handle, index, out value);
			}

			protected override Func<NObject, object> GetObjectToCollection()
			{
				// Maps an owning NVehicleModel back to its _makeModels field, which the
				// NVehicleModel constructor sets.
				return o => ((NVehicleModel)o)._makeModels;
			}

			protected override NTypes.NativeStructToStruct<KeyValuePair<string, string>, NNameStringPair_> GetToStruct()
			{
				return NNameStringPair_.ToStruct;
			}

			protected override int RemoveCollectionChangedNative(HNObject hObject, HNCallback hCallback)
			{
				throw new NotSupportedException();
			}
		}
	}
}
