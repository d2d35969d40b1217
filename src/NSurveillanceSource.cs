/*
 * Wraps a native surveillance source handle so that managed code can create a source in one of
 * three ways: empty, from a camera, or from a media reader. Code can then read the source's kind,
 * state, length, position, error and warning, and change its camera, video, modality and media
 * format. Each private Create overload calls a native constructor and checks its result. The
 * handle goes to a public constructor, which chains into the private constructor, and that
 * constructor attaches the search-area collection. The nested SearchAreaCollection sends indexed
 * reads, counts, bulk reads, adds, index removals and clearing to native entry points, using the
 * owning source's handle.
 */
using System;
using System.Runtime.InteropServices;
using Neurotec.Surveillance;
using Neurotec.Media;
using Neurotec.Devices;
using Neurotec.Collections.ObjectModel;
using Neurotec.Interop;
using Neurotec.IO;
using System.Drawing;

namespace Neurotec.Surveillance
{
	#region Public class NSurveillanceSource

	/// <summary>
	/// Sealed. GetProperty, SetProperty, GetString, GetObject and similar helpers are called
	/// unqualified but not declared here, so they come from the NExpandableObject base chain.
	/// </summary>
	public sealed class NSurveillanceSource : NExpandableObject
	{
		#region Static methods

		#region Public static methods

		#region NativeType

		/// <summary>
		/// Looks up the native type descriptor through NSurveillanceSourceTypeOf, the same entry
		/// point the static constructor registers in NTypeMap.
		/// </summary>
		public static NType NativeType
		{
			get { return GetObject<NType>(NSurveillanceSourceTypeOf, true); }
		}

		#endregion

		#endregion

		#region Private static methods

		#region Create

		/// <summary>
		/// NResult.Check runs on the native result before the handle is returned, so a constructor
		/// only goes on with a handle from a call that passed that check.
		/// </summary>
		private static HNObject Create()
		{
			HNObject handle;
			NResult.Check(NSurveillanceSourceCreate(out handle));
			return handle;
		}

		/// <summary>
		/// camera.SafeHandle is read before the native call, so a null camera throws
		/// NullReferenceException and no native source is created. The modality flags are passed
		/// through unchanged.
		/// </summary>
		private static HNObject Create(NSurveillanceModalityType modalities, NCamera camera)
		{
			HNObject handle;
			NResult.Check(NSurveillanceSourceCreateFromCameraEx(camera.SafeHandle, modalities, out handle));
			return handle;
		}

		/// <summary>
		/// Follows the camera overload, but for a media reader; a null reader fails the same way,
		/// before any native call.
		/// </summary>
		private static HNObject Create(NSurveillanceModalityType modalities, NMediaReader reader)
		{
			HNObject handle;
			NResult.Check(NSurveillanceSourceCreateFromMediaReaderEx(reader.SafeHandle, modalities, out handle));
			return handle;
		}

		#endregion

		#region Static constructor

		/// <summary>
		/// Registers a factory lambda so that native handles of this type can be wrapped as
		/// NSurveillanceSource through the private handle constructor. The other listed types are
		/// registered along with it.
		/// </summary>
		static NSurveillanceSource()
		{
			NTypeMap.Add(NSurveillanceSourceTypeOf, typeof(NSurveillanceSource), h => new NSurveillanceSource(h),
				typeof(NSurveillance), typeof(NCamera), typeof(NMediaReader), typeof(NSearchArea));
		}

		#endregion

		#endregion

		#endregion

		/// <summary>
		/// Created once per wrapper in the private constructor and returned by SearchArea. The
		/// nested collection's GetObjectToCollection reads this field back from an owner object.
		/// </summary>
		private SearchAreaCollection searchAreas;

		#region Private constructors

		/// <summary>
		/// All three public constructors and the NTypeMap factory end here, so every instance gets
		/// its search-area collection, whether it was created in managed code or wrapped from an
		/// existing handle.
		/// </summary>
		private NSurveillanceSource(HNObject handle)
			: base(handle)
		{
			searchAreas = new SearchAreaCollection(this);
		}

		#endregion

