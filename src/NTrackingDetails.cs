/*
 * Wraps a native tracking-details handle as a read-only record of one observation. The record
 * holds a timestamp, a frame index, a subject modality, a bounding rectangle, an attribute object,
 * a flag for whether those attributes carry details, plus match results and license plates. The
 * only constructor is private and is called only by the factory registered in the static
 * constructor, so instances come from wrapping native handles. That constructor attaches two
 * nested collections, which read counts, single items and whole arrays through native entry
 * points, using the owner's handle. The scalar and attribute properties query native code on each
 * access; only the two collections are kept in managed fields.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;
using Neurotec.Collections.ObjectModel;
using Neurotec.Interop;
using Neurotec.Biometrics;

namespace Neurotec.Surveillance
{
	public class NTrackingDetails : NObject
	{
		#region Static methods
		#region Public static methods
		#region NativeType
		/// <summary>
		/// Looks up the native type descriptor through NTrackingDetailsTypeOf, the entry point the
		/// static constructor also registers.
		/// </summary>
		public static NType NativeType
		{
			get { return GetObject<NType>(NTrackingDetailsTypeOf, true); }
		}
		#endregion
		#endregion
		/// <summary>
		/// Registers a factory lambda with NTypeMap so that native handles of this type become
		/// NTrackingDetails through the private constructor.
		/// </summary>
		static NTrackingDetails()
		{
			NTypeMap.Add(NTrackingDetailsTypeOf, typeof(NTrackingDetails), h => new NTrackingDetails(h));
		}
		#endregion

		#region Private constructors
		/// <summary>
		/// Both collections are created here against this object, so each wrapped handle has them
		/// from the moment it is wrapped.
		/// </summary>
		private NTrackingDetails(HNObject hObject)
			: base(hObject)
		{
			_licensePlates = new LicensePlateCollection(this);
			_matchResults = new MatchResultCollection(this);
		}
		#endregion

		/// <summary>
		/// Both fields are readonly: built once in the constructor and handed out unchanged by
		/// LicensePlates and MatchResults.
		/// </summary>
		private readonly LicensePlateCollection _licensePlates;
		private readonly MatchResultCollection _matchResults;

		/// <summary>
		/// The native value becomes DateTime ticks of 100 ns counted from DateTime.MinValue, with
		/// DateTimeKind.Unspecified; 10,000,000 ticks is one second after MinValue. Any time-zone
		/// meaning has to be applied by the caller.
		/// </summary>
		public DateTime TimeStamp
		{
			get
			{
				long value;
				NResult.Check(NTrackingDetailsGetTimeStamp(SafeHandle, out value));
				return new DateTime(value);
			}
		}

		/// <summary>
		/// Marshalled as an unsigned 64-bit value and returned with no conversion.
		/// </summary>
		public UInt64 FrameIndex
		{
			get
			{
				UInt64 value;
				NResult.Check(NTrackingDetailsGetFrameIndex(SafeHandle, out value));
				return value;
			}
		}

		/// <summary>
		/// Reuses NSurveillanceModalityType, the same enum that NSurveillanceSource uses for its
		/// modalities.
		/// </summary>
		public NSurveillanceModalityType SubjectType
		{
			get
			{
				NSurveillanceModalityType value;
				NResult.Check(NTrackingDetailsGetSubjectType(SafeHandle, out value));
				return value;
			}
		}

		/// <summary>
		/// System.Drawing.Rectangle is a struct of four ints, so it marshals directly as the out
		/// value. Its coordinates are integers, unlike the RectangleF used for a source's region of
		/// interest.
		/// </summary>
		public Rectangle Rectangle
		{
			get
			{
				Rectangle value;
				NResult.Check(NTrackingDetailsGetRectangle(SafeHandle, out value));
				return value;
			}
		}

		/// <summary>
		/// Wrapped from the native handle through the inherited GetObject helper on each access.
		/// </summary>
		public NLAttributes Attributes
		{
			get { return GetObject<NLAttributes>(NTrackingDetailsGetAttributes); }
		}

		/// <summary>
		/// The out bool uses default P/Invoke bool marshalling, which is a four-byte Win32 BOOL.
		/// </summary>
		public bool AttributesContainsDetails
		{
			get
			{
				bool value;
				NResult.Check(NTrackingDetailsGetAttributesContainsDetails(SafeHandle, out value));
				return value;
			}
		}

		/// <summary>
		/// Returns the single collection built in the constructor, not a new one on each access.
		/// </summary>
		public MatchResultCollection MatchResults
		{
			get { return _matchResults; }
		}

		public LicensePlateCollection LicensePlates
		{
			get { return _licensePlates; }
		}
		
		#region MatchResultCollection

		/// <summary>
		/// Read-only view of this record's match results. Reads reach native code through the three
		/// overrides above the region, each keyed by the owner's handle.
		/// </summary>
		public sealed class MatchResultCollection : NObjectCollection<NsedMatchResult>
		{
			internal MatchResultCollection(NTrackingDetails owner)
				: base(owner)
			{
			}

			/// <summary>
			/// Reads one match result by index through native code.
			/// </summary>
			protected override int GetNative(HNObject handle, int index, out HNObject hValue)
			{
				return NTrackingDetailsGetMatchResult(handle, index, out hValue);
			}

			/// <summary>
			/// Native code returns a pointer to the result handles together with their count.
			/// </summary>
			protected override int GetAllOutNative(HNObject handle, out IntPtr arhValues, out int valueCount)
			{
				return NTrackingDetailsGetMatchResults(handle, out arhValues, out valueCount);
			}

			/// <summary>
			/// The count comes from native code on each call rather than being cached.
			/// </summary>
			protected override int GetCountNative(HNObject handle, out int value)
			{
				return NTrackingDetailsGetMatchResultCount(handle, out value);
			}

			#region Not supported

			protected override int GetAllNative(HNObject handle, IntPtr arhValues, int valuesLength)
			{
				throw new NotImplementedException();
			}

			protected override int SetNative(HNObject handle, int index, HNObject hValue)
			{
				throw new NotImplementedException();
			}

			protected override int AddNative(HNObject handle, HNObject hValue)
			{
				throw new NotImplementedException();
			}

			protected override int AddWithOutIndexNative(HNObject handle, HNObject hValue, out int index)
			{
				throw new NotImplementedException();
			}

			protected override int InsertNative(HNObject handle, int index, HNObject hValue)
			{
				throw new NotImplementedException();
			}

			protected override int RemoveWithOutIndexNative(HNObject handle, HNObject hValue, out int index)
			{
				throw new NotImplementedException();
			}

			protected override Func<NObject, object> GetObjectToCollection()
			{
				throw new NotImplementedException();
			}

			protected override int GetCapacityNative(HNObject handle, out int value)
			{
				throw new NotImplementedException();
			}

			protected override int SetCapacityNative(HNObject handle, int value)
			{
				throw new NotImplementedException();
			}

			protected override int RemoveAtNative(HNObject handle, int index)
			{
				throw new NotImplementedException();
			}

			protected override int RemoveRangeNative(HNObject handle, int index, int count)
			{
				throw new NotImplementedException();
			}

			protected override int ClearNative(HNObject handle)
			{
				throw new NotImplementedException();
			}

			protected override int AddCollectionChangedNative(HNObject hObject, HNCallback hCallback)
			{
				throw new NotImplementedException();
			}

			protected override int RemoveCollectionChangedNative(HNObject hObject, HNCallback hCallback)
			{
				throw new NotImplementedException();
			}

			#endregion

			/// <summary>
			/// Returns true; GetAllOutNative is the bulk-read override here that calls native code.
			/// </summary>
			protected override bool SupportsGetAllOut
			{
				get { return true; }
			}
		}

		#endregion

		#region LicensePlateCollection

		/// <summary>
		/// Read-only view of license plates, built on the same pattern as MatchResultCollection
		/// with its own three native reads.
		/// </summary>
		public sealed class LicensePlateCollection : NObjectCollection<NLicensePlate>
		{
			internal LicensePlateCollection(NTrackingDetails owner)
				: base(owner)
			{
			}

			/// <summary>
			/// Reads one license plate by index through native code.
			/// </summary>
			protected override int GetNative(HNObject handle, int index, out HNObject hValue)
			{
				return NTrackingDetailsGetLicensePlate(handle, index, out hValue);
			}

			/// <summary>
			/// Native code returns the plate handle array pointer and its count.
			/// </summary>
			protected override int GetAllOutNative(HNObject handle, out IntPtr arhValues, out int valueCount)
			{
				return NTrackingDetailsGetLicensePlates(handle, out arhValues, out valueCount);
			}

			/// <summary>
			/// Asks native code for the plate count on each call.
			/// </summary>
			protected override int GetCountNative(HNObject handle, out int value)
			{
				return NTrackingDetailsGetLicensePlateCount(handle, out value);
			}

			#region Not supported

			protected override int GetAllNative(HNObject handle, IntPtr arhValues, int valuesLength)
			{
				throw new NotImplementedException();
			}

			protected override int SetNative(HNObject handle, int index, HNObject hValue)
			{
				throw new NotImplementedException();
			}

			protected override int AddNative(HNObject handle, HNObject hValue)
			{
				throw new NotImplementedException();
			}

			protected override int AddWithOutIndexNative(HNObject handle, HNObject hValue, out int index)
			{
				throw new NotImplementedException();
			}

			protected override int InsertNative(HNObject handle, int index, HNObject hValue)
			{
				throw new NotImplementedException();
			}

			protected override int RemoveWithOutIndexNative(HNObject handle, HNObject hValue, out int index)
			{
				throw new NotImplementedException();
			}

			protected override Func<NObject, object> GetObjectToCollection()
			{
				throw new NotImplementedException();
			}

			protected override int GetCapacityNative(HNObject handle, out int value)
			{
				throw new NotImplementedException();
			}

			protected override int SetCapacityNative(HNObject handle, int value)
			{
				throw new NotImplementedException();
			}

			protected override int RemoveAtNative(HNObject handle, int index)
			{
				throw new NotImplementedException();
			}

			protected override int RemoveRangeNative(HNObject handle, int index, int count)
			{
				throw new NotImplementedException();
			}

			protected override int ClearNative(HNObject handle)
			{
				throw new NotImplementedException();
			}

			protected override int AddCollectionChangedNative(HNObject hObject, HNCallback hCallback)
			{
				throw new NotImplementedException();
			}

			protected override int RemoveCollectionChangedNative(HNObject hObject, HNCallback hCallback)
			{
				throw new NotImplementedException();
			}

			#endregion

			/// <summary>
			/// Returns true; GetAllOutNative is the bulk-read override here that calls native code.
			/// </summary>
			protected override bool SupportsGetAllOut
			{
				get { return true; }
			}
		}

		#endregion

		#region Dll imports
		#region NTrackingDetailsTypeOf
		/// <summary>
		/// Like the source's imports, every entry point below uses Winapi and returns an int result
		/// code.
		/// </summary>
		[DllImport(NSurveillance.DllName, CallingConvention = CallingConvention.Winapi)]
		private static extern int NTrackingDetailsTypeOf(out HNObject value);
		#endregion
		
		#region NTrackingDetailsGetTimeStamp
		/// <summary>
		/// The long received here is what TimeStamp turns into DateTime ticks.
		/// </summary>
		[DllImport(NSurveillance.DllName, CallingConvention = CallingConvention.Winapi)]
		private static extern int NTrackingDetailsGetTimeStamp(HNObject hDetails, out long value);
		#endregion

		#region NTrackingDetailsGetFrameIndex
		[DllImport(NSurveillance.DllName, CallingConvention = CallingConvention.Winapi)]
		private static extern int NTrackingDetailsGetFrameIndex(HNObject hDetails, out UInt64 value);
		#endregion

		#region NTrackingDetailsGetSubjectType
		[DllImport(NSurveillance.DllName, CallingConvention = CallingConvention.Winapi)]
		private static extern int NTrackingDetailsGetSubjectType(HNObject hDetails, out NSurveillanceModalityType value);
		#endregion

		#region NTrackingDetailsGetRectangle
		[DllImport(NSurveillance.DllName, CallingConvention = CallingConvention.Winapi)]
		private static extern int NTrackingDetailsGetRectangle(HNObject hDetails, out Rectangle value);
		#endregion

		#region NTrackingDetailsGetAttributes
		[DllImport(NSurveillance.DllName, CallingConvention = CallingConvention.Winapi)]
		private static extern int NTrackingDetailsGetAttributes(HNObject hDetails, out HNObject phValue);
		#endregion

		#region NTrackingDetailsGetAttributesContainsDetails
		/// <summary>
		/// Marshalled with the default four-byte BOOL for bool out parameters.
		/// </summary>
		[DllImport(NSurveillance.DllName, CallingConvention = CallingConvention.Winapi)]
		private static extern int NTrackingDetailsGetAttributesContainsDetails(HNObject hDetails, out bool value);
		#endregion

		#region MatchResultCollection
		#region NTrackingDetailsGetMatchResultCount
		/// <summary>
		/// The three imports in this region take the tracking-details handle that
		/// MatchResultCollection receives from its base.
		/// </summary>
		[DllImport(NSurveillance.DllName, CallingConvention = CallingConvention.Winapi)]
		private static extern int NTrackingDetailsGetMatchResultCount(HNObject hDetails, out int value);
		#endregion
		#region NTrackingDetailsGetMatchResults
		/// <summary>
		/// Returns a native pointer to the handle array plus its length.
		/// </summary>
		[DllImport(NSurveillance.DllName, CallingConvention = CallingConvention.Winapi)]
		private static extern int NTrackingDetailsGetMatchResults(HNObject hDetails, out IntPtr arhValues, out int valueCount);
		#endregion
		#region NTrackingDetailsGetMatchResult
		[DllImport(NSurveillance.DllName, CallingConvention = CallingConvention.Winapi)]
		private static extern int NTrackingDetailsGetMatchResult(HNObject hDetails, int index, out HNObject hValue);
		#endregion
		#endregion

		#region LicensePlateCollection
		#region NTrackingDetailsGetLicensePlateCount
		/// <summary>
		/// The three imports in this region serve LicensePlateCollection in the same way.
		/// </summary>
		[DllImport(NSurveillance.DllName, CallingConvention = CallingConvention.Winapi)]
		private static extern int NTrackingDetailsGetLicensePlateCount(HNObject hDetails, out int value);
		#endregion
		#region NTrackingDetailsGetLicensePlate
		[DllImport(NSurveillance.DllName, CallingConvention = CallingConvention.Winapi)]
		private static extern int NTrackingDetailsGetLicensePlate(HNObject hDetails, int index, out HNObject value);
		#endregion
		#region NTrackingDetailsGetLicensePlates
		[DllImport(NSurveillance.DllName, CallingConvention = CallingConvention.Winapi)]
		private static extern int NTrackingDetailsGetLicensePlates(HNObject hDetails, out IntPtr values, out int valueCount);
		#endregion
		#endregion
		#endregion
	}
}
