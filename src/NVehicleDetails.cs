using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using Neurotec.Collections.ObjectModel;
using Neurotec.Interop;
using Neurotec.Surveillance.Interop;

namespace Neurotec.Surveillance
{
	/// <summary>
	/// Enumeration specifying possible vehicle orientation.
	/// </summary>
	public enum NVehicleOrientation
	{
		/// <summary>
		/// Vehicle looks in the right direction.
		/// </summary>
		Right = 0,
		/// <summary>
		/// Vehicle looks in the rear right direction.
		/// </summary>
		RearRight = 45,
		/// <summary>
		/// Vehicle looks in the rear direction.
		/// </summary>
		Rear = 90,
		/// <summary>
		/// Vehicle looks in the rear left direction.
		/// </summary>
		RearLeft = 135,
		/// <summary>
		/// Vehicle looks in the left direction.
		/// </summary>
		Left = 180,
		/// <summary>
		/// Vehicle looks in the front left direction.
		/// </summary>
		FrontLeft = 225,
		/// <summary>
		/// Vehicle looks in the front direction.
		/// </summary>
		Front = 270,
		/// <summary>
		/// Vehicle looks in the front right direction.
		/// </summary>
		FrontRight = 315
	}

	public partial class NVehicleDetails : NObject
	{
		private TagCollection _tags;
		private ModelCollection _models;

		#region Native imports

		[DllImport("NSurveillance", EntryPoint = "NVehicleDetailsTypeOf")]
		private static extern int NVehicleDetailsTypeOf(out HNObject hType);

		[DllImport("NSurveillance", EntryPoint = "NVehicleOrientationTypeOf")]
		private static extern int NVehicleOrientationTypeOf(out HNObject hType);

		[DllImport("NSurveillance", EntryPoint = "NVehicleDetailsGetOrientationAngle")]
		private static extern int NVehicleDetailsGetOrientationAngle(HNObject hDetails, out float value);

		[DllImport("NSurveillance", EntryPoint = "NVehicleDetailsGetOrientationConfidence")]
		private static extern int NVehicleDetailsGetOrientationConfidence(HNObject hDetails, out float value);

		[DllImport("NSurveillance", EntryPoint = "NVehicleDetailsGetOrientation")]
		private static extern int NVehicleDetailsGetOrientation(HNObject hDetails, out NVehicleOrientation value);

		[DllImport("NSurveillance", EntryPoint = "NVehicleDetailsGetKnownMakes")]
		private static extern int NVehicleDetailsGetKnownMakes(out IntPtr arhValues, out int valueCount);

		[DllImport("NSurveillance", EntryPoint = "NVehicleDetailsGetKnownModels")]
		private static extern int NVehicleDetailsGetKnownModels(out IntPtr arhValues, out int valueCount);

		[DllImport("NSurveillance", EntryPoint = "NVehicleDetailsGetKnownModelsByMake")]
		private static extern int NVehicleDetailsGetKnownModelsByMake(HNString hMake, out IntPtr arhValues, out int valueCount);

		[DllImport("NSurveillance", EntryPoint = "NVehicleDetailsGetKnownTags")]
		private static extern int NVehicleDetailsGetKnownTags(out IntPtr arhValues, out int valueCount);
		#endregion

		/// <summary>
		/// Registers the managed wrapper and the types it references so native handles of these
		/// types come back as NVehicleDetails.
		/// </summary>
		static NVehicleDetails()
		{
			NTypeMap.Add(NVehicleDetailsTypeOf, typeof(NVehicleDetails), hObject => new NVehicleDetails(hObject), typeof(NVehicleModel), typeof(NNameConfidencePair), typeof(NVehicleOrientation));
			// The orientation enum needs its own registration so boxed native values map to
			// NVehicleOrientation.
			NTypeMap.Add(NVehicleOrientationTypeOf, typeof(NVehicleOrientation));
		}

		/// <summary>
		/// Gets the native type object.
		/// </summary>
		public static NType NativeType
		{
			get
			{
				return GetObject<NType>(NVehicleDetailsTypeOf, true);
			}
		}		

		/// <summary>
		/// Gets the native type object.
		/// </summary>
		public static NType NVehicleOrientationNativeType
		{
			get
			{
				return GetObject<NType>(NVehicleOrientationTypeOf, true);
			}
		}

