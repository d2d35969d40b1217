/*
 * Wraps native surveillance detection output as managed objects: an NSurveillanceDetectionResult
 * exposes the analysed image, its modality and a read-only list of NSurveillanceDetectionDetails.
 * Each property is a thin pair of P/Invoke calls on the object's SafeHandle, with every returned
 * status passed to NResult.Check, so values are read from and written to native memory on each
 * access rather than cached in managed fields. Static constructors register both classes in
 * NTypeMap with a factory taking a handle, which lets handles handed back by native calls be
 * wrapped as these types.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using Neurotec;
using Neurotec.Biometrics;
using Neurotec.Collections.ObjectModel;
using Neurotec.Devices;
using Neurotec.Images;
using Neurotec.Interop;

namespace Neurotec.Surveillance
{
	#region NSurveillanceDetectionDetails
	/// <summary>
	/// One detected subject: its modality, bounding boxes, confidence, colour and type structs,
	/// plus handles to sub-detail objects for licence plate, vehicle, clothing, age group and face.
	/// </summary>
	public class NSurveillanceDetectionDetails : NObject
	{
		[DllImport("NSurveillance", CallingConvention = CallingConvention.Cdecl, EntryPoint = "NSurveillanceDetectionDetailsTypeOf")]
		private static extern int NSurveillanceDetectionDetailsTypeOf(out HNObject hValue);

		public new static NType NativeType
		{
			get { return GetObject<NType>(NSurveillanceDetectionDetailsTypeOf, true); }
		}

		[DllImport("NSurveillance", CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		private static extern int NSurveillanceDetectionDetailsCreate(out HNObject hValue);

		static NSurveillanceDetectionDetails()
		{
			// Registers the TypeOf export with a factory lambda, so a raw handle of this native
			// type is wrapped through the private constructor; the trailing types are handed to
			// the same registration alongside this one.
			NTypeMap.Add(NSurveillanceDetectionDetailsTypeOf, typeof(NSurveillanceDetectionDetails), h => new NSurveillanceDetectionDetails(h), typeof(NSurveillanceEventDetails), typeof(NVehicleDetails), typeof(NClothingDetails));
		}

		/// <summary>
		/// Wraps an existing native handle without allocating a new native object; used by the
		/// factory registered above.
		/// </summary>
		private NSurveillanceDetectionDetails(HNObject handle)
			: base(handle)
		{
		}

		/// <summary>
		/// Allocates a new native details object for the public constructor; the status is checked
		/// before the handle reaches the base constructor.
		/// </summary>
		private static HNObject Create()
		{
			HNObject h;
			NResult.Check(NSurveillanceDetectionDetailsCreate(out h));
			return h;
		}

		public NSurveillanceDetectionDetails()
			: base(Create())
		{
		}

		[DllImport("NSurveillance", CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		private static extern int NSurveillanceDetectionDetailsGetSubjectType(HNObject hDetails, out NSurveillanceModalityType value);

		[DllImport("NSurveillance", CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		private static extern int NSurveillanceDetectionDetailsSetSubjectType(HNObject hDetails, NSurveillanceModalityType value);

		/// <summary>
		/// Read and written straight through the native handle on every access; the same get/set
		/// shape repeats for each value-typed property below.
		/// </summary>
		public NSurveillanceModalityType SubjectType
		{
			get
			{
				NSurveillanceModalityType value;
				NResult.Check(NSurveillanceDetectionDetailsGetSubjectType(SafeHandle, out value));
				return value;
			}
			set
			{
				NResult.Check(NSurveillanceDetectionDetailsSetSubjectType(SafeHandle, value));
			}
		}

		[DllImport("NSurveillance", CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		private static extern int NSurveillanceDetectionDetailsGetRectangle(HNObject hDetails, out Rectangle value);

		[DllImport("NSurveillance", CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		private static extern int NSurveillanceDetectionDetailsSetRectangle(HNObject hDetails, [In] ref Rectangle value);

		/// <summary>
		/// The getter receives the struct as an out copy, and the setter passes the local by ref
		/// marked [In], so marshaling treats it as input to the native call.
		/// </summary>
		public Rectangle Rectangle
		{
			get
			{
				Rectangle value;
				NResult.Check(NSurveillanceDetectionDetailsGetRectangle(SafeHandle, out value));
				return value;
			}
			set
			{
				NResult.Check(NSurveillanceDetectionDetailsSetRectangle(SafeHandle, ref value));
			}
		}

		[DllImport("NSurveillance", CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		private static extern int NSurveillanceDetectionDetailsGetFaceRectangle(HNObject hDetails, out Rectangle value);

		[DllImport("NSurveillance", CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		private static extern int NSurveillanceDetectionDetailsSetFaceRectangle(HNObject hDetails, [In] ref Rectangle value);

		public Rectangle FaceRectangle
		{
			get
			{
				Rectangle value;
				NResult.Check(NSurveillanceDetectionDetailsGetFaceRectangle(SafeHandle, out value));
				return value;
			}
			set
			{
				NResult.Check(NSurveillanceDetectionDetailsSetFaceRectangle(SafeHandle, ref value));
			}
		}

		[DllImport("NSurveillance", CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		private static extern int NSurveillanceDetectionDetailsGetDetectionConfidence(HNObject hDetails, out float value);

		[DllImport("NSurveillance", CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		private static extern int NSurveillanceDetectionDetailsSetDetectionConfidence(HNObject hDetails, float value);

		/// <summary>
		/// No range is enforced in this wrapper, so any float, NaN included, is handed to the
		/// native setter unchanged.
		/// </summary>
		public float DetectionConfidence
		{
			get
			{
				float value;
				NResult.Check(NSurveillanceDetectionDetailsGetDetectionConfidence(SafeHandle, out value));
				return value;
			}
			set
			{
				NResult.Check(NSurveillanceDetectionDetailsSetDetectionConfidence(SafeHandle, value));
			}
		}

		[DllImport("NSurveillance", CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		private static extern int NSurveillanceDetectionDetailsGetObjectColor(HNObject hDetails, out NSurveillanceObjectColorDetails value);

		[DllImport("NSurveillance", CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		private static extern int NSurveillanceDetectionDetailsSetObjectColor(HNObject hDetails, [In] ref NSurveillanceObjectColorDetails value);

		/// <summary>
		/// The value is a struct copied out by value, so changing a field of the returned value
		/// alters only the local copy; assign the whole struct back through the setter to change
		/// the native object.
		/// </summary>
		public NSurveillanceObjectColorDetails ObjectColor
		{
			get
			{
				NSurveillanceObjectColorDetails value;
				NResult.Check(NSurveillanceDetectionDetailsGetObjectColor(SafeHandle, out value));
				return value;
			}
			set
			{
				NResult.Check(NSurveillanceDetectionDetailsSetObjectColor(SafeHandle, ref value));
			}
		}

		[DllImport("NSurveillance", CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		private static extern int NSurveillanceDetectionDetailsGetObjectType(HNObject hDetails, out NSurveillanceObjectTypeDetails value);

		[DllImport("NSurveillance", CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		private static extern int NSurveillanceDetectionDetailsSetObjectType(HNObject hDetails, [In] ref NSurveillanceObjectTypeDetails value);

		public NSurveillanceObjectTypeDetails ObjectType
		{
			get
			{
				NSurveillanceObjectTypeDetails value;
				NResult.Check(NSurveillanceDetectionDetailsGetObjectType(SafeHandle, out value));
				return value;
			}
			set
			{
				NResult.Check(NSurveillanceDetectionDetailsSetObjectType(SafeHandle, ref value));
			}
		}

		[DllImport("NSurveillance", CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		private static extern int NSurveillanceDetectionDetailsGetLicensePlateDetails(HNObject hDetails, out HNObject hValue);

		[DllImport("NSurveillance", CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		private static extern int NSurveillanceDetectionDetailsSetLicensePlateDetails(HNObject hDetails, HNObject hValue);

		/// <summary>
		/// Sub-details are separate native objects reached by handle: GetObject wraps the handle
		/// the getter export returns, and SetObject passes the handle of the given wrapper;
		/// vehicle, clothing, age group and face below use the same pattern.
		/// </summary>
		public NLicensePlateDetails LicensePlateDetails
		{
			get { return GetObject<NLicensePlateDetails>(NSurveillanceDetectionDetailsGetLicensePlateDetails); }
			set { SetObject(NSurveillanceDetectionDetailsSetLicensePlateDetails, value); }
		}

		[DllImport("NSurveillance", CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		private static extern int NSurveillanceDetectionDetailsGetVehicleDetails(HNObject hDetails, out HNObject value);

		[DllImport("NSurveillance", CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		private static extern int NSurveillanceDetectionDetailsSetVehicleDetails(HNObject hDetails, HNObject value);

		public NVehicleDetails VehicleDetails
		{
			get { return GetObject<NVehicleDetails>(NSurveillanceDetectionDetailsGetVehicleDetails); }
			set { SetObject(NSurveillanceDetectionDetailsSetVehicleDetails, value); }
		}

		[DllImport("NSurveillance", CallingConvention = CallingConvention.Cdecl, EntryPoint = "NSurveillanceDetectionDetailsGetClothingDetails")]
		private static extern int NSurveillanceDetectionDetailsGetClothingDetails(HNObject hDetails, out HNObject value);

		[DllImport("NSurveillance", CallingConvention = CallingConvention.Cdecl, EntryPoint = "NSurveillanceDetectionDetailsSetClothingDetails")]
		private static extern int NSurveillanceDetectionDetailsSetClothingDetails(HNObject hDetails, HNObject value);

		public NClothingDetails ClothingDetails
		{
			get { return GetObject<NClothingDetails>(NSurveillanceDetectionDetailsGetClothingDetails); }
			set { SetObject(NSurveillanceDetectionDetailsSetClothingDetails, value); }
		}

		[DllImport("NSurveillance", CallingConvention = CallingConvention.Cdecl, EntryPoint = "NSurveillanceDetectionDetailsGetAgeGroupDetails")]
		private static extern int NSurveillanceDetectionDetailsGetAgeGroupDetails(HNObject hDetails, out HNObject hValue);

		[DllImport("NSurveillance", CallingConvention = CallingConvention.Cdecl, EntryPoint = "NSurveillanceDetectionDetailsSetAgeGroupDetails")]
		private static extern int NSurveillanceDetectionDetailsSetAgeGroupDetails(HNObject hDetails, HNObject hValue);

		public NAgeGroupDetails AgeGroupDetails
		{
			get { return GetObject<NAgeGroupDetails>(NSurveillanceDetectionDetailsGetAgeGroupDetails); }
			set { SetObject(NSurveillanceDetectionDetailsSetAgeGroupDetails, value); }
		}

		[DllImport("NSurveillance", CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		private static extern int NSurveillanceDetectionDetailsGetFace(HNObject hDetails, out HNObject value);

		[DllImport("NSurveillance", CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		private static extern int NSurveillanceDetectionDetailsSetFace(HNObject hDetails, HNObject value);

		public NFace Face
		{
			get { return GetObject<NFace>(NSurveillanceDetectionDetailsGetFace); }
			set { SetObject(NSurveillanceDetectionDetailsSetFace, value); }
		}
	}
	#endregion

	#region NSurveillanceDetectionResult
	/// <summary>
	/// Has only a private constructor, so instances come from native handles through the factory
	/// registered in the static constructor.
	/// </summary>
	public class NSurveillanceDetectionResult : NObject
	{
		[DllImport("NSurveillance", CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		private static extern int NSurveillanceDetectionResultTypeOf(out HNObject hType);

		public new static NType NativeType
		{
			get { return GetObject<NType>(NSurveillanceDetectionResultTypeOf, true); }
		}

		/// <summary>
		/// Only getter exports are declared for the image and modality, so both properties below
		/// are read-only.
		/// </summary>
		[DllImport("NSurveillance", CallingConvention = CallingConvention.Cdecl, EntryPoint = "NSurveillanceDetectionResultGetImage")]
		private static extern int NSurveillanceDetectionResultGetImage(HNObject hDetails, out HNObject hValue);

		[DllImport("NSurveillance", CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		private static extern int NSurveillanceDetectionResultGetModalityType(HNObject hDetails, out NSurveillanceModalityType value);

		static NSurveillanceDetectionResult()
		{
			NTypeMap.Add(NSurveillanceDetectionResultTypeOf, typeof(NSurveillanceDetectionResult), h => new NSurveillanceDetectionResult(h), typeof(NSurveillanceDetectionDetails));
		}

		private NSurveillanceDetectionResult(HNObject hObject)
			: base(hObject)
		{
			// The collection is built with this result as its owner, so its native calls run
			// against this result.
			_details = new DetailsCollection(this);
		}

		public NImage Image
		{
			get { return GetObject<NImage>(NSurveillanceDetectionResultGetImage); }
		}

		public NSurveillanceModalityType ModalityType
		{
			get
			{
				NSurveillanceModalityType value;
				NResult.Check(NSurveillanceDetectionResultGetModalityType(SafeHandle, out value));
				return value;
			}
		}

		#region Details

		private readonly DetailsCollection _details;
		public DetailsCollection Details
		{
			get { return _details; }
		}

		/// <summary>
		/// Read-only view over the native details list: only count, indexed get and the out-based
		/// bulk read reach exports, while every mutating override, along with capacity, change
		/// notifications, GetAllNative and GetObjectToCollection, throws NotSupportedException.
		/// </summary>
		public class DetailsCollection : NObjectCollection<NSurveillanceDetectionDetails>
		{
			[DllImport("NSurveillance", CallingConvention = CallingConvention.Cdecl, EntryPoint = "NSurveillanceDetectionResultGetDetailsCount")]
			private static extern int NSurveillanceDetectionResultGetDetailsCount(HNObject hDetails, out int value);

			[DllImport("NSurveillance", CallingConvention = CallingConvention.Cdecl, EntryPoint = "NSurveillanceDetectionResultGetDetailsAt")]
			private static extern int NSurveillanceDetectionResultGetDetailsAt(HNObject hDetails, int index, out HNObject hValue);

			[DllImport("NSurveillance", CallingConvention = CallingConvention.Cdecl, EntryPoint = "NSurveillanceDetectionResultGetDetails")]
			private static extern int NSurveillanceDetectionResultGetDetails(HNObject hDetails, out IntPtr arhValues, out int valueCount);

			/// <summary>
			/// Internal, so code outside this assembly cannot create a collection for an arbitrary
			/// owner.
			/// </summary>
			internal DetailsCollection(NSurveillanceDetectionResult owner)
				: base(owner)
			{ }

			protected override int AddNative(HNObject handle, HNObject hValue)
			{
				throw new NotSupportedException();
			}

			protected override int AddWithOutIndexNative(HNObject handle, HNObject hValue, out int index)
			{
				throw new NotSupportedException();
			}

			protected override int AddCollectionChangedNative(HNObject hObject, HNCallback hCallback)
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

			/// <summary>
			/// Bulk read in one native call, which returns a pointer to an array of handles
			/// together with its count.
			/// </summary>
			protected override int GetAllOutNative(HNObject handle, out IntPtr arhValues, out int valueCount)
			{
				return NSurveillanceDetectionResultGetDetails(handle, out arhValues, out valueCount);
			}

			protected override int GetCountNative(HNObject handle, out int value)
			{
				return NSurveillanceDetectionResultGetDetailsCount(handle, out value);
			}

			/// <summary>
			/// The index is passed unchanged to the native export; this override adds no bounds
			/// check of its own.
			/// </summary>
			protected override int GetNative(HNObject handle, int index, out HNObject hValue)
			{
				return NSurveillanceDetectionResultGetDetailsAt(handle, index, out hValue);
			}

			protected override Func<NObject, object> GetObjectToCollection()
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

			/// <summary>
			/// Reports that the out-based bulk read is available; it has to stay consistent with
			/// GetAllOutNative being the only bulk read implemented here, since GetAllNative
			/// throws.
			/// </summary>
			protected override bool SupportsGetAllOut
			{
				get
				{
					return true;
				}
			}
		}

		#endregion
	}
	#endregion
}