		#region Public constructors

		/// <summary>
		/// Creates a source with no camera or media reader passed in.
		/// </summary>
		public NSurveillanceSource()
			: this(Create())
		{
		}

		public NSurveillanceSource(NSurveillanceModalityType modalities, NCamera camera)
			: this(Create(modalities, camera))
		{
		}

		public NSurveillanceSource(NSurveillanceModalityType modalities, NMediaReader reader)
			: this(Create(modalities, reader))
		{
		}

		#endregion

		#region Public properties

		/// <summary>
		/// Hides the base Owner with a typed view. A null base owner stays null, while an owner of
		/// any other type throws InvalidCastException.
		/// </summary>
		public new NSurveillance Owner { get { return (NSurveillance)base.Owner; } }

		/// <summary>
		/// Both accessors call native code on every access; nothing about the camera is cached in a
		/// managed field, so the getter reflects native state at that moment.
		/// </summary>
		public NCamera Camera
		{
			get { return GetObject<NCamera>(NSurveillanceSourceGetCamera); }
			set { NResult.Check(NSurveillanceSourceSetCamera(SafeHandle, ToHandle(value))); }
		}

		/// <summary>
		/// Follows the Camera property: the media reader is fetched from or stored in native code
		/// on each access.
		/// </summary>
		public NMediaReader Video
		{
			get { return GetObject<NMediaReader>(NSurveillanceSourceGetVideo); }
			set { NResult.Check(NSurveillanceSourceSetVideo(SafeHandle, ToHandle(value))); }
		}

		/// <summary>
		/// Read-only, and queried from native code on each access; there is no setter.
		/// </summary>
		public NSurveillanceSourceType Type
		{
			get
			{
				NSurveillanceSourceType value;
				NResult.Check(NSurveillanceSourceGetType(SafeHandle, out value));
				return value;
			}
		}

		/// <summary>
		/// Settable after construction; the constructors' modalities argument is only the starting
		/// value given to native code.
		/// </summary>
		public NSurveillanceModalityType ModalityType
		{
			get
			{
				NSurveillanceModalityType value;
				NResult.Check(NSurveillanceSourceGetModalityType(SafeHandle, out value));
				return value;
			}
			set { NResult.Check(NSurveillanceSourceSetModalityType(SafeHandle, value)); }
		}

		public NMediaState State
		{
			get
			{
				NMediaState value;
				NResult.Check(NSurveillanceSourceGetState(SafeHandle, out value));
				return value;
			}
		}

		/// <summary>
		/// The native value becomes TimeSpan ticks of 100 ns, so a native 50,000,000 becomes five
		/// seconds.
		/// </summary>
		public TimeSpan Length
		{
			get
			{
				long value;
				NResult.Check(NSurveillanceSourceGetLength(SafeHandle, out value));
				return new TimeSpan(value);
			}
		}

		/// <summary>
		/// Uses the same tick conversion as Length; for example, a Position of 25,000,000 against a
		/// Length of 50,000,000 is the halfway point.
		/// </summary>
		public TimeSpan Position
		{
			get
			{
				long value;
				NResult.Check(NSurveillanceSourceGetPosition(SafeHandle, out value));
				return new TimeSpan(value);
			}
		}

		/// <summary>
		/// The native error handle is disposed by the using block once NError.Get has built the
		/// exception from it. Returning from inside the block still runs that disposal.
		/// </summary>
		public Exception Error
		{
			get
			{
				HNObject handle;
				NResult.Check(NSurveillanceSourceGetError(SafeHandle, out handle));
				using (handle) { return NError.Get(handle); }
			}
		}

		/// <summary>
		/// Read through the inherited GetString helper, which is given the native getter.
		/// </summary>
		public string Warning
		{
			get { return GetString(NSurveillanceSourceGetWarning); }
		}

