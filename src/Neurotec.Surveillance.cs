using System;
using System.Runtime.InteropServices;

using Neurotec.Biometrics;
using Neurotec.Collections.ObjectModel;
using Neurotec.Devices;
using Neurotec.Interop;

namespace Neurotec.Surveillance
{
	/// <summary>
	/// A polygon search area.
	/// </summary>
	/// <seealso cref="NSearchArea"/>
	public sealed class NPolygonSearchArea : NSearchArea
	{
		#region Public properties

		/// <summary>
		/// Gets <see cref="NType"/>.
		/// </summary>
		public static new NType NativeType
		{
			get {return NObject.GetObject<NType>(NPolygonSearchAreaTypeOf, true);}
		}

		#endregion

		#region Public constructors

		/// <summary>
		/// Creates an instance of this class.
		/// </summary>
		public NPolygonSearchArea() : this(Create())
		{
		}

		#endregion

		#region Public properties

		/// <summary>
		/// Gets polygon points.
		/// </summary>
		public PointCollection Points
		{
			get { return _points; }
		}

		#endregion

		#region Not public methods

		[DllImport("NSurveillance", EntryPoint = "NPolygonSearchAreaTypeOf")]
		private static extern int NPolygonSearchAreaTypeOf(out HNObject hValue);

		[DllImport("NSurveillance", EntryPoint = "NPolygonSearchAreaCreate")]
		private static extern int NPolygonSearchAreaCreate(out HNObject hValue);

		#endregion

		#region Private fields

		private PointCollection _points;

		#endregion

		#region Private constructors

		static NPolygonSearchArea()
		{
			// Registers the native type so handles of this type returned by the engine are wrapped
			// as NPolygonSearchArea through the private constructor.
			NTypeMap.Add(NPolygonSearchAreaTypeOf, typeof(NPolygonSearchArea), h => new NPolygonSearchArea(h));
		}

