/*
 * Wraps a native license-plate detection result that holds two lists of NLicensePlate objects,
 * exposed as the Best and Current collections. Each collection is a nested NObjectCollection
 * subclass, created once in the constructor and bound to its owner. Each forwards count, indexed
 * and whole-list reads to the matching imported functions. Both throw NotSupportedException from
 * every mutating, capacity and notification hook, so only the read paths reach native code. The
 * static constructor registers the type, its factory lambda and typeof(NLicensePlate) with
 * NTypeMap, and that factory is the only caller of the private constructor.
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
	public class NLicensePlateDetails : NObject
	{
		#region Native methods and types

		#region N_DECLARE_OBJECT_TYPE(NLicensePlateDetails, NObject)

		[DllImport("NSurveillance")]
		private static extern int NLicensePlateDetailsTypeOf(out HNObject phValue);

		#endregion

		#region N_DECLARE_ATTRIBUTE_VALUE_FUNCTIONS(BestLicensePlate, HNObject)

		#region NLicensePlateDetailsGetBestLicensePlateCount

		/// <summary>
		/// The Best list can be read three ways: its count, one handle by index, or all handles at
		/// once as a native array with its length.
		/// </summary>
		[DllImport("NSurveillance")]
		private static extern int NLicensePlateDetailsGetBestLicensePlateCount(HNObject hDetails, out int pValue);

		#endregion

		#region NLicensePlateDetailsGetBestLicensePlate

		[DllImport("NSurveillance")]
		private static extern int NLicensePlateDetailsGetBestLicensePlate(HNObject hDetails, int index, out HNObject phValue);

		#endregion

		#region NLicensePlateDetailsGetBestLicensePlates

		/// <summary>
		/// Returns the whole list as a native handle array. BestLicensePlateCollection calls it
		/// from GetAllOutNative.
		/// </summary>
		[DllImport("NSurveillance")]
		private static extern int NLicensePlateDetailsGetBestLicensePlates(HNObject hDetails, out IntPtr arhValues, out int pValueCount);

		#endregion
		#endregion

		#region N_DECLARE_ATTRIBUTE_VALUE_FUNCTIONS(CurrentLicensePlate, HNObject)

		#region NLicensePlateDetailsGetCurrentLicensePlateCount

		/// <summary>
		/// The same three read functions, here for the Current list.
		/// </summary>
		[DllImport("NSurveillance")]
		private static extern int NLicensePlateDetailsGetCurrentLicensePlateCount(HNObject hDetails, out int pValue);

		#endregion

		#region NLicensePlateDetailsGetCurrentLicensePlate

		[DllImport("NSurveillance")]
		private static extern int NLicensePlateDetailsGetCurrentLicensePlate(HNObject hDetails, int index, out HNObject phValue);

		#endregion

		#region NLicensePlateDetailsGetCurrentLicensePlates

		[DllImport("NSurveillance")]
		private static extern int NLicensePlateDetailsGetCurrentLicensePlates(HNObject hDetails, out IntPtr arhValues, out int pValueCount);

		#endregion
		#endregion

		#endregion
		#region Custom code
		#region Class initializers

		static NLicensePlateDetails()
		{
			NTypeMap.Add(new NObject.GetObjectPlain(NLicensePlateDetailsTypeOf), typeof(NLicensePlateDetails), h => new NLicensePlateDetails(h), typeof(NLicensePlate));
		}

		#endregion

		#region Native type
		/// <summary>
		/// Gets the underlying native type.
		/// </summary>
		/// <value>The underlying native type.</value>
		public static NType NativeType
		{
			get { return NObject.GetObject<NType>(NLicensePlateDetailsTypeOf, true); }
		}
		#endregion

		#region Construction
		private NLicensePlateDetails(HNObject hObject)
			: base(hObject)
		{
			// Both collections are created before the constructor returns. Best and Current
			// therefore never return null and return the same objects for the whole lifetime of
			// the instance.
			_best = new BestLicensePlateCollection(this);
			_current = new CurrentLicensePlateCollection(this);
		}
		#endregion

		#region Properties
		#region Best
		private BestLicensePlateCollection _best;

		public BestLicensePlateCollection Best
		{
			get { return _best; }
		}

		/// <summary>
		/// Only the count, indexed-get and whole-array-get overrides call native code; every other
		/// hook throws. The internal constructor means only code in this assembly, here
		/// NLicensePlateDetails, creates it.
		/// </summary>
		public sealed class BestLicensePlateCollection : Neurotec.Collections.ObjectModel.NObjectCollection<NLicensePlate>
		{
			internal BestLicensePlateCollection(NLicensePlateDetails owner)
				: base(owner)
			{
			}

			protected override int GetCountNative(HNObject handle, out int value)
			{
				return NLicensePlateDetailsGetBestLicensePlateCount(handle, out value);
			}

			protected override int GetNative(HNObject handle, int index, out HNObject hValue)
			{
				return NLicensePlateDetailsGetBestLicensePlate(handle, index, out hValue);
			}

			protected override int GetAllOutNative(HNObject handle, out IntPtr arhValues, out int valueCount)
			{
				return NLicensePlateDetailsGetBestLicensePlates(handle, out arhValues, out valueCount);
			}

			/// <summary>
			/// Tells the base collection that GetAllOutNative is available. The buffer-filling
			/// GetAllNative throws in this class.
			/// </summary>
			protected override bool SupportsGetAllOut
			{
				get
				{
					return true;
				}
			}

			/// <summary>
			/// Given an owner object, returns its _best field, linking a native owner back to this
			/// collection. The cast assumes the object is an NLicensePlateDetails and throws
			/// InvalidCastException otherwise.
			/// </summary>
			protected override Func<NObject, object> GetObjectToCollection()
			{
				return obj => ((NLicensePlateDetails)obj)._best;
			}

			/// <summary>
			/// Change notifications are not offered. This override and the ones after it throw
			/// NotSupportedException if the base calls them.
			/// </summary>
			protected override int AddCollectionChangedNative(HNObject hObject, HNCallback hCallback)
			{
				throw new NotSupportedException();
			}

			protected override int AddNative(HNObject handle, HNObject hValue)
			{
				throw new NotSupportedException();
			}

			protected override int AddWithOutIndexNative(HNObject handle, HNObject hValue, out int index)
			{
				throw new NotSupportedException();
			}

			protected override int ClearNative(HNObject handle)
			{
				throw new NotSupportedException();
			}

			protected override int GetAllNative(HNObject handle, IntPtr arhValues, int valuesLength)
			{
				throw new NotSupportedException();
			}

			/// <summary>
			/// Capacity can be neither read nor set for this list.
			/// </summary>
			protected override int GetCapacityNative(HNObject handle, out int value)
			{
				throw new NotSupportedException();
			}

			protected override int InsertNative(HNObject handle, int index, HNObject hValue)
			{
				throw new NotSupportedException();
			}

			protected override int RemoveAtNative(HNObject handle, int index)
			{
				throw new NotSupportedException();
			}

			protected override int RemoveCollectionChangedNative(HNObject hObject, HNCallback hCallback)
			{
				throw new NotSupportedException();
			}

			protected override int RemoveRangeNative(HNObject handle, int index, int count)
			{
				throw new NotSupportedException();
			}

			protected override int RemoveWithOutIndexNative(HNObject handle, HNObject hValue, out int index)
			{
				throw new NotSupportedException();
			}

			protected override int SetCapacityNative(HNObject handle, int value)
			{
				throw new NotSupportedException();
			}

			protected override int SetNative(HNObject handle, int index, HNObject hValue)
			{
				throw new NotSupportedException();
			}
		}
		#endregion

		#region Current
		private CurrentLicensePlateCollection _current;

		public CurrentLicensePlateCollection Current
		{
			get { return _current; }
		}

		/// <summary>
		/// Mirrors BestLicensePlateCollection but is wired to the Current-list native functions and
		/// to the owner's _current field. When changing either class, keep the two in step.
		/// </summary>
		public sealed class CurrentLicensePlateCollection : Neurotec.Collections.ObjectModel.NObjectCollection<NLicensePlate>
		{
			internal CurrentLicensePlateCollection(NLicensePlateDetails owner)
				: base(owner)
			{
			}

			protected override int GetCountNative(HNObject handle, out int value)
			{
				return NLicensePlateDetailsGetCurrentLicensePlateCount(handle, out value);
			}

			protected override int GetNative(HNObject handle, int index, out HNObject hValue)
			{
				return NLicensePlateDetailsGetCurrentLicensePlate(handle, index, out hValue);
			}

			protected override int GetAllOutNative(HNObject handle, out IntPtr arhValues, out int valueCount)
			{
				return NLicensePlateDetailsGetCurrentLicensePlates(handle, out arhValues, out valueCount);
			}

			protected override bool SupportsGetAllOut
			{
				get
				{
					return true;
				}
			}

			protected override Func<NObject, object> GetObjectToCollection()
			{
				// Must return _current rather than _best. Mixing the two would hand back the wrong
				// list for an owner.
				return obj => ((NLicensePlateDetails)obj)._current;
			}

			/// <summary>
			/// As in the Best collection, every mutating, capacity and notification hook below
			/// throws NotSupportedException.
			/// </summary>
			protected override int AddCollectionChangedNative(HNObject hObject, HNCallback hCallback)
			{
				throw new NotSupportedException();
			}

			protected override int AddNative(HNObject handle, HNObject hValue)
			{
				throw new NotSupportedException();
			}

			protected override int AddWithOutIndexNative(HNObject handle, HNObject hValue, out int index)
			{
				throw new NotSupportedException();
			}

			protected override int ClearNative(HNObject handle)
			{
				throw new NotSupportedException();
			}

			protected override int GetAllNative(HNObject handle, IntPtr arhValues, int valuesLength)
			{
				throw new NotSupportedException();
			}

			protected override int GetCapacityNative(HNObject handle, out int value)
			{
				throw new NotSupportedException();
			}

			protected override int InsertNative(HNObject handle, int index, HNObject hValue)
			{
				throw new NotSupportedException();
			}

			protected override int RemoveAtNative(HNObject handle, int index)
			{
				throw new NotSupportedException();
			}

			protected override int RemoveCollectionChangedNative(HNObject hObject, HNCallback hCallback)
			{
				throw new NotSupportedException();
			}

			protected override int RemoveRangeNative(HNObject handle, int index, int count)
			{
				throw new NotSupportedException();
			}

			protected override int RemoveWithOutIndexNative(HNObject handle, HNObject hValue, out int index)
			{
				throw new NotSupportedException();
			}

			protected override int SetCapacityNative(HNObject handle, int value)
			{
				throw new NotSupportedException();
			}

			protected override int SetNative(HNObject handle, int index, HNObject hValue)
			{
				throw new NotSupportedException();
			}
		}
		#endregion
		#endregion

		#endregion
	}
}
