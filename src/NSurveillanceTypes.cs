using System;

namespace Neurotec.Surveillance
{
	/// <summary>
	/// Defines modules of the system.
	/// </summary>
	[Flags]
	public enum NSurveillanceModalityType
	{
		/// <summary>
		/// Defines no module.
		/// </summary>
		None = 0,
		/// <summary>
		/// Specifies that faces module is available.
		/// </summary>
		Faces = 1 << 0,
		/// <summary>
		/// Specifies that vehicles and humans module is available.
		/// </summary>
		VehiclesAndHumans = 1 << 1,
		/// <summary>
		/// Specifies that license plate recognition module is available.
		/// </summary>
		LicensePlateRecognition = 1 << 2,
	}

	/// <summary>
	/// Event type.
	/// </summary>
	[Serializable]
	public enum NSurveillanceEventType
	{
		/// <summary>	Undefined event.	 </summary>
		Unknown = 0,
		/// <summary>	Sample has been captured.	 </summary>
		ImageCaptured = 1,
		/// <summary>	Faces are detected.	 </summary>
		FacesDetected = 2,
		/// <summary>	Object has appeared in sample.	 </summary>
		SubjectAppeared = 3,
		/// <summary>	Object has been tracked in consecutive samples.	 </summary>
		SubjectTrack = 4,
		/// <summary>	Object has disappeared from samples.	 </summary>
		SubjectDisappeared = 5,
		/// <summary>	Two objects has been merged into one object.	 </summary>
		SubjectMerged = 12,
		/// <summary>	One object has been split into two objects.	 </summary>
		SubjectSplit = 13,
		/// <summary>	Any of supported event types.	 </summary>
		Any = -1
	};

	/// <summary>
	/// Whether a search area is included in or excluded from processing.
	/// </summary>
	public enum NSearchAreaType
	{
		Include = 1,
		Exclude = 2
	}

	/// <summary>
	/// Object type.
	/// </summary>
	public enum NSurveillanceObjectType
	{
		/// <summary>	Any object type (used in filters).	 </summary>
		Any = -1,
		/// <summary>	Undefined object.	 </summary>
		None = 0,
		/// <summary>	Object with car type.	 </summary>
		Car = 1 << 0,
		/// <summary>	Object with person type.	 </summary>
		Person = 1 << 1,
		/// <summary>	Object with bus type.	 </summary>
		Bus = 1 << 2,
		/// <summary>	Object with truck type.	 </summary>
		Truck = 1 << 3,
		/// <summary>	Object with bike type.	 </summary>
		Bike = 1 << 4
	}

	#region Filtering

	/// <summary>
	/// Each direction is its own bit so several can be combined in a filter; -1 sets every bit and
	/// means any.
	/// </summary>
	public enum NSurveillanceObjectDirection
	{
		Any = -1,
		None = 0,
		North = 1 << 0,
		NorthEast = 1 << 1,
		East = 1 << 2,
		SouthEast = 1 << 3,
		South = 1 << 4,
		SouthWest = 1 << 5,
		West = 1 << 6,
		NorthWest = 1 << 7
	}

	/// <summary>
	/// One bit per GPU, so Gpu0 | Gpu2 selects devices 0 and 2; All is -1, setting every bit.
	/// </summary>
	[Flags, Serializable]
	public enum NGpuIndex
	{
		All = -1,
		None = 0,
		Gpu0 = 1 << 0,
		Gpu1 = 1 << 1,
		Gpu2 = 1 << 2,
		Gpu3 = 1 << 3,
		Gpu4 = 1 << 4,
		Gpu5 = 1 << 5,
		Gpu6 = 1 << 6,
		Gpu7 = 1 << 7
	}

	/// <summary>
	/// Colours are bit flags so a filter can accept several, for example Red | Blue equals 17; Any
	/// is -1.
	/// </summary>
	public enum NSurveillanceObjectColor
	{
		Any = -1,
		None = 0,
		Red = 1 << 0,
		Orange = 1 << 1,
		Yellow = 1 << 2,
		Green = 1 << 3,
		Blue = 1 << 4,
		Silver = 1 << 5,
		White = 1 << 6,
		Black = 1 << 7,
		Brown = 1 << 8,
		Gray = 1 << 9
	}

	[Serializable]
	public enum NDetectorScaleCount
	{
		One = 1,
		Two = 2,
		Three = 3,
		Four = 4
	}

	public enum NAgeGroup
	{
		Unknown = 0,
		Adult = 1,
		Child = 2,
		Senior = 3,
		Teenager = 4,
	}

	/// <summary>
	/// Represents the source type.
	/// </summary>
	/// <remarks>Indicates that sample source is either a camera or a video.</remarks>
	public enum NSurveillanceSourceType
	{
		/// <summary>
		/// Indicates that sample source is a camera.
		/// </summary>
		Camera = 1,
		/// <summary>
		/// Indicates that sample source is a video.
		/// </summary>
		Video = 2,
		/// <summary>
		/// Occurs when sample source type is not specified.
		/// </summary>
		Unknown = -1
	}

	/// <summary>
	/// Signature for progress notifications raised with NSurveillanceProgressEventArgs.
	/// </summary>
	public delegate void NSurveillanceProgressCallback(
		object sender,
		NSurveillanceProgressEventArgs args);
	#endregion
}