		/// <summary>
		/// Every constructor funnels through here, including the type map wrapping a handle the
		/// engine hands back. The collection keeps no points of its own; it wraps this object's
		/// native handle, so it is built once here and every read or change goes through the native
		/// point calls.
		/// </summary>
		private NPolygonSearchArea(HNObject handle) : base(handle)
		{
			_points = new PointCollection(this);
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Throws through NResult.Check if the native create call fails, so the constructor never
		/// receives a handle from a failed call.
		/// </summary>
		private static HNObject Create()
		{
			HNObject h;
			NResult.Check(NPolygonSearchAreaCreate(out h));
			return h;
		}

		#endregion

		/// <summary>
		/// Collection of points of the polygon.
		/// </summary>
		public sealed class PointCollection : StructCollection<System.Drawing.PointF>
		{
			#region Native methods

			[DllImport("NSurveillance", EntryPoint = "NPolygonSearchAreaGetPointCount")]
			private static extern int NPolygonSearchAreaGetPointCount(HNObject hArea, out int value);

			[DllImport("NSurveillance", EntryPoint = "NPolygonSearchAreaGetPoints")]
			private static extern int NPolygonSearchAreaGetPoints(HNObject hArea, out IntPtr arValues, out int valueCount);

			[DllImport("NSurveillance", EntryPoint = "NPolygonSearchAreaGetPoint")]
			private static extern int NPolygonSearchAreaGetPoint(HNObject hArea, int index, out System.Drawing.PointF value);

			[DllImport("NSurveillance", EntryPoint = "NPolygonSearchAreaAddPoint")]
			private static extern int NPolygonSearchAreaAddPoint(HNObject hArea, [In] ref System.Drawing.PointF value, out int index);

			[DllImport("NSurveillance", EntryPoint = "NPolygonSearchAreaRemovePointAt")]
			private static extern int NPolygonSearchAreaRemovePointAt(HNObject hArea, int index);

			[DllImport("NSurveillance", EntryPoint = "NPolygonSearchAreaClearPoints")]
			private static extern int NPolygonSearchAreaClearPoints(HNObject hArea);

			#endregion

			#region Not public constructors

			internal PointCollection(NPolygonSearchArea owner) : base(owner)
			{
			}

			#endregion

			#region Not public methods

			protected override System.Func<NObject, object> GetObjectToCollection()
			{
				// The base collection uses this to map a native owner back to its managed
				// collection, so it must return the same _points instance created in the
				// constructor.
				return o => ((NPolygonSearchArea)o)._points;
			}

			/// <summary>
			/// The native side exposes no change notification for points, so subscribing to
			/// collection changes is not supported; RemoveCollectionChangedNative throws for the
			/// same reason.
			/// </summary>
			protected override int AddCollectionChangedNative(HNObject hObject, HNCallback hCallback)
			{
				throw new System.NotSupportedException();
			}

			protected override int AddNative(HNObject handle, [In] ref System.Drawing.PointF value)
			{
				throw new System.NotSupportedException();
			}

			/// <summary>
			/// Adding a point goes only through this overload, which reports the index the native
			/// side gave the new point; the plain add, insert, set and remove-by-value paths throw
			/// NotSupportedException.
			/// </summary>
			protected override int AddWithOutIndexNative(HNObject handle, [In] ref System.Drawing.PointF value, out int index)
			{
				return NPolygonSearchAreaAddPoint(handle, ref value, out index);
			}

			protected override int ClearNative(HNObject handle)
			{
				return NPolygonSearchAreaClearPoints(handle);
			}

			protected override int GetAllNative(HNObject handle, IntPtr arValues, int valuesLength)
			{
				throw new System.NotSupportedException();
			}

			/// <summary>
			/// Reading all points goes only through this overload, where the native side supplies
			/// the buffer and its length; the caller-sized buffer path is not supported.
			/// </summary>
			protected override int GetAllOutNative(HNObject handle, out System.IntPtr arValues, out int valueCount)
			{
				return NPolygonSearchAreaGetPoints(handle, out arValues, out valueCount);
			}

			/// <summary>
			/// Capacity is not exposed by the native side; both getting and setting it throw.
			/// </summary>
			protected override int GetCapacityNative(HNObject handle, out int value)
			{
				throw new System.NotSupportedException();
			}

			protected override int GetCountNative(HNObject handle, out int value)
			{
				return NPolygonSearchAreaGetPointCount(handle, out value);
			}

			protected override int GetNative(HNObject handle, int index, out System.Drawing.PointF value)
			{
				return NPolygonSearchAreaGetPoint(handle, index, out value);
			}

			protected override int InsertNative(HNObject handle, int index, [In] ref System.Drawing.PointF value)
			{
				throw new System.NotSupportedException();
			}

			protected override int RemoveAtNative(HNObject handle, int index)
			{
				return NPolygonSearchAreaRemovePointAt(handle, index);
			}

			protected override int RemoveCollectionChangedNative(HNObject hObject, HNCallback hCallback)
			{
				throw new System.NotSupportedException();
			}

			/// <summary>
			/// Only single-index removal and clear are backed by native calls; range removal
			/// throws.
			/// </summary>
			protected override int RemoveRangeNative(HNObject handle, int index, int count)
			{
				throw new System.NotSupportedException();
			}

			protected override int RemoveWithOutIndexNative(HNObject handle, [In] ref System.Drawing.PointF value, out int index)
			{
				throw new System.NotSupportedException();
			}

			protected override int SetCapacityNative(HNObject handle, int value)
			{
				throw new System.NotSupportedException();
			}

			protected override int SetNative(HNObject handle, int index, [In] ref System.Drawing.PointF value)
			{
				throw new System.NotSupportedException();
			}

			/// <summary>
			/// Tells the base collection to read the whole list through GetAllOutNative; turning
			/// this off would route reads to GetAllNative, which throws.
			/// </summary>
			protected override bool SupportsGetAllOut
			{
				get
				{
					return true;
				}
			}

			/// <summary>
			/// Tells the base collection to add through AddWithOutIndexNative; turning this off
			/// would route adds to AddNative, which throws.
			/// </summary>
			protected override bool SupportsAddWithOutIndex
			{
				get
				{
					return true;
				}
			}

			#endregion
		}
	}

