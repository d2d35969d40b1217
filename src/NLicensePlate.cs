/*
 * Wraps one native license-plate reading and exposes its text, confidences, geometry and frame
 * position as read-only properties. String properties hand their native getter to the inherited
 * GetString helper. Numeric and rectangle properties call their imported function on SafeHandle,
 * pass the status code to NResult.Check and return the out value, with nothing cached. The static
 * constructor registers the type with NTypeMap together with a factory lambda, which is the only
 * caller of the private constructor. NLicensePlateDetails exposes instances of this class through
 * its Best and Current collections.
 */
using System;
using System.Runtime.InteropServices;
using Neurotec.Collections.ObjectModel;
using Neurotec.Collections.Specialized;
using System.Drawing;
using Neurotec.Media;
using Neurotec.Interop;
using System.Linq.Expressions;
using Neurotec.Devices;
using Neurotec.Biometrics;
using Neurotec.Surveillance.Interop;

namespace Neurotec.Surveillance
{
	public class NLicensePlate : NObject
	{
		#region Native methods and types

		#region N_DECLARE_OBJECT_TYPE(NLicensePlate, NObject)

		[DllImport("NSurveillance")]
		private static extern int NLicensePlateTypeOf(out HNObject hType);

		#endregion

		#region N_DECLARE_ATTRIBUTE_FUNCTIONS(Value, HNString)

		#region NLicensePlateGetValue

		[DllImport("NSurveillance")]
		private static extern int NLicensePlateGetValue(HNObject hDetails, out HNString phValue);

		#endregion

		#region NLicensePlateGetFormattedValue

		[DllImport("NSurveillance")]
		private static extern int NLicensePlateGetFormattedValue(HNObject hLicensePlate, out HNString hValue);

		#endregion

		#region NLicensePlateGetOrigin

		[DllImport("NSurveillance")]
		private static extern int NLicensePlateGetOrigin(HNObject hDetails, out HNString phValue);

		#endregion

		#endregion

		#region N_DECLARE_ATTRIBUTE_FUNCTIONS(DetectionConfidence, float)

		[DllImport("NSurveillance")]
		private static extern int NLicensePlateGetDetectionConfidence(HNObject hDetails, out float pValue);

		#endregion

		#region N_DECLARE_ATTRIBUTE_FUNCTIONS(OcrConfidence, float)

		[DllImport("NSurveillance")]
		private static extern int NLicensePlateGetOcrConfidence(HNObject hDetails, out float pValue);

		#endregion

		#region N_DECLARE_ATTRIBUTE_FUNCTIONS(CharacterHeight, float)

		[DllImport("NSurveillance")]
		private static extern int NLicensePlateGetCharacterHeight(HNObject hLicensePlate, out float pValue);

		#endregion

		#region N_DECLARE_ATTRIBUTE_FUNCTIONS(BoundingBox, NRect)

		/// <summary>
		/// The native rectangle is written directly into System.Drawing.Rectangle, so that struct's
		/// field layout has to match what the native getter writes. The same holds for
		/// NLicensePlateGetRectangle below.
		/// </summary>
		[DllImport("NSurveillance")]
		private static extern int NLicensePlateGetBoundingBox(HNObject hDetails, out Rectangle pValue);

		#endregion

		#region N_DECLARE_ATTRIBUTE_FUNCTIONS(FrameIndex, ulong)

		[DllImport("NSurveillance")]
		private static extern int NLicensePlateGetFrameIndex(HNObject hDetails, out ulong pValue);

		#endregion

		#region N_DECLARE_ATTRIBUTE_FUNCTIONS(Rectangle, NRect)

		[DllImport("NSurveillance")]
		private static extern int NLicensePlateGetRectangle(HNObject hLicensePlate, out Rectangle pValue);

		#endregion

		#region N_DECLARE_ATTRIBUTE_FUNCTIONS(Rotation, float)

		[DllImport("NSurveillance")]
		private static extern int NLicensePlateGetRotation(HNObject hLicensePlate, out float pValue);

		#endregion

		#region N_DECLARE_ATTRIBUTE_FUNCTIONS(Type, HNString)

		[DllImport("NSurveillance")]
		private static extern int NLicensePlateGetType(HNObject hLicensePlate, out HNString hValue);

		#endregion

		#region N_DECLARE_ATTRIBUTE_FUNCTIONS(Region, HNString)

		[DllImport("NSurveillance")]
		private static extern int NLicensePlateGetRegion(HNObject hLicensePlate, out HNString hValue);

		#endregion
		#endregion

		#region Custom code
		#region Class initializers

		static NLicensePlate()
		{
			// Unlike the details classes, this registration passes no extra type argument, only
			// the type getter, the managed type and the factory lambda.
			NTypeMap.Add(new NObject.GetObjectPlain(NLicensePlateTypeOf), typeof(NLicensePlate), h => new NLicensePlate(h));
		}

		#endregion

		#region Native type

		public static NType NativeType
		{
			get { return NObject.GetObject<NType>(NLicensePlateTypeOf, true); }
		}

		#endregion

		#region Construction

		private NLicensePlate(HNObject hObject)
			: base(hObject)
		{
		}

		#endregion

		#region Properties

		#region String
		public string Value
		{
			// Value, FormattedValue and Origin each pass the native getter itself to GetString.
			// The native call and the HNString result it produces are left to that helper.
			get { return GetString(NLicensePlateGetValue); }
		}
		public string FormattedValue
		{
			get { return GetString(NLicensePlateGetFormattedValue); }
		}
		public string Origin
		{
			get { return GetString(NLicensePlateGetOrigin); }
		}
		#endregion

		#region Other
		public float DetectionConfidence
		{
			get
			{
				float value;
				NResult.Check(NLicensePlateGetDetectionConfidence(SafeHandle, out value));
				return value;
			}
		}
		public float OcrConfidence
		{
			get
			{
				float value;
				NResult.Check(NLicensePlateGetOcrConfidence(SafeHandle, out value));
				return value;
			}
		}
		public float CharacterHeight
		{
			get
			{
				float value;
				NResult.Check(NLicensePlateGetCharacterHeight(SafeHandle, out value));
				return value;
			}
		}
		/// <summary>
		/// BoundingBox and Rectangle come from two separate native getters and are read
		/// independently. Nothing here relates one to the other.
		/// </summary>
		public Rectangle BoundingBox
		{
			get
			{
				Rectangle value;
				NResult.Check(NLicensePlateGetBoundingBox(SafeHandle, out value));
				return value;
			}
		}
		public Rectangle Rectangle
		{
			get
			{
				Rectangle value;
				NResult.Check(NLicensePlateGetRectangle(SafeHandle, out value));
				return value;
			}
		}
		/// <summary>
		/// Rotation is the native float as returned, with no unit conversion applied.
		/// </summary>
		public float Rotation
		{
			get
			{
				float value;
				NResult.Check(NLicensePlateGetRotation(SafeHandle, out value));
				return value;
			}
		}
		/// <summary>
		/// The frame index is an unsigned 64-bit value taken straight from the native getter, with
		/// no conversion or range check.
		/// </summary>
		public ulong FrameIndex
		{
			get
			{
				ulong value;
				NResult.Check(NLicensePlateGetFrameIndex(SafeHandle, out value));
				return value;
			}
		}
		public string Type
		{
			get { return GetString(NLicensePlateGetType); }
		}
		public string Region
		{
			get { return GetString(NLicensePlateGetRegion); }
		}
		#endregion
		#endregion

		#endregion
	}
}
