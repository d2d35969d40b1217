/*
 * Wraps a native NSurveillance object that reports an age-group result. A static constructor
 * registers the native type getters with NTypeMap. Every instance property getter calls one
 * imported function on SafeHandle, passes the status code to NResult.Check and returns the out
 * value. Nothing is cached, so each read goes back to the native object. The class also exposes
 * the native type of the NAgeGroup enumeration, whose type getter is imported here as well.
 */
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
	public class NAgeGroupDetails : NObject
	{
		#region Native methods and types

		#region N_DECLARE_OBJECT_TYPE(NAgeGroup, NObject)

		/// <summary>
		/// Returns the native type of the NAgeGroup enumeration. It is used by the second NTypeMap
		/// registration in the static constructor and by NAgeGroupNativeType.
		/// </summary>
		[DllImport("NSurveillance")]
		private static extern int NAgeGroupTypeOf(out HNObject hObject);

		#endregion

		#region N_DECLARE_OBJECT_TYPE(NAgeGroupDetails, NObject)

		[DllImport("NSurveillance")]
		private static extern int NAgeGroupDetailsTypeOf(out HNObject hObject);

		#endregion

		#region N_DECLARE_ATTRIBUTE_FUNCTIONS(AgeGroup, NAgeGroup)

		#region NAgeGroupDetailsGetGroup

		/// <summary>
		/// The native code writes the group straight into the NAgeGroup enum. The enum's underlying
		/// size therefore has to match the value the function writes.
		/// </summary>
		[DllImport("NSurveillance")]
		private static extern int NAgeGroupDetailsGetGroup(HNObject hDetails, out NAgeGroup value);

		#endregion

		#region NAgeGroupDetailsGetGroupConfidence

		[DllImport("NSurveillance")]
		private static extern int NAgeGroupDetailsGetGroupConfidence(HNObject hDetails, out float value);

		#endregion

		#region NAgeGroupDetailsGetAdultConfidence

		[DllImport("NSurveillance")]
		private static extern int NAgeGroupDetailsGetAdultConfidence(HNObject hDetails, out float value);

		#endregion

		#region NAgeGroupDetailsGetChildConfidence

		[DllImport("NSurveillance")]
		private static extern int NAgeGroupDetailsGetChildConfidence(HNObject hDetails, out float value);

		#endregion

		#region NAgeGroupDetailsGetSeniorConfidence

		[DllImport("NSurveillance")]
		private static extern int NAgeGroupDetailsGetSeniorConfidence(HNObject hDetails, out float value);

		#endregion

		#region NAgeGroupDetailsGetTeenagerConfidence

		[DllImport("NSurveillance")]
		private static extern int NAgeGroupDetailsGetTeenagerConfidence(HNObject hDetails, out float value);

		#endregion
		#endregion
		#endregion

		#region Custom code
		#region Class initializers

		static NAgeGroupDetails()
		{
			// The static constructor runs once, before the first instance is created or any static
			// member is read, so this mapping exists before NativeType is used. The lambda is the
			// only caller of the private constructor in this class, so instances come from
			// NTypeMap's factory. typeof(NAgeGroup) is passed as an extra type argument.
			NTypeMap.Add(new NObject.GetObjectPlain(NAgeGroupDetailsTypeOf), typeof(NAgeGroupDetails), h => new NAgeGroupDetails(h), typeof(NAgeGroup));
			// Registers NAgeGroup against its own native type getter. Unlike the line above, no
			// factory lambda is given.
			NTypeMap.Add(new NObject.GetObjectPlain(NAgeGroupTypeOf), typeof(NAgeGroup));
		}

		#endregion

		#region Native type

		/// <summary>
		/// Gets the underlying native type.
		/// </summary>
		/// <value>The underlying native type.</value>
		public static NType NativeType
		{
			get { return GetObject<NType>(NAgeGroupDetailsTypeOf, true); }
		}

		#endregion

		#region NAgeGroup

		/// <summary>
		/// Gets the underlying NAgeGroup native type.
		/// </summary>
		/// <value>The underlying NAgeGroup native type.</value>
		public static NType NAgeGroupNativeType
		{
			get { return GetObject<NType>(NAgeGroupTypeOf, true); }
		}

		#endregion

		#region Construction

		private NAgeGroupDetails(HNObject hObject)
			: base(hObject)
		{
		}

		#endregion

		#region Properties

		public NAgeGroup Group
		{
			get
			{
				NAgeGroup value;
				// The status code goes through NResult.Check before the value is returned. The out
				// value is meaningful only once that check has passed.
				NResult.Check(NAgeGroupDetailsGetGroup(SafeHandle, out value));
				return value;
			}
		}

		public float GroupConfidence
		{
			get
			{
				float value;
				NResult.Check(NAgeGroupDetailsGetGroupConfidence(SafeHandle, out value));
				return value;
			}
		}

		/// <summary>
		/// AdultConfidence, ChildConfidence, SeniorConfidence and TeenagerConfidence each read a
		/// separate native score. Nothing on this side relates them to each other or to
		/// GroupConfidence.
		/// </summary>
		public float AdultConfidence
		{
			get
			{
				float value;
				NResult.Check(NAgeGroupDetailsGetAdultConfidence(SafeHandle, out value));
				return value;
			}
		}

		public float ChildConfidence
		{
			get
			{
				float value;
				NResult.Check(NAgeGroupDetailsGetChildConfidence(SafeHandle, out value));
				return value;
			}
		}

		public float SeniorConfidence
		{
			get
			{
				float value;
				NResult.Check(NAgeGroupDetailsGetSeniorConfidence(SafeHandle, out value));
				return value;
			}
		}

		public float TeenagerConfidence
		{
			get
			{
				float value;
				NResult.Check(NAgeGroupDetailsGetTeenagerConfidence(SafeHandle, out value));
				return value;
			}
		}
		#endregion

		#endregion
	}
}