	/// <summary>
	/// A rectangle search area.
	/// </summary>
	/// <seealso cref="NSearchArea"/>
	public sealed class NRectangleSearchArea : NSearchArea
	{
		#region Public properties

		/// <summary>
		/// Gets <see cref="NType"/>.
		/// </summary>
		public static new NType NativeType
		{
			get { return NObject.GetObject<NType>(NRectangleSearchAreaTypeOf, true); }
		}

		/// <summary>
		/// Rectangle of this area.
		/// </summary>
		public System.Drawing.RectangleF Rectangle
		{
			get
			{
				System.Drawing.RectangleF h;
				// Each read calls into the native object and returns a copy; changing the returned
				// RectangleF does not change the area, so assign the property to apply a change.
				NResult.Check(NRectangleSearchAreaGetRectangle(SafeHandle, out h));
				return h;
			}

			set
			{
				// Passed by reference only to match the native signature; the caller's value is
				// not changed.
				NResult.Check(NRectangleSearchAreaSetRectangle(SafeHandle, ref value));
			}
		}

		#endregion

		#region Not public methods

		[DllImport("NSurveillance", EntryPoint = "NRectangleSearchAreaTypeOf")]
		private static extern int NRectangleSearchAreaTypeOf(out HNObject hValue);

		[DllImport("NSurveillance", EntryPoint = "NRectangleSearchAreaCreate")]
		private static extern int NRectangleSearchAreaCreate(out HNObject hValue);

		[DllImport("NSurveillance", EntryPoint = "NRectangleSearchAreaSetRectangle")]
		private static extern int NRectangleSearchAreaSetRectangle(HNObject hArea, [In] ref System.Drawing.RectangleF value);

		[DllImport("NSurveillance", EntryPoint = "NRectangleSearchAreaGetRectangle")]
		private static extern int NRectangleSearchAreaGetRectangle(HNObject hArea, out System.Drawing.RectangleF value);

		#endregion

		#region Private constructors

		static NRectangleSearchArea()
		{
			// Registers the native type so matching handles from the engine are wrapped as
			// NRectangleSearchArea.
			NTypeMap.Add(NRectangleSearchAreaTypeOf, typeof(NRectangleSearchArea), h => new NRectangleSearchArea(h));
		}

		private NRectangleSearchArea(HNObject handle) : base(handle)
		{
		}

		#endregion

		#region Private methods

		private static HNObject Create()
		{
			HNObject h;
			NResult.Check(NRectangleSearchAreaCreate(out h));
			return h;
		}

		#endregion

		/// <summary>
		/// Creates an instance of this class.
		/// </summary>
		public NRectangleSearchArea() : this(Create())
		{
		}
	}

	/// <summary>
	/// An Object that specifies a region of space.
	/// </summary>
	public class NSearchArea : NObject
	{
		#region Public properties

		/// <summary>
		/// Gets <see cref="NType"/>.
		/// </summary>
		public static new NType NativeType
		{
			get { return NObject.GetObject<NType>(NSearchAreaTypeOf, true); }
		}

		/// <summary>
		/// Gets the search area type <see cref="NType"/>.
		/// </summary>
		public static NType NSearchAreaTypeNativeType
		{
			get { return NObject.GetObject<NType>(NSearchAreaTypeTypeOf, true); }
		}

		/// <summary>
		/// Gets or sets a type of this search area.
		/// </summary>
		public NSearchAreaType Type
		{
			get
			{
				NSearchAreaType h;
				NResult.Check(NSearchAreaGetType(SafeHandle, out h));
				return h;
			}

			set
			{
				// The value goes straight to the native object; any check of the value is left to
				// the native call, whose failure NResult.Check turns into an exception.
				NResult.Check(NSearchAreaSetType(SafeHandle, value));
			}
		}

