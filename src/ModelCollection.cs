/*
 * Exposes the vehicle models detected for an NVehicleDetails as a read-only collection of
 * NVehicleModel objects backed by native handles. The base collection reads the count, single
 * handles by index, or the whole handle array through the three native getters. The
 * change-notification hooks, the caller-buffer bulk read and the owner-to-collection mapping all
 * throw NotSupportedException, so only reading is wired.
 */
using System;
using System.Runtime.InteropServices;
using Neurotec.Collections.ObjectModel;
using Neurotec.Interop;

namespace Neurotec.Surveillance
{
	public partial class NVehicleDetails
	{
		public class ModelCollection : NObjectReadOnlyCollection<NVehicleModel>
		{
			#region Native imports

			[DllImport("NSurveillance", EntryPoint = "NVehicleDetailsGetModelCount")]
			private static extern int NVehicleDetailsGetModelCount(HNObject hDetails, out int pValue);

			[DllImport("NSurveillance", EntryPoint = "NVehicleDetailsGetModel")]
			private static extern int NVehicleDetailsGetModel(HNObject hDetails, int index, out HNObject hValue);

			[DllImport("NSurveillance", EntryPoint = "NVehicleDetailsGetModels")]
			private static extern int NVehicleDetailsGetModels(HNObject hDetails, out IntPtr arhValues, out int valueCount);
			#endregion

			public ModelCollection(NVehicleDetails owner)
				: base(owner)
			{

			}

			/// <summary>
			/// The native call allocates the handle array and reports its length; both are passed
			/// out unchanged for the base class to consume.
			/// </summary>
			protected override int GetAllOutNative(HNObject handle, out IntPtr arhValues, out int valueCount)
			{
				return NVehicleDetailsGetModels(handle, out arhValues, out valueCount);
			}

			protected override int GetCountNative(HNObject handle, out int value)
			{
				return NVehicleDetailsGetModelCount(handle, out value);
			}

			protected override int GetNative(HNObject handle, int index, out HNObject hValue)
			{
				return NVehicleDetailsGetModel(handle, index, out hValue);
			}

			protected override int AddCollectionChangedNative(HNObject hObject, HNCallback hCallback)
			{
				throw new NotSupportedException();
			}

			protected override int GetAllNative(HNObject handle, IntPtr arhValues, int valuesLength)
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