		/// <summary>
		/// Returns a list of makes that can be detected by NSurveillance.
		/// </summary>
		/// <returns>List of makes that can be detected by NSurveillance.</returns>
		public static String[] GetKnownMakes()
		{
			IntPtr arhValues;
			int valueCount;
			// Check throws before the try, so nothing is freed when the native call fails.
			NResult.Check(NVehicleDetailsGetKnownMakes(out arhValues, out valueCount));
			try
			{
				// StringArray takes ownership of the handles; zeroing the locals makes the finally
				// free nothing, so the array is never freed twice. If StringArray construction
				// throws, the finally frees the raw array instead.
				using (StringArray values = new StringArray(arhValues, valueCount, true, true))
				{
					arhValues = IntPtr.Zero;
					valueCount = 0;
					return values.ToArray();
				}
			}
			finally
			{
				NTypes.FreeStringArray(arhValues, valueCount);
			}
		}

		/// <summary>
		/// Returns a list of models that can be detected by NSurveillance.
		/// </summary>
		/// <returns>List of models that can be detected by NSurveillance.</returns>
		public static String[] GetKnownModels()
		{
			IntPtr arhValues;
			int valueCount;
			NResult.Check(NVehicleDetailsGetKnownModels(out arhValues, out valueCount));
			try
			{
				using (StringArray values = new StringArray(arhValues, valueCount, true, true))
				{
					arhValues = IntPtr.Zero;
					valueCount = 0;
					return values.ToArray();
				}
			}
			finally
			{
				NTypes.FreeStringArray(arhValues, valueCount);
			}
		}
		
		/// <summary>
		/// Returns a list of models that can be detected by NSurveillance for given <paramref name="make" />.
		/// </summary>
		/// <param name="make">Name of vehicle make.</param>
		/// <returns>List of models that can be detected by NSurveillance for given make.</returns>
		public static String[] GetKnownModels(String make)
		{
			// The make string is wrapped as a native string handle and released once the call
			// returns.
			using (NStringWrapper hMake = new NStringWrapper(make))
			{
				IntPtr arhValues;
				int valueCount;
				NResult.Check(NVehicleDetailsGetKnownModelsByMake(hMake, out arhValues, out valueCount));
				try
				{
					using (StringArray values = new StringArray(arhValues, valueCount, true, true))
					{
						arhValues = IntPtr.Zero;
						valueCount = 0;
						return values.ToArray();
					}
				}
				finally
				{
					NTypes.FreeStringArray(arhValues, valueCount);
				}
			}
		}

		/// <summary>
		/// Returns a list of tags that can be detected by NSurveillance.
		/// </summary>
		/// <returns>List of tags that can be detected by NSurveillance.</returns>
		public static String[] GetKnownTags()
		{
			IntPtr arhValues;
			int valueCount;
			NResult.Check(NVehicleDetailsGetKnownTags(out arhValues, out valueCount));
			try
			{
				using (StringArray values = new StringArray(arhValues, valueCount, true, true))
				{
					arhValues = IntPtr.Zero;
					valueCount = 0;
					return values.ToArray();
				}
			}
			finally
			{
				NTypes.FreeStringArray(arhValues, valueCount);
			}
		}

		/// <summary>
		/// Collections are created once here and keep reading through this object's handle, so they
		/// stay valid only while it is alive.
		/// </summary>
		private NVehicleDetails(HNObject hObject) : base(hObject)
		{
			_tags = new TagCollection(this);
			_models = new ModelCollection(this);
		}

		/// <summary>
		/// Gets vehicle orientation.
		/// </summary>
		public NVehicleOrientation Orientation
		{
			// Orientation is one of eight 45-degree steps; OrientationAngle gives the unrounded
			// value.
			get
			{
				NVehicleOrientation orientation;
				NResult.Check(NVehicleDetailsGetOrientation(SafeHandle, out orientation));
				return orientation;
			}
		}

		/// <summary>
		/// Gets vehicle angle in degrees.
		/// </summary>
		public float OrientationAngle
		{
			get
			{
				float angle;
				NResult.Check(NVehicleDetailsGetOrientationAngle(SafeHandle, out angle));
				return angle;
			}
		}

		/// <summary>
		/// Gets orientation confidence value.
		/// </summary>
		public float OrientationConfidence
		{
			get
			{
				float confidence;
				NResult.Check(NVehicleDetailsGetOrientationConfidence(SafeHandle, out confidence));
				return confidence;
			}
		}

		/// <summary>
		/// Gets models of vehicle with confidence.
		/// </summary>
		public ModelCollection Models
		{
			get
			{
				return _models;
			}
		}

		/// <summary>
		/// Gets tags and associated confidence of tag.
		/// </summary>
		public TagCollection Tags
		{
			get
			{
				return _tags;
			}
		}
	}
}