		#endregion

		#region Not public methods

		[DllImport("NSurveillance", EntryPoint = "NSearchAreaTypeTypeOf")]
		private static extern int NSearchAreaTypeTypeOf(out HNObject hValue);

		[DllImport("NSurveillance", EntryPoint = "NSearchAreaTypeOf")]
		private static extern int NSearchAreaTypeOf(out HNObject hValue);

		[DllImport("NSurveillance", EntryPoint = "NSearchAreaSetType")]
		private static extern int NSearchAreaSetType(HNObject hArea, NSearchAreaType value);

		[DllImport("NSurveillance", EntryPoint = "NSearchAreaGetType")]
		private static extern int NSearchAreaGetType(HNObject hArea, out NSearchAreaType value);

		#endregion

		#region Private Constructors

		static NSearchArea()
		{
			// Registers the base type together with its two known subclasses, so handles of either
			// subtype are wrapped by their own class rather than as a plain NSearchArea.
			NTypeMap.Add(NSearchAreaTypeOf, typeof(NSearchArea), h => new NSearchArea(h), typeof(NRectangleSearchArea), typeof(NPolygonSearchArea));
			// Registers the enum type so NSearchAreaTypeNativeType resolves to NSearchAreaType.
			NTypeMap.Add(NSearchAreaTypeTypeOf, typeof(NSearchAreaType));
		}

		internal NSearchArea(HNObject hObject) : base(hObject)
		{}

		#endregion
	}

	/// <summary>
	/// Represents matching result of the target object against predefined person objects. 
	/// </summary>
	public class NsedMatchResult : NObject
	{
		#region Public constructors

		/// <summary>
		/// Constructs NsedMatchResult instance.
		/// </summary>
		/// <param name="id">Identifier of detected person.</param>
		/// <param name="score">Matching score.</param>
		public NsedMatchResult(string id, int score)
			: this(Create(id, score))
		{
		}

		/// <summary>
		/// Constructs NsedMatchResult instance.
		/// </summary>
		/// <param name="id">Identifier of detected person.</param>
		/// <param name="score">Matching score.</param>
		/// <param name="details">Detailed info about matching the target object to the matched person(<see cref="NMatchingResult"/> matching result).</param>
		public NsedMatchResult(string id, int score, NMatchingDetails details)
			: this(Create(id, score, details))
		{
		}

		#endregion

		#region Public properties

		/// <summary>
		/// Gets result matching Id of detected person.
		/// </summary>
		/// <returns>The string containing person's Id.</returns>
		public string Id
		{
			get
			{
				// Read from the native object on each access rather than cached.
				return GetString(NsedMatchResultGetId);
			}
		}

		/// <summary>
		/// Gets matching score.
		/// </summary>
		/// <returns>The integer number containing matching score.</returns>
		public int Score
		{
			get
			{
				int h;
				NResult.Check(NsedMatchResultGetScore(SafeHandle, out h));
				return h;
			}
		}

		/// <summary>
		/// Gets detailed info about matching the target object to the matched person(<see cref="NMatchingResult"/> matching result).
		/// </summary>
		/// <returns>The <see cref="NMatchingDetails"/>object.</returns>
		/// <seealso cref="NMatchingDetails"/>
		/// <seealso cref="NMatchingResult"/>
		/// <seealso cref="NMatcherParams"/>
		/// <seealso cref="NFingerMatchingDetails"/>
		/// <seealso cref="NFaceMatchingDetails"/>
		/// <seealso cref="NVoiceMatchingDetails"/>
		/// <seealso cref="NIrisMatchingDetails"/>
		public NMatchingDetails MatchingDetails
		{
			// Read from the native object on each access; the two-argument constructor passes no
			// details, so what this returns then depends on the native side.
			get { return GetObject<NMatchingDetails>(NsedMatchResultGetMatchingDetails); }
		}