		/// <summary>
		/// Each add and each remove wraps the delegate in a new HNCallback bound to this object and
		/// disposes that wrapper when the native call returns. Removal therefore passes a freshly
		/// built wrapper for the same delegate and target, not the one passed at add time.
		/// </summary>
		public event EventHandler<EventArgs> IsCapturingChanged
		{
			add
			{
				using (HNCallback callback = NTypes.CreateCallback(NObject.callback, this, value))
				{
					NResult.Check(NSurveillanceSourceAddIsCapturingChanged(SafeHandle, callback));
				}
			}
			remove
			{
				using (HNCallback callback = NTypes.CreateCallback(NObject.callback, this, value))
				{
					NResult.Check(NSurveillanceSourceRemoveIsCapturingChanged(SafeHandle, callback));
				}
			}
		}

		/// <summary>
		/// Marked obsolete in favour of SearchArea. The setter passes the rectangle by reference
		/// with [In], so native code reads it but nothing is copied back into value.
		/// </summary>
		[Obsolete("Use SearchArea instead.")]
		public RectangleF RegionOfInterest
		{
			get
			{
				RectangleF value;
				NResult.Check(NSurveillanceSourceGetRegionOfInterest(SafeHandle, out value));
				return value;
			}
			set { NResult.Check(NSurveillanceSourceSetRegionOfInterest(SafeHandle, ref value)); }
		}

		/// <summary>
		/// Returns the one collection instance held in searchAreas, the same object on every
		/// access.
		/// </summary>
		public SearchAreaCollection SearchArea
		{
			get { return searchAreas; }
		}

		/// <summary>
		/// Goes through the inherited named-property helpers rather than a dedicated entry point,
		/// so the string must match the native property name exactly, in both accessors.
		/// </summary>
		public bool CheckSearchAreaByObjectCenter
		{
			get { return GetProperty<bool>("CheckSearchAreaByObjectCenter"); }
			set { SetProperty<bool>("CheckSearchAreaByObjectCenter", value); }
		}

		#endregion

		#region Public methods

		/// <summary>
		/// GetCurrentFormat and SetCurrentFormat form a pair through the GetObject and SetObject
		/// helpers and the matching native getter and setter.
		/// </summary>
		public NMediaFormat GetCurrentFormat()
		{
			return GetObject<NMediaFormat>(NSurveillanceSourceGetCurrentFormat);
		}

		public void SetCurrentFormat(NMediaFormat value)
		{
			SetObject<NMediaFormat>(NSurveillanceSourceSetCurrentFormat, value);
		}

		/// <summary>
		/// Uses the array-out entry point, where native code returns a pointer to the handles and
		/// their count, and GetObjects turns them into an array.
		/// </summary>
		public NMediaFormat[] GetFormats()
		{
			return GetObjects<NMediaFormat>(NSurveillanceSourceGetFormats);
		}

		/// <summary>
		/// Asks native code for a search-area mask sized by width and height. If wrapping the
		/// handle as an NBuffer throws, the handle is disposed before rethrowing so it does not
		/// leak. On success it is not disposed here and lives on inside the returned buffer.
		/// </summary>
		public NBuffer GetSearchAreaMask(int width, int height)
		{
			HNObject valueHandle;
			NResult.Check(NSurveillanceSourceGetSearchAreaMask(SafeHandle, width, height, out valueHandle));
			try
			{
				return FromHandle<NBuffer>(valueHandle);
			}
			catch
			{
				valueHandle.Dispose();
				throw;
			}
		}

		#endregion

		#region SearchAreaCollection

		/// <summary>
		/// Each override receives the owning source's handle from the base collection and forwards
		/// to one native entry point.
		/// </summary>
		public sealed class SearchAreaCollection : NObjectCollection<NSearchArea>
		{
			internal SearchAreaCollection(NSurveillanceSource owner)
				: base(owner)
			{
			}

			protected override int GetNative(HNObject handle, int index, out HNObject hValue)
			{
				return NSurveillanceSourceGetSearchArea(handle, index, out hValue);
			}

			protected override int GetAllNative(HNObject handle, IntPtr arhValues, int valuesLength)
			{
				throw new NotImplementedException();
			}

			protected override int GetAllOutNative(HNObject handle, out IntPtr arhValues, out int valueCount)
			{
				return NSurveillanceSourceGetSearchAreas(handle, out arhValues, out valueCount);
			}

