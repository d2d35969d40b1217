/*
 * Drives native surveillance detection: the constructor creates a native engine, Initialize
 * prepares it with an optional progress callback, and the Detect methods pass an NImage to the
 * native side and wrap the returned handle as an NSurveillanceDetectionResult or an async
 * operation yielding one. Progress reports return through one static delegate that unpacks the
 * caller's delegate from the native parameter pointer. Settings are named native properties
 * accessed through GetProperty and SetProperty, so the string key, not the C# property name, is
 * what the engine looks up.
 */
using System;
using Neurotec;
using Neurotec.Biometrics;
using Neurotec.Images;
using Neurotec.Interop;
using System.Runtime.InteropServices;
using Neurotec.Devices;

namespace Neurotec.Surveillance
{
	public class NSurveillanceEngine : NObject
	{
		[DllImport("NSurveillance", CallingConvention = CallingConvention.Cdecl, EntryPoint = "NSurveillanceEngineTypeOf")]
		private static extern int NSurveillanceEngineTypeOf(out HNObject hType);

		public new static NType NativeType
		{
			get { return GetObject<NType>(NSurveillanceEngineTypeOf, true); }
		}

		[DllImport("NSurveillance", CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		private static extern int NSurveillanceEngineCreate(out HNObject hValue);

		static NSurveillanceEngine()
		{
			// Keeping the delegate in a static field holds a live reference, so the garbage
			// collector cannot reclaim it while native code may still call the function pointer
			// marshaled from it.
			progressCallback = ProgressCallback;
			NTypeMap.Add(NSurveillanceEngineTypeOf, typeof(NSurveillanceEngine), h => new NSurveillanceEngine(h), typeof(NSurveillanceDetectionResult), typeof(NSurveillanceModalityType), typeof(NSurveillanceEventDetails));
		}

		private NSurveillanceEngine(HNObject hObject)
			: base(hObject)
		{
		}

		private static HNObject Create()
		{
			HNObject h;
			NResult.Check(NSurveillanceEngineCreate(out h));
			return h;
		}

		public NSurveillanceEngine()
			: base(Create())
		{
		}

		#region Callback

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate int NSurveillanceProgressCallbackInternal(IntPtr hSender, int progress, int maximum, IntPtr pParam);

		[DllImport("NSurveillance", CallingConvention = CallingConvention.Cdecl, EntryPoint = "NSurveillanceProgressCallbackTypeOf")]
		private static extern int NSurveillanceProgressCallbackTypeOf(out HNObject hValue);

		private static readonly NSurveillanceProgressCallbackInternal progressCallback;

		/// <summary>
		/// Bridges a native progress report to the caller's delegate: pParam resolves to the
		/// CallbackParam built in Initialize, which yields the managed engine for hSender and the
		/// stored NSurveillanceProgressCallback; progress 3 of maximum 10 arrives as Value 3,
		/// Maximum 10.
		/// </summary>
		private static int ProgressCallback(IntPtr hSender, int progress, int maximum, IntPtr pParam)
		{
			try
			{
				NTypes.CallbackParam param = (NTypes.CallbackParam)NTypes.GetObjectFromPointer(pParam);
				NSurveillanceEngine sender = param.GetTarget<NSurveillanceEngine>(hSender);
				NSurveillanceProgressEventArgs e = new NSurveillanceProgressEventArgs
				{
					Maximum = maximum,
					Value = progress,
				};
				((NSurveillanceProgressCallback)param.Delegate)(sender, e);
				// Zero reports success to the native caller.
				return 0;
			}
			catch (Exception ex)
			{
				// Exceptions must not unwind into native code, so any failure, including one
				// thrown by the caller's delegate, is recorded with NResult.SetLastError and its
				// code returned instead.
				return NResult.SetLastError(ex);
			}
		}

		#endregion

		#region Methods

		[DllImport("NSurveillance", CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		private static extern int NSurveillanceEngineInitWithProgress(HNObject hEngine, HNCallback hCallback);

		/// <summary>
		/// The parameter shadows the static field, hence the class-qualified name for the bridge;
		/// with no delegate a zero-pointer HNCallback is passed, and either handle is disposed by
		/// the using block once the native init call returns.
		/// </summary>
		public void Initialize(NSurveillanceProgressCallback progressCallback = null)
		{
			using (var hCallback = progressCallback != null ? NTypes.CreateCallback(NSurveillanceEngine.progressCallback, null, progressCallback) : new HNCallback(IntPtr.Zero, false))
			{
				NResult.Check(NSurveillanceEngineInitWithProgress(SafeHandle, hCallback));
			}
		}

		[DllImport("NSurveillance", CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		private static extern int NSurveillanceEngineDetect(HNObject hEngine, HNObject hImage, out HNObject hValue);

		/// <summary>
		/// If wrapping the new result handle throws, the raw handle is disposed before rethrowing,
		/// so the native result is not left without an owner.
		/// </summary>
		public NSurveillanceDetectionResult Detect(NImage image)
		{
			HNObject hValue;
			NResult.Check(NSurveillanceEngineDetect(SafeHandle, ToHandle(image), out hValue));
			try
			{
				return FromHandle<NSurveillanceDetectionResult>(hValue);
			}
			catch
			{
				hValue.Dispose();
				throw;
			}
		}

		[DllImport("NSurveillance", CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		private static extern int NSurveillanceEngineDetectAsync(HNObject hEngine, HNObject hImage, out HNObject hAsyncOperation);

		/// <summary>
		/// Same handle guarding as Detect, applied to the async operation handle the native call
		/// returns.
		/// </summary>
		public NAsyncOperation<NSurveillanceDetectionResult> DetectAsync(NImage image)
		{
			HNObject hAsyncOperation;
			NResult.Check(NSurveillanceEngineDetectAsync(SafeHandle, ToHandle(image), out hAsyncOperation));
			try
			{
				return NAsyncOperation<NSurveillanceDetectionResult>.FromHandle(hAsyncOperation);
			}
			catch
			{
				hAsyncOperation.Dispose();
				throw;
			}
		}

		[DllImport("NSurveillance", CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		private static extern int NSurveillanceEngineDetectWithParametersN(HNObject hEngine, HNObject hImage, HNString hParameters, NSurveillanceModalityType modalityOverride, out HNObject hValue);

		/// <summary>
		/// The parameters string becomes a native string handle that lives only for this call;
		/// modalityOverride defaults to NSurveillanceModalityType.None.
		/// </summary>
		public NSurveillanceDetectionResult DetectWithParameters(NImage image, string parameters, NSurveillanceModalityType modalityOverride = NSurveillanceModalityType.None)
		{
			using (NStringWrapper wrapper = new NStringWrapper(parameters))
			{
				HNObject hValue;
				NResult.Check(NSurveillanceEngineDetectWithParametersN(SafeHandle, ToHandle(image), wrapper, modalityOverride, out hValue));
				try
				{
					return FromHandle<NSurveillanceDetectionResult>(hValue);
				}
				catch
				{
					hValue.Dispose();
					throw;
				}
			}
		}

		[DllImport("NSurveillance", CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		private static extern int NSurveillanceEngineDetectWithParametersAsyncN(HNObject hEngine, HNObject hImage, HNString hParameters, NSurveillanceModalityType modalityOverride, out HNObject hAsyncOperation);

		public NAsyncOperation<NSurveillanceDetectionResult> DetectWithParametersAsync(NImage image, string parameters, NSurveillanceModalityType modalityOverride = NSurveillanceModalityType.None)
		{
			// The string wrapper is disposed as soon as the native call returns the operation
			// handle.
			using (NStringWrapper wrapper = new NStringWrapper(parameters))
			{
				HNObject hAsyncOperation;
				NResult.Check(NSurveillanceEngineDetectWithParametersAsyncN(SafeHandle, ToHandle(image), wrapper, modalityOverride, out hAsyncOperation));
				try
				{
					return NAsyncOperation<NSurveillanceDetectionResult>.FromHandle(hAsyncOperation);
				}
				catch
				{
					hAsyncOperation.Dispose();
					throw;
				}
			}
		}

		#endregion 

		#region Properties

		/// <summary>
		/// The key text is what gets looked up, and several keys differ from the C# names, such as
		/// UseGPU mapping to UseGpu and LicensePlateMinimalCharacterCount to
		/// ObjectTracker.LicensePlateMinCharacterCount, so editing a key changes which native
		/// setting is used.
		/// </summary>
		public NSurveillanceModalityType ModalityType 
		{ 
			get { return GetProperty<NSurveillanceModalityType>("ModalityType"); } 
			set { SetProperty("ModalityType", value); } 
		}
		 
		public int ThreadCount 
		{ 
			get { return GetProperty<int>("ThreadCount"); } 
			set { SetProperty("ThreadCount", value); } 
		}

		public bool UseGPU
		{
			get { return GetProperty<bool>("UseGpu"); }
			set { SetProperty("UseGpu", value); }
		}

		public NGpuIndex GPUIndices
		{
			get { return GetProperty<NGpuIndex>("GpuIndices"); }
			set { SetProperty("GpuIndices", value); }
		}

		public bool EnableGpuLowMemoryMode
		{
			get { return GetProperty<bool>("EnableGpuLowMemoryMode"); }
			set { SetProperty("EnableGpuLowMemoryMode", value); }
		}

		/// <summary>
		/// Faces keys group face settings and ObjectTracker keys group tracker settings; the byte
		/// type caps values set through this property at 255.
		/// </summary>
		public byte FacesConfidenceThreshold 
		{ 
			get { return GetProperty<byte>("Faces.ConfidenceThreshold"); } 
			set { SetProperty("Faces.ConfidenceThreshold", value); } 
		}
		
		public byte FacesQualityThreshold
		{
			get { return GetProperty<byte>("Faces.QualityThreshold"); }
			set { SetProperty("Faces.QualityThreshold", value); }
		}

		public int FacesMinimalInterOcularDistance 
		{ 
			get { return GetProperty<int>("Faces.MinimalInterOcularDistance"); } 
			set { SetProperty("Faces.MinimalInterOcularDistance", value); }
		}

		public NTemplateSize FacesTemplateSize 
		{ 
			get { return GetProperty<NTemplateSize>("Faces.TemplateSize"); } 
			set { SetProperty("Faces.TemplateSize", value); }
		}

		public NDetectorScaleCount DetectorScaling 
		{ 
			get { return GetProperty<NDetectorScaleCount>("ObjectTracker.DetectorScaling"); } 
			set { SetProperty("ObjectTracker.DetectorScaling", value); }
		}

		/// <summary>
		/// Backed by the ObjectTracker.DetectorThreshold key, whose name carries no vehicle or
		/// human prefix.
		/// </summary>
		public int  VehicleHumanDetectorThreshold 
		{ 
			get { return GetProperty<int>("ObjectTracker.DetectorThreshold"); } 
			set { SetProperty("ObjectTracker.DetectorThreshold", value); }
		}

		public NDetectorScaleCount LicensePlateDetectorScaling
		{
			get { return GetProperty<NDetectorScaleCount>("ObjectTracker.LicensePlateDetectorScaling"); }
			set { SetProperty("ObjectTracker.LicensePlateDetectorScaling", value); }
		}


		public int LicensePlateDetectorThreshold 
		{ 
			get { return GetProperty<int>("ObjectTracker.LicensePlateDetectorThreshold"); } 
			set { SetProperty("ObjectTracker.LicensePlateDetectorThreshold", value); }
		}

		public int LicensePlateOcrThreshold 
		{ 
			get { return GetProperty<int>("ObjectTracker.LicensePlateOcrThreshold"); } 
			set { SetProperty("ObjectTracker.LicensePlateOcrThreshold", value); }
		}

		/// <summary>
		/// The key spells the name as OasZero, with different casing from the C# property.
		/// </summary>
		public bool LicensePlateInterpretOAsZero 
		{ 
			get { return GetProperty<bool>("ObjectTracker.LicensePlateInterpretOasZero"); } 
			set { SetProperty("ObjectTracker.LicensePlateInterpretOasZero", value); }
		}

		public int LicensePlateMinimalCharacterCount 
		{ 
			get { return GetProperty<int>("ObjectTracker.LicensePlateMinCharacterCount"); } 
			set { SetProperty("ObjectTracker.LicensePlateMinCharacterCount", value); }
		}

		public bool LicensePlateEnableTemplateMatching 
		{ 
			get { return GetProperty<bool>("ObjectTracker.LicensePlateEnableTemplateMatching"); } 
			set { SetProperty("ObjectTracker.LicensePlateEnableTemplateMatching", value); }
		}

		/// <summary>
		/// Passed through as a plain string; this wrapper neither parses nor validates its
		/// contents.
		/// </summary>
		public string LicensePlatePriorityCountries 
		{ 
			get { return GetProperty<string>("ObjectTracker.LicensePlatePriorityCountries"); } 
			set { SetProperty("ObjectTracker.LicensePlatePriorityCountries", value); }
		}

		public bool FacesDetectMasks 
		{ 
			get { return GetProperty<bool>("Faces.DetectMasks"); } 
			set { SetProperty("Faces.DetectMasks", value); }
		}

		public bool DetectClothingDetails 
		{ 
			get { return GetProperty<bool>("ObjectTracker.DetectClothingDetails"); } 
			set { SetProperty("ObjectTracker.DetectClothingDetails", value); }
		}

		public bool DetectVehicleDetails 
		{ 
			get { return GetProperty<bool>("ObjectTracker.DetectVehicleDetails"); } 
			set { SetProperty("ObjectTracker.DetectVehicleDetails", value); }
		}

		/// <summary>
		/// The key has an Objects prefix that the C# name leaves out.
		/// </summary>
		public bool EstimateAgeGroup 
		{ 
			get { return GetProperty<bool>("ObjectTracker.ObjectsEstimateAgeGroup"); } 
			set { SetProperty("ObjectTracker.ObjectsEstimateAgeGroup", value); }
		}

		#endregion
	}
}