		/// <summary>
		/// Gets NsedMatchResult type.
		/// </summary>
		/// <returns>The <see cref="NType"/> object, that represents NsedMatchResult type.</returns>
		public static new NType NativeType
		{
			get
			{
				return NObject.GetObject<NType>(NsedMatchResultTypeOf, true);
			}
		}

		#endregion

		#region Not Public

		#region Native methods

		[DllImport("NSurveillance", EntryPoint = "NsedMatchResultCreate")]
		private static extern int NsedMatchResultCreate(HNString hId, int score, out HNObject phValue);

		[DllImport("NSurveillance", EntryPoint = "NsedMatchResultCreateEx")]
		private static extern int NsedMatchResultCreateEx(HNString hId, int score, HNObject hDetails, out HNObject phValue);

		[DllImport("NSurveillance", EntryPoint = "NsedMatchResultTypeOf")]
		private static extern int NsedMatchResultTypeOf(out HNObject hValue);

		[DllImport("NSurveillance", EntryPoint = "NsedMatchResultGetScore")]
		private static extern int NsedMatchResultGetScore(HNObject hResult, out int pValue);

		[DllImport("NSurveillance", EntryPoint = "NsedMatchResultGetId")]
		private static extern int NsedMatchResultGetId(HNObject hResult, out HNString phValue);

		[DllImport("NSurveillance", EntryPoint = "NsedMatchResultGetMatchingDetails")]
		private static extern int NsedMatchResultGetMatchingDetails(HNObject hResult, out HNObject phValue);

		#endregion

		static NsedMatchResult()
		{
			// Lets match results returned by the engine, not only ones built here, be wrapped as
			// NsedMatchResult.
			NTypeMap.Add(NsedMatchResultTypeOf, typeof(NsedMatchResult), h => new NsedMatchResult(h));
		}

		private NsedMatchResult(HNObject handle)
			: base(handle)
		{
		}

		#region Private functions

		private static HNObject Create(string id, int score, NMatchingDetails details)
		{
			HNObject h;
			// The managed string is wrapped as a native string only for the create call and
			// released when the block ends, on success or failure.
			using (NStringWrapper wrapper = new NStringWrapper(id))
			{
				// ToHandle turns details into the native handle passed to the Ex create call.
				NResult.Check(NsedMatchResultCreateEx(wrapper.Handle, score, ToHandle(details), out h));
				return h;
			}
		}

		private static HNObject Create(string id, int score)
		{
			HNObject h;
			using (NStringWrapper wrapper = new NStringWrapper(id))
			{
				NResult.Check(NsedMatchResultCreate(wrapper.Handle, score, out h));
				return h;
			}
		}

		#endregion

		#endregion
	}

	/// <summary>
	/// Passes as first argument when notifying of surveillance subject events.
	/// </summary>
	/// <remarks>Passes as first argument when notifying of surveillance subject events.</remarks>
	public class NSurveillanceEventArgs : EventArgs
	{
		/// <summary>
		/// The array is stored as given, not copied, so later changes to it by the caller show
		/// through EventDetailsArray.
		/// </summary>
		public NSurveillanceEventArgs(NSurveillanceEventType eventType, NSurveillanceEventDetails[] eventDetails)
		{
			EventType = eventType;
			EventDetailsArray = eventDetails;
		}

		/// <summary>
		/// Gets the type of the event.
		/// </summary>
		public NSurveillanceEventType EventType { get; private set; }

		/// <summary>
		/// Gets the details array of the event.
		/// </summary>
		public NSurveillanceEventDetails[] EventDetailsArray { get; private set; }
	}

	/// <summary>
	/// Represents progress event data of the surveillance.
	/// </summary>
	public class NSurveillanceProgressEventArgs : EventArgs
	{
		#region Public fields

		/// <summary>
		/// Gets or sets the maximum value of the <see cref="NSurveillanceProgressEventArgs.Value"/>
		/// </summary>
		public int Maximum { get; set; }

		/// <summary>
		/// Gets or sets the progress 
		/// </summary>
		public int Value { get; set; }

		#endregion
	}
}