			protected override int SetNative(HNObject handle, int index, HNObject hValue)
			{
				throw new NotImplementedException();
			}

			protected override int AddNative(HNObject handle, HNObject hValue)
			{
				throw new NotImplementedException();
			}

			/// <summary>
			/// Forwards an add to native code, which reports back the index it gave the new search
			/// area.
			/// </summary>
			protected override int AddWithOutIndexNative(HNObject handle, HNObject hValue, out int index)
			{
				return NSurveillanceSourceAddSearchArea(handle, hValue, out index);
			}

			protected override int InsertNative(HNObject handle, int index, HNObject hValue)
			{
				throw new NotImplementedException();
			}

			protected override int RemoveWithOutIndexNative(HNObject handle, HNObject hValue, out int index)
			{
				throw new NotImplementedException();
			}

			/// <summary>
			/// Lets the base collection find this collection from an owner object by reading that
			/// owner's searchAreas field. The cast assumes the owner is an NSurveillanceSource.
			/// </summary>
			protected override Func<NObject, object> GetObjectToCollection()
			{
				return o => ((NSurveillanceSource)o).searchAreas;
			}

			protected override int GetCountNative(HNObject handle, out int value)
			{
				return NSurveillanceSourceGetSearchAreaCount(handle, out value);
			}

			protected override int GetCapacityNative(HNObject handle, out int value)
			{
				throw new NotImplementedException();
			}

			protected override int SetCapacityNative(HNObject handle, int value)
			{
				throw new NotImplementedException();
			}

			/// <summary>
			/// Removes by position through native code.
			/// </summary>
			protected override int RemoveAtNative(HNObject handle, int index)
			{
				return NSurveillanceSourceRemoveSearchAreaAt(handle, index);
			}

			protected override int RemoveRangeNative(HNObject handle, int index, int count)
			{
				throw new NotImplementedException();
			}

			/// <summary>
			/// Clears every search area of the source in one native call.
			/// </summary>
			protected override int ClearNative(HNObject handle)
			{
				return NSurveillanceSourceClearSearchAreas(handle);
			}

			protected override int AddCollectionChangedNative(HNObject hObject, HNCallback hCallback)
			{
				throw new NotImplementedException();
			}

			protected override int RemoveCollectionChangedNative(HNObject hObject, HNCallback hCallback)
			{
				throw new NotImplementedException();
			}

			/// <summary>
			/// Returns true; AddWithOutIndexNative is the add override here that calls native code.
			/// </summary>
			protected override bool SupportsAddWithOutIndex
			{
				get { return true; }
			}

			/// <summary>
			/// Returns true; GetAllOutNative returns a native array pointer and count rather than
			/// filling a caller-supplied buffer.
			/// </summary>
			protected override bool SupportsGetAllOut
			{
				get { return true; }
			}
		}

		#endregion

		#region Dll import

		#region NSurveillanceSourceTypeOf

		/// <summary>
		/// Every entry point below uses the Winapi calling convention and returns an int result
		/// code. The wrappers above pass these codes to NResult.Check or hand them back to the base
		/// collection.
		/// </summary>
		[DllImport(NSurveillance.DllName, CallingConvention = CallingConvention.Winapi)]
		private static extern int NSurveillanceSourceTypeOf(out HNObject value);

		#endregion

		#region NSurveillanceSourceCreate

		[DllImport(NSurveillance.DllName, CallingConvention = CallingConvention.Winapi)]
		private static extern int NSurveillanceSourceCreate(
			out HNObject phSource);

		#endregion

		#region NSurveillanceSourceCreateFromCameraEx

		[DllImport(NSurveillance.DllName, CallingConvention = CallingConvention.Winapi)]
		private static extern int NSurveillanceSourceCreateFromCameraEx(HNObject hCamera, NSurveillanceModalityType modalities,
			out HNObject phSource);

		#endregion

		#region NSurveillanceSourceCreateFromMediaReaderEx

