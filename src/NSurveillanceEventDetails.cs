/*
 * Wraps a native surveillance event record in a managed object whose getters each call one
 * function exported by the NSurveillance library on the object's handle. Scalar values come back
 * through out parameters and are checked with NResult.Check before they are returned. Object
 * values are built by the base-class GetObject and GetObjects helpers. A static constructor
 * registers the native type with NTypeMap, together with a factory lambda, so the library can wrap
 * handles it returns. Three nested read-only collections share the owner's handle to list best
 * matches, current matches and the tracking-details history.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using Neurotec;
using Neurotec.Collections;
using Neurotec.Collections.ObjectModel;
using Neurotec.Images;
using Neurotec.Biometrics;
using Neurotec.Media;
using Neurotec.Interop;
namespace Neurotec.Surveillance
{
	/// <summary>
	/// The constructor is private, so instances come only from the factory lambda registered in the
	/// static constructor. Every getter reads live data through SafeHandle and keeps no managed
	/// copy, except for the three collection wrappers.
	/// </summary>
	public sealed class NSurveillanceEventDetails : NObject
	{
		/// <summary>
		/// A read-only view of the owner's best match results. Reads by index, reads of all items
		/// and reads of the count each go to a separate native export, all on the owner's handle.
		/// </summary>
		public sealed class BestMatchCollection : NObjectReadOnlyCollection<NsedMatchResult>
		{
			#region Private Methods

			/// <summary>
			/// Reports how many best match results the record holds. GetCountNative forwards its
			/// output unchanged.
			/// </summary>
			[DllImport("NSurveillance")]
			private static extern int NsedGetBestMatchResultCount(HNObject hDetails, out int pValue);

			[DllImport("NSurveillance")]
			private static extern int NsedGetBestMatchResult(HNObject hDetails, int index, out HNObject phValue);

			/// <summary>
			/// Returns every result in one call, as a pointer to an array of handles plus the
			/// number of items in it.
			/// </summary>
			[DllImport("NSurveillance")]
			private static extern int NsedGetBestMatchResults(HNObject hDetails, out IntPtr parhValues, out int pValueCount);

			#endregion

			internal BestMatchCollection(NSurveillanceEventDetails owner)
				: base(owner)
			{
			}

			#region Overrides

			/// <summary>
			/// Maps an owner object to its _bestMatches field, which lets the base class find this
			/// collection from a NSurveillanceEventDetails instance.
			/// </summary>
			protected override Func<NObject, object> GetObjectToCollection()
			{
				return (obj) => ((NSurveillanceEventDetails)obj)._bestMatches;
			}

			protected override int GetNative(HNObject handle, int index, out HNObject hValue)
			{
				return NsedGetBestMatchResult(handle, index, out hValue);
			}

			/// <summary>
			/// The form that fills a caller-supplied buffer is not implemented and throws. Reading
			/// every result at once works only through GetAllOutNative.
			/// </summary>
			protected override int GetAllNative(HNObject handle, IntPtr arValues, int valuesLength)
			{
				throw new NotSupportedException();
			}

			/// <summary>
			/// Passes the array pointer and item count from the native call back unchanged.
			/// </summary>
			protected override int GetAllOutNative(HNObject handle, out IntPtr arhValues, out int valueCount)
			{
				return NsedGetBestMatchResults(handle, out arhValues, out valueCount);
			}

			protected override int GetCountNative(HNObject handle, out int value)
			{
				return NsedGetBestMatchResultCount(handle, out value);
			}

			/// <summary>
			/// The native side has no change notification for this collection, so registering or
			/// removing a callback throws NotSupportedException.
			/// </summary>
			protected override int AddCollectionChangedNative(HNObject hObject, HNCallback hCallback)
			{
				throw new NotSupportedException();
			}

			protected override int RemoveCollectionChangedNative(HNObject hObject, HNCallback hCallback)
			{
				throw new NotSupportedException();
			}

			/// <summary>
			/// Returns true, reporting that the out-array form used by GetAllOutNative is
			/// available.
			/// </summary>
			protected override bool SupportsGetAllOut { get { return true; } }

			#endregion
		}

		/// <summary>
		/// Has the same structure as BestMatchCollection, but reads the current match results
		/// through the NsedGetCurrent* exports.
		/// </summary>
		public sealed class CurrentMatchCollection : NObjectReadOnlyCollection<NsedMatchResult>
		{
			#region Private Methods

			[DllImport("NSurveillance")]
			private static extern int NsedGetCurrentMatchResultCount(HNObject hDetails, out int pValue);

			[DllImport("NSurveillance")]
			private static extern int NsedGetCurrentMatchResult(HNObject hDetails, int index, out HNObject phValue);

			[DllImport("NSurveillance")]
			private static extern int NsedGetCurrentMatchResults(HNObject hDetails, out IntPtr parhValues, out int pValueCount);

			#endregion

			internal CurrentMatchCollection(NSurveillanceEventDetails owner)
				: base(owner)
			{
			}

			#region Overrides

			/// <summary>
			/// Lets the base class find this collection on an owner by returning that owner's
			/// _currentMatches field.
			/// </summary>
			protected override Func<NObject, object> GetObjectToCollection()
			{
				return (obj) => ((NSurveillanceEventDetails)obj)._currentMatches;
			}

			protected override int GetNative(HNObject handle, int index, out HNObject hValue)
			{
				return NsedGetCurrentMatchResult(handle, index, out hValue);
			}

			protected override int GetAllNative(HNObject handle, IntPtr arValues, int valuesLength)
			{
				throw new NotSupportedException();
			}

			protected override int GetAllOutNative(HNObject handle, out IntPtr arhValues, out int valueCount)
			{
				return NsedGetCurrentMatchResults(handle, out arhValues, out valueCount);
			}

			protected override int GetCountNative(HNObject handle, out int value)
			{
				return NsedGetCurrentMatchResultCount(handle, out value);
			}

			protected override int AddCollectionChangedNative(HNObject hObject, HNCallback hCallback)
			{
				throw new NotSupportedException();
			}

			protected override int RemoveCollectionChangedNative(HNObject hObject, HNCallback hCallback)
			{
				throw new NotSupportedException();
			}

			protected override bool SupportsGetAllOut { get { return true; } }

			#endregion
		}

		/// <summary>
		/// Derives from the writable NObjectCollection, yet every mutating override throws
		/// NotSupportedException. Only reading by index, reading everything as an out array and
		/// reading the count reach native code.
		/// </summary>
		public sealed class TrackingDetailsCollection : NObjectCollection<NTrackingDetails>
		{
			#region Private Methods

			[DllImport("NSurveillance")]
			private static extern int NsedGetTrackingDetailsHistory(HNObject hDetails, int index, out HNObject value);

			[DllImport("NSurveillance")]
			private static extern int NsedGetTrackingDetailsHistories(HNObject hDetails, out IntPtr arhValues, out int valueCount);

			[DllImport("NSurveillance")]
			private static extern int NsedGetTrackingDetailsHistoryCount(HNObject hDetails, out int value);
			#endregion

			internal TrackingDetailsCollection(NSurveillanceEventDetails owner)
				: base(owner)
			{
			}

			#region Overrides

			/// <summary>
			/// Reads the tracking-details entry at the given index from the owner's history.
			/// </summary>
			protected override int GetNative(HNObject handle, int index, out HNObject hValue)
			{
				return NsedGetTrackingDetailsHistory(handle, index, out hValue);
			}

			/// <summary>
			/// Returns the whole history in one call, as a handle array and its length.
			/// </summary>
			protected override int GetAllOutNative(HNObject handle, out IntPtr arhValues, out int valueCount)
			{
				return NsedGetTrackingDetailsHistories(handle, out arhValues, out valueCount);
			}

			protected override int GetCountNative(HNObject handle, out int value)
			{
				return NsedGetTrackingDetailsHistoryCount(handle, out value);
			}

			protected override int GetAllNative(HNObject handle, IntPtr arhValues, int valuesLength)
			{
				throw new NotSupportedException();
			}

			/// <summary>
			/// Set, add, insert, remove, clear and the capacity overrides all throw
			/// NotSupportedException. Any attempt to change the history fails before native code is
			/// called.
			/// </summary>
			protected override int SetNative(HNObject handle, int index, HNObject hValue)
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

			protected override int InsertNative(HNObject handle, int index, HNObject hValue)
			{
				throw new NotSupportedException();
			}

			protected override int RemoveWithOutIndexNative(HNObject handle, HNObject hValue, out int index)
			{
				throw new NotSupportedException();
			}

			/// <summary>
			/// Unlike the two match collections, this override throws instead of mapping the owner
			/// to _trackingDetailsHistory.
			/// </summary>
			protected override Func<NObject, object> GetObjectToCollection()
			{
				throw new NotSupportedException();
			}

			protected override int GetCapacityNative(HNObject handle, out int value)
			{
				throw new NotSupportedException();
			}

			protected override int SetCapacityNative(HNObject handle, int value)
			{
				throw new NotSupportedException();
			}

			protected override int RemoveAtNative(HNObject handle, int index)
			{
				throw new NotSupportedException();
			}

			protected override int RemoveRangeNative(HNObject handle, int index, int count)
			{
				throw new NotSupportedException();
			}

			protected override int ClearNative(HNObject handle)
			{
				throw new NotSupportedException();
			}

		/// <summary>
		/// Registering or removing change callbacks throws, so callers cannot subscribe to changes
		/// in the history.
		/// </summary>
		protected override int AddCollectionChangedNative(HNObject hObject, HNCallback hCallback)
		{
			throw new NotSupportedException();
		}

		protected override int RemoveCollectionChangedNative(HNObject hObject, HNCallback hCallback)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Returns true, marking GetAllOutNative as the supported way to read every entry at once.
		/// </summary>
		protected override bool SupportsGetAllOut { get { return true; } }

		#endregion
		}

		#region Private Fields

		/// <summary>
		/// As a C# static constructor, this runs once, before the first instance is created or any
		/// static member is used, so the type registrations are in place before any handle is
		/// wrapped.
		/// </summary>
		static NSurveillanceEventDetails()
		{
			// Maps the native type to this class and gives a lambda that wraps a raw handle in a
			// new instance. The typeof list passes along the related types this record exposes.
			NTypeMap.Add(NSurveillanceEventDetailsTypeOf, typeof(NSurveillanceEventDetails), handle => new NSurveillanceEventDetails(handle),
				typeof(NSurveillance), typeof(NsedMatchResult), typeof(NSurveillanceObjectType), typeof(NSurveillanceObjectTypeDetails),
				typeof(NSurveillanceObjectColor), typeof(NSurveillanceObjectColorDetails), typeof(NSurveillanceObjectDirection),
				typeof(NSurveillanceObjectDirectionDetails), typeof(NLicensePlateDetails));

			// Registers the modality enum's native type separately, using its own TypeOf export.
			NTypeMap.Add(NSurveillanceModalityTypeTypeOf, typeof(NSurveillanceModalityType));
		}

		/// <summary>
		/// These three fields are readonly and set once in the constructor, so BestMatches,
		/// CurrentMatches and TrackingDetailsHistory return the same wrapper instance on every
		/// call.
		/// </summary>
		private readonly BestMatchCollection _bestMatches;
		private readonly CurrentMatchCollection _currentMatches;
		private readonly TrackingDetailsCollection _trackingDetailsHistory;

		#endregion

		#region Private Methods

		/// <summary>
		/// Fetches the native type descriptor. It feeds both the NativeType property and the
		/// NTypeMap registration.
		/// </summary>
		[DllImport("NSurveillance")]
		private static extern int NSurveillanceEventDetailsTypeOf(out HNObject hValue);

		/// <summary>
		/// Returns a handle to an error object that the Error property turns into an exception.
		/// </summary>
		[DllImport("NSurveillance")]
		private static extern int NsedGetError(HNObject hDetails, out HNObject phValue);

		[DllImport("NSurveillance")]
		private static extern int NsedGetTraceIndex(HNObject hDetails, out int pValue);

		[DllImport("NSurveillance")]
		private static extern int NsedGetSource(HNObject hDetails, out HNObject pValue);

		[DllImport("NSurveillance")]
		private static extern int NsedGetFrameIndex(HNObject hDetails, out ulong pValue);

		/// <summary>
		/// Returns a tick count that the TimeStamp property turns into a UTC DateTime.
		/// </summary>
		[DllImport("NSurveillance")]
		private static extern int NsedGetTimeStamp(HNObject hDetails, out long pValue);

		/// <summary>
		/// Returns a tick count that the VideoTimeStamp property turns into a TimeSpan offset.
		/// </summary>
		[DllImport("NSurveillance")]
		private static extern int NsedGetVideoTimeStamp(HNObject hDetails, out long pValue);

		/// <summary>
		/// Feeds GetOriginalImage and the OriginalImage property. Only the Ex form is declared.
		/// </summary>
		[DllImport("NSurveillance")]
		private static extern int NsedGetOriginalImageEx(HNObject hDetails, out HNObject pValue);

		[DllImport("NSurveillance")]
		private static extern int NsedGetVideoSample(HNObject hDetails, out HNObject pValue);

		/// <summary>
		/// Returns a pointer to an array of attribute handles and its length, which
		/// GetDetectedFaces passes to GetObjects.
		/// </summary>
		[DllImport("NSurveillance")]
		private static extern int NsedGetDetectedFaces(HNObject hDetails, out IntPtr parhValues, out int pValueCount);

		[DllImport("NSurveillance")]
		private static extern int NsedGetAttributes(HNObject hDetails, out HNObject phValue);

		[DllImport("NSurveillance")]
		private static extern int NsedGetFace(HNObject hDetails, out HNObject phValue);

		/// <summary>
		/// Writes straight into a System.Drawing.Rectangle, so the native layout must match that
		/// struct.
		/// </summary>
		[DllImport("NSurveillance")]
		private static extern int NsedGetRectangle(HNObject hDetails, out Rectangle pValue);

		[DllImport("NSurveillance")]
		private static extern int NsedGetAttributesContainsDetails(HNObject hDetails, out bool pValue);

		[DllImport("NSurveillance")]
		private static extern int NsedGetMaskConfidence(HNObject hDetails, out byte value);

		[DllImport("NSurveillance")]
		private static extern int NsedGetTemplateEx(HNObject hDetails, out HNObject hValue);

		[DllImport("NSurveillance")]
		private static extern int NsedGetSubjectTemplate(HNObject hDetails, out HNObject phValue);

		[DllImport("NSurveillance")]
		private static extern int NsedGetModalityType(HNObject hDetails, out NSurveillanceModalityType value);

		[DllImport("NSurveillance")]
		private static extern int NsedGetSubjectType(HNObject hDetails, out NSurveillanceModalityType value);

		[DllImport("NSurveillance")]
		private static extern int NsedGetFaceConfidence(HNObject hDetails, out byte phValue);

		[DllImport("NSurveillance")]
		private static extern int NsedGetObjectColor(HNObject hDetails, out NSurveillanceObjectColorDetails value);

		[DllImport("NSurveillance")]
		private static extern int NsedGetObjectType(HNObject hDetails, out NSurveillanceObjectTypeDetails value);

		[DllImport("NSurveillance")]
		private static extern int NsedGetObjectDirection(HNObject hDetails, out NSurveillanceObjectDirectionDetails value);

		[DllImport("NSurveillance")]
		private static extern int NsedGetFaceRectangle(HNObject hDetails, out Rectangle value);

		[DllImport("NSurveillance")]
		private static extern int NSurveillanceObjectTypeTypeOf(out HNObject hValue);

		[DllImport("NSurveillance")]
		private static extern int NSurveillanceObjectTypeDetailsTypeOf(out HNObject hValue);

		[DllImport("NSurveillance")]
		private static extern int NSurveillanceObjectDirectionTypeOf(out HNObject hValue);

		[DllImport("NSurveillance")]
		private static extern int NSurveillanceObjectDirectionDetailsTypeOf(out HNObject hValue);

		[DllImport("NSurveillance")]
		private static extern int NSurveillanceObjectColorTypeOf(out HNObject hValue);

		[DllImport("NSurveillance")]
		private static extern int NSurveillanceObjectColorDetailsTypeOf(out HNObject hValue);

		[DllImport("NSurveillance")]
		private static extern int NsedGetLicensePlateDetails(HNObject hDetails, out HNObject hValue);

		[DllImport("NSurveillance")]
		private static extern int NsedGetDetectionConfidence(HNObject hDetails, out float value);

		[DllImport("NSurveillance")]
		private static extern int NSurveillanceModalityTypeTypeOf(out HNObject hValue);

		[DllImport("NSurveillance")]
		private static extern int NsedGetVehicleDetails(HNObject hDetails, out HNObject hValue);

		[DllImport("NSurveillance")]
		private static extern int NsedGetClothingDetails(HNObject hDetails, out HNObject hValue);

		[DllImport("NSurveillance")]
		private static extern int NsedGetAgeGroupDetails(HNObject hDetails, out HNObject hValue);

		[DllImport("NSurveillance")]
		private static extern int NsedGetMergedSubject(HNObject hDetails, out HNObject hValue);

		[DllImport("NSurveillance")]
		private static extern int NsedGetSplitFromSubject(HNObject hDetails, out HNObject hValue);

		[DllImport("NSurveillance")]
		private static extern int NsedGetBestDetails(HNObject hDetails, out HNObject hValue);

		#endregion

		#region Public Properties

		/// <summary>
		/// Each static property reads a native type descriptor through its TypeOf export and passes
		/// true to GetObject.
		/// </summary>
		public static NType NativeType { get { return GetObject<NType>(NSurveillanceEventDetailsTypeOf, true); } }
		public static NType NSurveillanceModalityTypeNativeType { get { return GetObject<NType>(NSurveillanceModalityTypeTypeOf, true); } }
		public static NType NSurveillanceObjectTypeNativeType { get { return GetObject<NType>(NSurveillanceObjectTypeTypeOf, true); } }
		public static NType NSurveillanceObjectTypeDetailsNativeType { get { return GetObject<NType>(NSurveillanceObjectTypeDetailsTypeOf, true); } }
		public static NType NSurveillanceObjectDirectionNativeType { get { return GetObject<NType>(NSurveillanceObjectDirectionTypeOf, true); } }
		public static NType NSurveillanceObjectDirectionDetailsNativeType { get { return GetObject<NType>(NSurveillanceObjectDirectionDetailsTypeOf, true); } }
		public static NType NSurveillanceObjectColorNativeType { get { return GetObject<NType>(NSurveillanceObjectColorTypeOf, true); } }
		public static NType NSurveillanceObjectColorDetailsNativeType { get { return GetObject<NType>(NSurveillanceObjectColorDetailsTypeOf, true); } }
		#endregion

		#region Constructors

		/// <summary>
		/// Wraps an existing native handle. Each collection is given this object as its owner, so
		/// their native calls use this object's handle.
		/// </summary>
		private NSurveillanceEventDetails(HNObject handle)
			: base(handle)
		{
			// The collections are built after base(handle) has run, so the owner they receive
			// already has its handle.
			_bestMatches = new BestMatchCollection(this);
			_currentMatches = new CurrentMatchCollection(this);
			_trackingDetailsHistory = new TrackingDetailsCollection(this);
		}

		#endregion

		#region Public Methods
		/// <summary>
		/// Builds one NLAttributes per handle in the array returned by NsedGetDetectedFaces. An
		/// empty native array gives an empty result.
		/// </summary>
		public NLAttributes[] GetDetectedFaces()
		{
			return GetObjects<NLAttributes>(NsedGetDetectedFaces);
		}

		/// <summary>
		/// Unlike the getters that take a cache argument, this calls GetObject without one.
		/// </summary>
		public NLTemplate GetSubjectTemplate()
		{
			return GetObject<NLTemplate>(NsedGetSubjectTemplate);
		}

		/// <summary>
		/// Passes the caller's cache flag straight to GetObject. The OriginalImage property calls
		/// this with true.
		/// </summary>
		public NImage GetOriginalImage(bool cache)
		{
			return GetObject<NImage>(NsedGetOriginalImageEx, cache);
		}

		public NVideoSample GetVideoSample(bool cache)
		{
			return GetObject<NVideoSample>(NsedGetVideoSample, cache);
		}

		/// <summary>
		/// Passes the cache flag to GetObject. The Attributes property calls this with true.
		/// </summary>
		public NLAttributes GetAttribtues(bool cache)
		{
			return GetObject<NLAttributes>(NsedGetAttributes, cache);
		}

		public NFace GetFace(bool cache)
		{
			return GetObject<NFace>(NsedGetFace, cache);
		}
		#endregion

		#region Public Properties

		/// <summary>
		/// Casts the base owner to NSurveillance. An owner of another type throws
		/// InvalidCastException, while a null owner gives null.
		/// </summary>
		public NSurveillance Owner
		{
			get
			{
				return (NSurveillance)base.Owner;
			}
		}

		/// <summary>
		/// Returns the integer from NsedGetTraceIndex after its status code has passed
		/// NResult.Check.
		/// </summary>
		public int TraceIndex
		{
			get
			{
				int value;
				// Calls NResult.Check on the status before returning, so the out value is handed
				// back only after the check.
				NResult.Check(NsedGetTraceIndex(SafeHandle, out value));
				return value;
			}
		}

		/// <summary>
		/// Passes false as GetObject's second argument, where Template, OriginalImage, Attributes
		/// and Face pass true.
		/// </summary>
		public NSurveillanceSource Source
		{
			get
			{
				return GetObject<NSurveillanceSource>(NsedGetSource, false);
			}
		}

		public ulong FrameIndex
		{
			get
			{
				ulong value;
				NResult.Check(NsedGetFrameIndex(SafeHandle, out value));
				return value;
			}
		}

		/// <summary>
		/// Reads the native value as .NET ticks of 100 nanoseconds, counted from 0001-01-01.
		/// </summary>
		public DateTime TimeStamp
		{
			get
			{
				long value;
				NResult.Check(NsedGetTimeStamp(SafeHandle, out value));
				// The result is marked UTC and no time zone conversion is applied. For example, a
				// value of 0 gives DateTime.MinValue, and 10,000,000 gives one second after it.
				return new DateTime(value, DateTimeKind.Utc);
			}
		}

		/// <summary>
		/// Reads the native value as a tick count for an offset.
		/// </summary>
		public TimeSpan VideoTimeStamp
		{
			get
			{
				long value;
				NResult.Check(NsedGetVideoTimeStamp(SafeHandle, out value));
				// A value of 10,000,000 ticks becomes a TimeSpan of exactly one second, and 0
				// becomes TimeSpan.Zero.
				return new TimeSpan(value);
			}
		}

		/// <summary>
		/// These three properties are shorthand for the matching Get methods, each called with
		/// cache set to true.
		/// </summary>
		public NImage OriginalImage { get { return GetOriginalImage(true); } }
		public NLAttributes Attributes { get { return GetAttribtues(true); } }
		public NFace Face { get { return GetFace(true); } }

		public bool AttributesContainsDetails
		{
			get
			{
				bool value;
				NResult.Check(NsedGetAttributesContainsDetails(SafeHandle, out value));
				return value;
			}
		}

		/// <summary>
		/// Rectangle and FaceRectangle use separate native exports and can return different values.
		/// </summary>
		public Rectangle Rectangle
		{
			get
			{
				Rectangle value;
				NResult.Check(NsedGetRectangle(SafeHandle, out value));
				return value;
			}
		}

		/// <summary>
		/// Reads the template through NsedGetTemplateEx and passes true as GetObject's second
		/// argument.
		/// </summary>
		public NLTemplate Template
		{
			get
			{
				return GetObject<NLTemplate>(NsedGetTemplateEx, true);
			}
		}

		/// <summary>
		/// ModalityType and SubjectType both return NSurveillanceModalityType, but read it from
		/// different exports.
		/// </summary>
		public NSurveillanceModalityType ModalityType
		{
			get
			{
				NSurveillanceModalityType value;
				NResult.Check(NsedGetModalityType(SafeHandle, out value));
				return value;
			}
		}

		public NSurveillanceModalityType SubjectType
		{
			get
			{
				NSurveillanceModalityType value;
				NResult.Check(NsedGetSubjectType(SafeHandle, out value));
				return value;
			}
		}

		/// <summary>
		/// Returns the native byte unchanged, so its range is 0 to 255. DetectionConfidence, by
		/// contrast, is a float.
		/// </summary>
		public byte FaceConfidence
		{
			get
			{
				byte value;
				NResult.Check(NsedGetFaceConfidence(SafeHandle, out value));
				return value;
			}
		}

		/// <summary>
		/// Both match properties return the wrapper built in the constructor. Its contents are read
		/// from native code each time the collection is accessed.
		/// </summary>
		public BestMatchCollection BestMatches
		{
			get
			{
				return _bestMatches;
			}
		}

		public CurrentMatchCollection CurrentMatches
		{
			get
			{
				return _currentMatches;
			}
		}

		/// <summary>
		/// Builds a managed exception from the native error object through NError.Get.
		/// </summary>
		public Exception Error
		{
			get
			{
				HNObject hError;
				NResult.Check(NsedGetError(SafeHandle, out hError));
				// The using block disposes the native error handle once NError.Get returns, and
				// also if NError.Get throws.
				using (hError)
				{
					return NError.Get(hError);
				}
			}
		}

		/// <summary>
		/// Returns the float unchanged, with no scaling or clamping.
		/// </summary>
		public float DetectionConfidence
		{
			get
			{
				float value;
				NResult.Check(NsedGetDetectionConfidence(SafeHandle, out value));
				return value;
			}
		}

		/// <summary>
		/// Object color, type and direction are structs filled in place through out parameters, not
		/// wrapped handles.
		/// </summary>
		public NSurveillanceObjectColorDetails ObjectColor
		{
			get
			{
				NSurveillanceObjectColorDetails value;
				NResult.Check(NsedGetObjectColor(SafeHandle, out value));
				return value;
			}
		}

		public NSurveillanceObjectTypeDetails ObjectType
		{
			get
			{
				NSurveillanceObjectTypeDetails value;
				NResult.Check(NsedGetObjectType(SafeHandle, out value));
				return value;
			}
		}

		public NSurveillanceObjectDirectionDetails ObjectDirection
		{
			get
			{
				NSurveillanceObjectDirectionDetails value;
				NResult.Check(NsedGetObjectDirection(SafeHandle, out value));
				return value;
			}
		}

		public Rectangle FaceRectangle
		{
			get
			{
				Rectangle value;
				NResult.Check(NsedGetFaceRectangle(SafeHandle, out value));
				return value;
			}
		}

		/// <summary>
		/// License plate, clothing, vehicle and age group details are each fetched with a GetObject
		/// call that has no cache argument.
		/// </summary>
		public NLicensePlateDetails LicensePlateDetails
		{
			get
			{
				return GetObject<NLicensePlateDetails>(NsedGetLicensePlateDetails);
			}
		}

		public NClothingDetails ClothingDetails
		{
			get
			{
				return GetObject<NClothingDetails>(NsedGetClothingDetails);
			}
		}

		public NVehicleDetails VehicleDetails
		{
			get
			{
				return GetObject<NVehicleDetails>(NsedGetVehicleDetails);
			}
		}

		public NAgeGroupDetails AgeGroupDetails
		{
			get
			{
				return GetObject<NAgeGroupDetails>(NsedGetAgeGroupDetails);
			}
		}

		/// <summary>
		/// MergedSubject, SplitFromSubject and BestDetails return other event records of this same
		/// class, each from its own export.
		/// </summary>
		public NSurveillanceEventDetails MergedSubject
		{
			get
			{
				return GetObject<NSurveillanceEventDetails>(NsedGetMergedSubject);
			}
		}

		public NSurveillanceEventDetails SplitFromSubject
		{
			get
			{
				return GetObject<NSurveillanceEventDetails>(NsedGetSplitFromSubject);
			}
		}

		public NSurveillanceEventDetails BestDetails
		{
			get
			{
				return GetObject<NSurveillanceEventDetails>(NsedGetBestDetails);
			}
		}

		/// <summary>
		/// Returns the read-only-in-practice history wrapper. Any attempt to change it throws
		/// NotSupportedException.
		/// </summary>
		public TrackingDetailsCollection TrackingDetailsHistory
		{
			get
			{
				return _trackingDetailsHistory;
			}
		}
		#endregion
	}
}