		[DllImport(NSurveillance.DllName, CallingConvention = CallingConvention.Winapi)]
		private static extern int NSurveillanceSourceCreateFromMediaReaderEx(HNObject hMediaReader, NSurveillanceModalityType modalities,
			out HNObject phSource);

		#endregion

		#region NSurveillanceSourceGetType

		[DllImport(NSurveillance.DllName, CallingConvention = CallingConvention.Winapi)]
		private static extern int NSurveillanceSourceGetType(
			HNObject hSource,
			out NSurveillanceSourceType pValue);

		#endregion

		#region NSurveillanceSourceSetCamera

		[DllImport(NSurveillance.DllName, CallingConvention = CallingConvention.Winapi)]
		private static extern int NSurveillanceSourceSetCamera(
			HNObject hSource,
			HNObject hCamera);

		#endregion

		#region NSurveillanceSourceGetCamera

		[DllImport(NSurveillance.DllName, CallingConvention = CallingConvention.Winapi)]
		private static extern int NSurveillanceSourceGetCamera(
			HNObject hSource,
			out HNObject phValue);

		#endregion

		#region NSurveillanceSourceSetVideo

		[DllImport(NSurveillance.DllName, CallingConvention = CallingConvention.Winapi)]
		private static extern int NSurveillanceSourceSetVideo(
			HNObject hSource,
			HNObject hVideo);

		#endregion

		#region NSurveillanceSourceGetVideo

		[DllImport(NSurveillance.DllName, CallingConvention = CallingConvention.Winapi)]
		private static extern int NSurveillanceSourceGetVideo(
			HNObject hSource,
			out HNObject phValue);

		#endregion

		#region NSurveillanceSourceGetLength

		[DllImport(NSurveillance.DllName, CallingConvention = CallingConvention.Winapi)]
		private static extern int NSurveillanceSourceGetLength(
			HNObject hSource,
			out long pValue);

		#endregion

		#region NSurveillanceSourceGetPosition

		[DllImport(NSurveillance.DllName, CallingConvention = CallingConvention.Winapi)]
		private static extern int NSurveillanceSourceGetPosition(
			HNObject hSource,
			out long pValue);

		#endregion

		#region NSurveillanceSourceSetCurrentFormat

		[DllImport(NSurveillance.DllName, CallingConvention = CallingConvention.Winapi)]
		private static extern int NSurveillanceSourceSetCurrentFormat(
			HNObject hSource,
			HNObject hValue);

		#endregion

		#region NSurveillanceSourceGetCurrentFormat

		[DllImport(NSurveillance.DllName, CallingConvention = CallingConvention.Winapi)]
		private static extern int NSurveillanceSourceGetCurrentFormat(
			HNObject hSource,
			out HNObject phValue);

		#endregion

		#region NSurveillanceSourceGetFormats

		/// <summary>
		/// Native code supplies both the handle array pointer and its length; the caller gives no
		/// buffer.
		/// </summary>
		[DllImport(NSurveillance.DllName, CallingConvention = CallingConvention.Winapi)]
		private static extern int NSurveillanceSourceGetFormats(
			HNObject hSource,
			out IntPtr parhValues,
			out int pValueCount);

		#endregion

		#region NSurveillanceSourceGetState

		[DllImport(NSurveillance.DllName, CallingConvention = CallingConvention.Winapi)]
		private static extern int NSurveillanceSourceGetState(
			HNObject hSource,
			out NMediaState pValue);

		#endregion

		#region NSurveillanceSourceSetModalityType

		[DllImport(NSurveillance.DllName, CallingConvention = CallingConvention.Winapi)]
		private static extern int NSurveillanceSourceSetModalityType(HNObject hSource, NSurveillanceModalityType value);

		#endregion

		#region NSurveillanceSourceGetModalityType

		[DllImport(NSurveillance.DllName, CallingConvention = CallingConvention.Winapi)]
		private static extern int NSurveillanceSourceGetModalityType(HNObject hSource, out NSurveillanceModalityType value);

		#endregion

		#region NSurveillanceSourceGetError

		[DllImport(NSurveillance.DllName, CallingConvention = CallingConvention.Winapi)]
		private static extern int NSurveillanceSourceGetError(HNObject hSource,
			out HNObject phValue);

		#endregion

		#region NSurveillanceSourceAddIsCapturingChanged

		[DllImport(NSurveillance.DllName, CallingConvention = CallingConvention.Winapi)]
		private static extern int NSurveillanceSourceAddIsCapturingChanged(HNObject hSource, HNCallback hCallback);

		#endregion

		#region NSurveillanceSourceRemoveIsCapturingChanged

		[DllImport(NSurveillance.DllName, CallingConvention = CallingConvention.Winapi)]
		private static extern int NSurveillanceSourceRemoveIsCapturingChanged(HNObject hSource, HNCallback hCallback);

		#endregion

		#region NSurveillanceSourceGetWarning

		[DllImport(NSurveillance.DllName, CallingConvention = CallingConvention.Winapi)]
		private static extern int NSurveillanceSourceGetWarning(HNObject hSource, out HNString phValue);

		#endregion

		#region NSurveillanceSourceSetRegionOfInterest

		/// <summary>
		/// [In] ref sends the rectangle by address without marshalling it back after the call.
		/// </summary>
		[DllImport(NSurveillance.DllName, CallingConvention = CallingConvention.Winapi)]
		private static extern int NSurveillanceSourceSetRegionOfInterest(HNObject hSource, [In] ref RectangleF value);

		#endregion

		#region NSurveillanceSourceGetRegionOfInterest

		[DllImport(NSurveillance.DllName, CallingConvention = CallingConvention.Winapi)]
		private static extern int NSurveillanceSourceGetRegionOfInterest(HNObject hSource, out RectangleF value);

		#endregion

		#region NSurveillanceSourceGetSearchAreaMask

		/// <summary>
		/// The out handle is the mask buffer that GetSearchAreaMask wraps or disposes.
		/// </summary>
		[DllImport(NSurveillance.DllName, CallingConvention = CallingConvention.Winapi)]
		private static extern int NSurveillanceSourceGetSearchAreaMask(HNObject hSource, int width, int height, out HNObject hValue);

		#endregion

		#endregion

		#region SearchAreaCollection

		#region NSurveillanceSourceGetSearchAreaCount

		/// <summary>
		/// The entry points in this region back SearchAreaCollection and take the owning source's
		/// handle as their first argument.
		/// </summary>
		[DllImport(NSurveillance.DllName, CallingConvention = CallingConvention.Winapi)]
		private static extern int NSurveillanceSourceGetSearchAreaCount(HNObject hSource,
			out int value);

		#endregion

		#region NSurveillanceSourceGetSearchAreas

		[DllImport(NSurveillance.DllName, CallingConvention = CallingConvention.Winapi)]
		private static extern int NSurveillanceSourceGetSearchAreas(HNObject hSource,
			out IntPtr arhValues, out int valueCount);

		#endregion

		#region NSurveillanceSourceGetSearchArea

		[DllImport(NSurveillance.DllName, CallingConvention = CallingConvention.Winapi)]
		private static extern int NSurveillanceSourceGetSearchArea(HNObject hSource,
			int index,
			out HNObject hValue);

		#endregion

		#region NSurveillanceSourceAddSearchArea

		/// <summary>
		/// Returns through index the position native code gave the added area.
		/// </summary>
		[DllImport(NSurveillance.DllName, CallingConvention = CallingConvention.Winapi)]
		private static extern int NSurveillanceSourceAddSearchArea(HNObject hSource,
			HNObject hValue, out int index);

		#endregion

		#region NSurveillanceSourceRemoveSearchAreaAt

		[DllImport(NSurveillance.DllName, CallingConvention = CallingConvention.Winapi)]
		private static extern int NSurveillanceSourceRemoveSearchAreaAt(HNObject hSource,
			int index);

		#endregion

		#region NSurveillanceSourceClearSearchAreas

		[DllImport(NSurveillance.DllName, CallingConvention = CallingConvention.Winapi)]
		private static extern int NSurveillanceSourceClearSearchAreas(HNObject hSource);

		#endregion

		#endregion
	}

	#endregion
}
