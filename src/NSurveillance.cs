/*
 * Wraps a native surveillance engine from the NSurveillance library as a managed NObject, and each
 * public method or property hands the object's SafeHandle to one native function or to one named
 * native property. Native code calls back through two static functions, EventCallback and
 * ProgressCallback, which recover the managed handler from the callback parameter and turn the
 * native arguments into event args. The static constructor registers those functions and the
 * native type descriptors with NTypeMap before any instance is built. The nested SourceCollection
 * presents the engine's sources as a collection backed by native add, get, remove-at and clear
 * calls. Templates, start and stop, and model optimization are plain forwards whose native result
 * codes go through NResult.Check.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Neurotec.Collections.ObjectModel;
using Neurotec.Devices;
using Neurotec.Interop;

namespace Neurotec.Surveillance
{
	/// <summary>
	/// State lives on the native side: the only per-instance managed field is the source
	/// collection, so IsRunning, DeviceManager and the named properties ask native code on every
	/// read instead of caching a value.
	/// </summary>
	public sealed class NSurveillance : NObject
	{
	#region Native methods

		/// <summary>
		/// Every DllImport in this class and in SourceCollection names this constant, so changing
		/// it retargets all native calls at once.
		/// </summary>
		public const string DllName = "NSurveillance";

		#region Native types

		/// <summary>
		/// None of the TypeOf imports is called directly; each is passed as a delegate to
		/// NTypeMap.Add, to GetObject, or to both.
		/// </summary>
		[DllImport(DllName)]
		private static extern int NSurveillanceModuleOf(out HNObject hValue);

		[DllImport(DllName)]
		private static extern int NSurveillanceEventTypeTypeOf(out HNObject hValue);

		[DllImport(DllName)]
		private static extern int NGpuIndexTypeOf(out HNObject hValue);

		[DllImport(DllName)]
		private static extern int NSurveillanceEventCallbackTypeOf(out HNObject hValue);

		[DllImport(DllName)]
		private static extern int NSurveillanceCompositeEventCallbackTypeOf(out HNObject hValue);

		[DllImport(DllName)]
		private static extern int NSurveillanceTypeOf(out HNObject hValue);

		[DllImport(DllName)]
		private static extern int NSurveillanceProgressCallbackTypeOf(out HNObject hValue);
		
		#endregion

		#region Native constructors

		/// <summary>
		/// Fills hSurveillance with a new native engine handle; only Create calls it.
		/// </summary>
		[DllImport(DllName)]
		private static extern int NSurveillanceCreate([Out] out HNObject hSurveillance);

		#endregion

		#region Native optimization

		/// <summary>
		/// Takes no surveillance handle, so this form is reached without an instance and gets the
		/// GPU indices and low-memory flag as explicit arguments.
		/// </summary>
		[DllImport(DllName)]
		private static extern int NSurveillanceOptimizeAllModelsWithProgressAsync(NSurveillanceModalityType modalities, bool lowGpuMemoryMode, NGpuIndex indices, HNCallback hCallback, [Out] out HNObject hAsyncOperation);

		/// <summary>
		/// Instance form: the engine handle comes first, and the GPU choice is not passed here.
		/// </summary>
		[DllImport(DllName)]
		private static extern int NSurveillanceOptimizeModelsWithProgressAsync(HNObject hSurveillance, NSurveillanceModalityType modalities, HNCallback hCallback, [Out] out HNObject hAsyncOperation);

		#endregion

		#region Methods

		[DllImport(DllName)]
		private static extern int NSurveillanceGetDeviceManager(HNObject hSurveillance, [Out] out HNObject hValue);

		[DllImport(DllName)]
		private static extern int NSurveillanceAddEventEx(HNObject hSurveillance, NSurveillanceEventType eventType, HNCallback hCallback);

		[DllImport(DllName)]
		private static extern int NSurveillanceRemoveEventEx(HNObject hSurveillance, NSurveillanceEventType eventType, HNCallback hCallback);

		[DllImport(DllName)]
		private static extern int NSurveillanceAddIsRunningChanged(HNObject hSurveillance, HNCallback hCallback);

		[DllImport(DllName)]
		private static extern int NSurveillanceRemoveIsRunningChanged(HNObject hSurveillance, HNCallback hCallback);

		[DllImport(DllName)]
		private static extern int NSurveillanceStart(HNObject hSurveillance);

		[DllImport(DllName)]
		private static extern int NSurveillanceStartAsync(HNObject hSurveillance, [Out] out HNObject phAsyncOperation);

		[DllImport(DllName)]
		private static extern int NSurveillanceStop(HNObject hSurveillance);

		[DllImport(DllName)]
		private static extern int NSurveillanceStopAsync(HNObject hSurveillance, [Out] out HNObject phAsyncOperation);

		[DllImport(DllName)]
		private static extern int NSurveillanceStartSource(HNObject hSurveillance, HNObject hSource);

		[DllImport(DllName)]
		private static extern int NSurveillanceStartSourceAsync(HNObject hSurveillance, HNObject hSource, [Out] out HNObject phAsyncOperation);

		[DllImport(DllName)]
		private static extern int NSurveillanceStopSource(HNObject hSurveillance, HNObject hSource);

		[DllImport(DllName)]
		private static extern int NSurveillanceStopSourceAsync(HNObject hSurveillance, HNObject hSource, [Out] out HNObject phAsyncOperation);

		[DllImport(DllName)]
		private static extern int NSurveillanceIsRunning(HNObject hSurveillance, out bool pValue);

		[DllImport(DllName)]
		private static extern int NSurveillanceAddTemplateN(HNObject hSurveillance, HNString hTemplateId, HNObject hTemplate);

		[DllImport(DllName)]
		private static extern int NSurveillanceRemoveTemplateN(HNObject hSurveillance, HNString hTemplateId);

		[DllImport(DllName)]
		private static extern int NSurveillanceRemoveAllTemplates(HNObject hSurveillance);

		/// <summary>
		/// GetTemplateIds calls this twice, first with a zero pointer and zero length to learn the
		/// count, then with a buffer of that length.
		/// </summary>
		[DllImport(DllName)]
		private static extern int NSurveillanceGetTemplateIdsN(HNObject hSurveillance, IntPtr arhTemplateIds, int templateIdsLength);

		#endregion

		[DllImport(DllName)]
		private static extern int NDetectorScaleCountTypeOf(out HNObject hType);

		/// <summary>
		/// Returns a native array of name/string pairs plus its count, which
		/// GetSupportedPriorityCountryCodes converts and then disposes.
		/// </summary>
		[DllImport(DllName)]
		private static extern int NSurveillanceGetSupportedPriorityCountryCodes(out IntPtr arhValues, out int pValueCount);

		/// <summary>
		/// Neither cache-path import takes a surveillance handle, so the path is a library-wide
		/// setting shared by all instances, not a per-object one.
		/// </summary>
		[DllImport(DllName)]
		private static extern int NSurveillanceSetModelsCachePathN(HNString hValue);

		[DllImport(DllName)]
		private static extern int NSurveillanceGetModelsCachePathN(out HNString hValue);
	#endregion
	#region Constructors
		/// <summary>
		/// Returns the raw handle only after NResult.Check has accepted the native result; the
		/// public constructor passes it on to the private one.
		/// </summary>
		private static HNObject Create()
		{
			HNObject h;
			NResult.Check(NSurveillanceCreate(out h));
			return h;
		}
	#endregion

		#region Callbacks

		/// <summary>
		/// Managed shape of the native event callback: the details arrive as a pointer to
		/// detailsCount object handles, and pParam carries the managed callback parameter.
		/// </summary>
		private delegate int NSurveillanceEventCallback(IntPtr hSurveillance, NSurveillanceEventType eventType, IntPtr arhEventDetails, int detailsCount, IntPtr pParam);
		/// <summary>
		/// Holding the delegate in a static field keeps it reachable for as long as the type is
		/// loaded, because native code calls through it after the registering method has returned.
		/// </summary>
		private static readonly NSurveillanceEventCallback eventCallback;

		/// <summary>
		/// pParam gives back the CallbackParam built by NTypes.CreateCallback, and its target and
		/// delegate give the sender and the EventHandler to invoke. The native handle array is
		/// wrapped, copied into event args and passed to the handler on the native caller's thread.
		/// </summary>
		private static int EventCallback(IntPtr hSurveillance, NSurveillanceEventType eventType, IntPtr arhEventDetails, int count, IntPtr pParam)
		{
			try
			{
				NTypes.CallbackParam param = (NTypes.CallbackParam)NTypes.GetObjectFromPointer(pParam);
				object instance = param.GetTarget<NSurveillance>(hSurveillance);
				// ToArray runs inside the using block, so the event args get a managed array built
				// before the wrapper over the native handle array is disposed.
				using (NObjectArray<NSurveillanceEventDetails> details = new NObjectArray<NSurveillanceEventDetails>(arhEventDetails, count, false, false))
				{
					NSurveillanceEventArgs args = new NSurveillanceEventArgs(eventType, details.ToArray());
					((EventHandler<NSurveillanceEventArgs>)param.Delegate)(instance, args);
				}
				// Zero tells the native caller the call succeeded; any exception is caught below
				// and turned into the code NResult.SetLastError returns, so it does not unwind
				// into native code.
				return 0;
			}
			catch (Exception e)
			{
				return NResult.SetLastError(e);
			}
		}

		/// <summary>
		/// Managed shape of the native progress callback: the current step, the maximum and the
		/// callback parameter.
		/// </summary>
		private delegate int NSurveillanceProgressCallbackInternal(IntPtr hSender, int progress, int maximum, IntPtr pParam);
		private static readonly NSurveillanceProgressCallbackInternal progressCallback;

		/// <summary>
		/// Works like EventCallback, but it casts the stored delegate to
		/// NSurveillanceProgressCallback and sends no detail array.
		/// </summary>
		private static int ProgressCallback(IntPtr hSender, int progress, int maximum, IntPtr pParam)
		{
			try
			{
				NTypes.CallbackParam param = (NTypes.CallbackParam)NTypes.GetObjectFromPointer(pParam);
				object instance = param.GetTarget<NSurveillance>(hSender);
				// The values go through unchanged: progress 3 of maximum 10 gives Value 3 and
				// Maximum 10, with no scaling to a percentage.
				NSurveillanceProgressEventArgs args = new NSurveillanceProgressEventArgs { Maximum = maximum, Value = progress };
				((NSurveillanceProgressCallback)param.Delegate)(instance, args);
				return 0;
			}
			catch (Exception e)
			{
				return NResult.SetLastError(e);
			}
		}

		#endregion

		/// <summary>
		/// The two callback fields are assigned before the NTypeMap.Add calls because the calls at
		/// the end pass them in; in the other order those static readonly fields would still be
		/// null when registered.
		/// </summary>
		static NSurveillance()
		{
			eventCallback = EventCallback;
			progressCallback = ProgressCallback;

			NTypeMap.Add(NSurveillanceEventTypeTypeOf, typeof(NSurveillanceEventType));
			NTypeMap.Add(NGpuIndexTypeOf, typeof(NGpuIndex));
			NTypeMap.Add(NDetectorScaleCountTypeOf, typeof(NDetectorScaleCount));
			// The factory lambda is how a native handle of this type becomes an NSurveillance,
			// since the handle-taking constructor is private.
			NTypeMap.Add(NSurveillanceTypeOf, typeof(NSurveillance), (h) => new NSurveillance(h), typeof(NSurveillanceEventDetails), typeof(NSurveillanceSource), typeof(Biometrics.NBiometricEngine));
			NTypeMap.Add(NSurveillanceCompositeEventCallbackTypeOf, typeof(EventHandler<NSurveillanceEventArgs>), eventCallback);
			NTypeMap.Add(NSurveillanceProgressCallbackTypeOf, typeof(EventHandler<NSurveillanceProgressEventArgs>), progressCallback);
		}

		/// <summary>
		/// Each descriptor property fetches its NModule or NType through GetObject, passing the
		/// matching TypeOf import as the source.
		/// </summary>
		public static NModule NativeModule { get { return GetObject<NModule>(NSurveillanceModuleOf, true); } }
		public static NType NSurveillanceEventTypeNativeType { get { return GetObject<NType>(NSurveillanceEventTypeTypeOf, true); } }
		public static NType NSurveillanceEventCallbackNativeType { get { return GetObject<NType>(NSurveillanceEventCallbackTypeOf, true); } }
		public static NType NSurveillanceProgressCallbackNativeType { get { return GetObject<NType>(NSurveillanceProgressCallbackTypeOf, true); } }
		public static NType NDetectorScaleCountNativeType { get { return GetObject<NType>(NDetectorScaleCountTypeOf, true); } }
		public static NType NativeType { get { return GetObject<NType>(NSurveillanceTypeOf, true); } }

		/// <summary>
		/// Static because the native getter and setter take no engine handle; a value set here
		/// holds for every instance.
		/// </summary>
		public static string ModelsCachePath
		{
			get { return GetString(NSurveillanceGetModelsCachePathN); }
			set { SetString(NSurveillanceSetModelsCachePathN, value); }
		}

		/// <summary>
		/// Static optimization entry point that needs no NSurveillance instance; indices defaults
		/// to NGpuIndex.All and the progress callback is optional.
		/// </summary>
		public static NAsyncOperation OptimizeModelsAsync(NSurveillanceModalityType modalities, bool lowGpuMemoryMode, NGpuIndex indices = NGpuIndex.All, NSurveillanceProgressCallback progressCallback = null)
		{
			// With no progress callback a zero-pointer HNCallback is passed; otherwise the wrapper
			// gets a null target, since no instance exists here. In both cases the using disposes
			// the managed wrapper once the native call has returned.
			using (var h = progressCallback != null ? NTypes.CreateCallback(NSurveillance.progressCallback, null, progressCallback) : new HNCallback(IntPtr.Zero))
			{
				HNObject phAsyncOperation;
				NResult.Check(NSurveillanceOptimizeAllModelsWithProgressAsync(modalities, lowGpuMemoryMode, indices, h, out phAsyncOperation));
				// If turning the native handle into an NAsyncOperation throws, the raw handle is
				// disposed before the exception is rethrown; StartAsync, StopAsync, the source
				// variants and DeviceManager follow the same pattern.
				try
				{
					return NAsyncOperation<NSurveillance>.FromHandle(phAsyncOperation);
				}
				catch
				{
					phAsyncOperation.Dispose();
					throw;
				}
			}
		}
		/// <summary>
		/// Returns the pairs as a managed KeyValuePair array; an empty native list gives an empty
		/// array.
		/// </summary>
		public static KeyValuePair<string, string>[] GetSupportedPriorityCountryCodes()
		{
			IntPtr arhValues;
			int pValueCount;
			NResult.Check(NSurveillanceGetSupportedPriorityCountryCodes(out arhValues, out pValueCount));
			// The try/finally frees the native array when the wrapper is never built: if its
			// constructor throws, the finally gets the original pointer and count.
			try
			{
				using (DisposableValueTypeArray<KeyValuePair<string, string>, NNameStringPair_> values = new DisposableValueTypeArray<KeyValuePair<string, string>, NNameStringPair_>(NNameStringPair_.ToStruct, NNameStringPair_.Dispose, arhValues, pValueCount, true))
				{
					// Once the wrapper holds the array, the locals are zeroed, so the finally
					// receives a zero pointer and count 0 instead of the array that values now
					// disposes.
					arhValues = IntPtr.Zero;
					pValueCount = 0;
					return values.ToArray();
				}
			}
			finally
			{
				NTypes.DisposeArray<NNameStringPair_>(NNameStringPair_.Dispose, arhValues, pValueCount);
			}
		}
		/// <summary>
		/// Every managed instance, whether built by the public constructor or by the NTypeMap
		/// factory, gets its SourceCollection here, bound to this object.
		/// </summary>
		private NSurveillance(HNObject handle) : base(handle)
		{
			_sources = new SourceCollection(this);
		}

		/// <summary>
		/// Creates a fresh native engine and wraps it.
		/// </summary>
		public NSurveillance() : this(Create())
		{
		}

		/// <summary>
		/// A new callback wrapper joins the static eventCallback, this instance and the handler;
		/// the using releases the managed wrapper after the native call returns.
		/// </summary>
		public void AddEvent(NSurveillanceEventType eventType, EventHandler<NSurveillanceEventArgs> handler)
		{
			using (HNCallback h = NTypes.CreateCallback(eventCallback, this, handler))
			{
				NResult.Check(NSurveillanceAddEventEx(SafeHandle, eventType, h));
			}
		}

		/// <summary>
		/// Nothing from AddEvent is stored, so removal passes a fresh wrapper built from the same
		/// static function, instance and handler.
		/// </summary>
		public void RemoveEvent(NSurveillanceEventType eventType, EventHandler<NSurveillanceEventArgs> handler)
		{
			using (HNCallback h = NTypes.CreateCallback(eventCallback, this, handler))
			{
				NResult.Check(NSurveillanceRemoveEventEx(SafeHandle, eventType, h));
			}
		}

		/// <summary>
		/// Blocking form; StartAsync below returns an operation handle instead of waiting.
		/// </summary>
		public void Start()
		{
			NResult.Check(NSurveillanceStart(SafeHandle));
		}

		/// <summary>
		/// The native call fills phAsyncOperation, which is wrapped as a plain NAsyncOperation and
		/// carries no typed result.
		/// </summary>
		public NAsyncOperation StartAsync()
		{
			HNObject phAsyncOperation;
			NResult.Check(NSurveillanceStartAsync(SafeHandle, out phAsyncOperation));
			try
			{
				return NObject.FromHandle<NAsyncOperation>(phAsyncOperation);
			}
			catch
			{
				phAsyncOperation.Dispose();
				throw;
			}
		}

		public void Stop()
		{
			NResult.Check(NSurveillanceStop(SafeHandle));
		}

		public NAsyncOperation StopAsync()
		{
			HNObject phAsyncOperation;
			NResult.Check(NSurveillanceStopAsync(SafeHandle, out phAsyncOperation));
			try
			{
				return NObject.FromHandle<NAsyncOperation>(phAsyncOperation);
			}
			catch
			{
				phAsyncOperation.Dispose();
				throw;
			}
		}

		/// <summary>
		/// ToHandle turns the managed source into the native handle the engine expects; StopSource
		/// and the async source variants do the same.
		/// </summary>
		public void StartSource(NSurveillanceSource source)
		{
			NResult.Check(NSurveillanceStartSource(SafeHandle, ToHandle(source)));
		}

		public NAsyncOperation StartSourceAsync(NSurveillanceSource source)
		{
			HNObject phAsyncOperation;
			NResult.Check(NSurveillanceStartSourceAsync(SafeHandle, ToHandle(source), out phAsyncOperation));
			try
			{
				return NObject.FromHandle<NAsyncOperation>(phAsyncOperation);
			}
			catch
			{
				phAsyncOperation.Dispose();
				throw;
			}
		}

		public void StopSource(NSurveillanceSource source)
		{
			NResult.Check(NSurveillanceStopSource(SafeHandle, ToHandle(source)));
		}

		public NAsyncOperation StopSourceAsync(NSurveillanceSource source)
		{
			HNObject phAsyncOperation;
			NResult.Check(NSurveillanceStopSourceAsync(SafeHandle, ToHandle(source), out phAsyncOperation));
			try
			{
				return NObject.FromHandle<NAsyncOperation>(phAsyncOperation);
			}
			catch
			{
				phAsyncOperation.Dispose();
				throw;
			}
		}

	#region Properties

		/// <summary>
		/// Gets whether surveillance is running.
		/// </summary>
		public bool IsRunning
		{
			// Each read asks the native engine again, so two reads can differ while the engine
			// starts or stops.
			get
			{
				bool value;
				NResult.Check(NSurveillanceIsRunning(SafeHandle, out value));
				return value;
			}
		}

		#region Managers

		/// <summary>
		/// Gets device manager.
		/// </summary>
		/// <value>Device manager.</value>
		public NDeviceManager DeviceManager
		{
			get
			{
				HNObject phValue;
				NResult.Check(NSurveillanceGetDeviceManager(SafeHandle, out phValue));
				try
				{
					// The native manager handle is wrapped on every read, not cached in a field.
					return NObject.FromHandle<NDeviceManager>(phValue, true);
				}
				catch
				{
					phValue.Dispose();
					throw;
				}
			}
		}

		#endregion

		#region Collections

		/// <summary>
		/// Created once in the constructor and never replaced, so Sources always returns the same
		/// collection object.
		/// </summary>
		private readonly SourceCollection _sources;

		/// <summary>
		/// Gets collection of sources.
		/// </summary>
		/// <value>Collection of sources.</value>
		public SourceCollection Sources { get { return _sources; } }

		#endregion
		/// <summary>
		/// Every setting below reads and writes a native property by string key, and renaming a C#
		/// property does not change its key; some keys differ from the C# names, for example UseGPU
		/// maps to "UseGpu".
		/// </summary>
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

		[Obsolete("Do not use")]
		public bool FacesWithDetailsOnly
		{
			get { return GetProperty<bool>("Faces.WithDetailsOnly"); }
			set { SetProperty("Faces.WithDetailsOnly", value); }
		}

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

		public Biometrics.NTemplateSize FacesTemplateSize
		{
			get { return GetProperty<Biometrics.NTemplateSize>("Faces.TemplateSize"); }
			set { SetProperty("Faces.TemplateSize", value); }
		}

		public int MatchingThreshold
		{
			get { return GetProperty<int>("Matching.Threshold"); }
			set { SetProperty("Matching.Threshold", value); }
		}

		public int MatchingMaximalResultCount
		{
			get { return GetProperty<int>("Matching.MaximalResultCount"); }
			set { SetProperty("Matching.MaximalResultCount", value); }
		}

		public bool MatchingWithDetails
		{
			get { return GetProperty<bool>("Matching.WithDetails"); }
			set { SetProperty("Matching.WithDetails", value); }
		}

		public NDetectorScaleCount DetectorScaling
		{
			get { return GetProperty<NDetectorScaleCount>("ObjectTracker.DetectorScaling"); }
			set { SetProperty("ObjectTracker.DetectorScaling", value); }
		}

		/// <summary>
		/// The C# name mentions vehicles and humans, but the key is the generic
		/// "ObjectTracker.DetectorThreshold".
		/// </summary>
		public int VehicleHumanDetectorThreshold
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
		/// The key spells the letter O as "Oas", unlike the C# name's "OAs"; both strings must stay
		/// as written.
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

		/// <summary>
		/// This key has no "Faces." prefix, unlike FacesDetectMasks, so the two settings sit under
		/// different native names.
		/// </summary>
		[Obsolete("Do not use")]
		public byte MaskDetectionThreshold
		{
			get { return GetProperty<byte>("MaskDetectionThreshold"); }
			set { SetProperty("MaskDetectionThreshold", value); }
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
		/// The key is "ObjectTracker.ObjectsEstimateAgeGroup", which is longer than the C# name.
		/// </summary>
		public bool EstimateAgeGroup
		{
			get { return GetProperty<bool>("ObjectTracker.ObjectsEstimateAgeGroup"); }
			set { SetProperty("ObjectTracker.ObjectsEstimateAgeGroup", value); }
		}

		#endregion

		#region Events
		/// <summary>
		/// Each event forwards += and -= to AddEvent or RemoveEvent with its own
		/// NSurveillanceEventType, so each subscription makes or removes one native registration,
		/// and handlers get NSurveillanceEventArgs built by EventCallback.
		/// </summary>
		public event EventHandler<NSurveillanceEventArgs> Any
		{
			add { AddEvent(NSurveillanceEventType.Any, value); }
			remove { RemoveEvent(NSurveillanceEventType.Any, value); }
		}

		public event EventHandler<NSurveillanceEventArgs> ImageCaptured
		{
			add { AddEvent(NSurveillanceEventType.ImageCaptured, value); }
			remove { RemoveEvent(NSurveillanceEventType.ImageCaptured, value); }
		}

		public event EventHandler<NSurveillanceEventArgs> FacesDetected
		{
			add { AddEvent(NSurveillanceEventType.FacesDetected, value); }
			remove { RemoveEvent(NSurveillanceEventType.FacesDetected, value); }
		}

		public event EventHandler<NSurveillanceEventArgs> SubjectAppeared
		{
			add { AddEvent(NSurveillanceEventType.SubjectAppeared, value); }
			remove { RemoveEvent(NSurveillanceEventType.SubjectAppeared, value); }
		}

		public event EventHandler<NSurveillanceEventArgs> SubjectTrack
		{
			add { AddEvent(NSurveillanceEventType.SubjectTrack, value); }
			remove { RemoveEvent(NSurveillanceEventType.SubjectTrack, value); }
		}

		public event EventHandler<NSurveillanceEventArgs> SubjectDisappeared
		{
			add { AddEvent(NSurveillanceEventType.SubjectDisappeared, value); }
			remove { RemoveEvent(NSurveillanceEventType.SubjectDisappeared, value); }
		}

		public event EventHandler<NSurveillanceEventArgs> SubjectMerged
		{
			add { AddEvent(NSurveillanceEventType.SubjectMerged, value); }
			remove { RemoveEvent(NSurveillanceEventType.SubjectMerged, value); }
		}

		public event EventHandler<NSurveillanceEventArgs> SubjectSplit
		{
			add { AddEvent(NSurveillanceEventType.SubjectSplit, value); }
			remove { RemoveEvent(NSurveillanceEventType.SubjectSplit, value); }
		}

		/// <summary>
		/// Unlike the other events, this one builds its wrapper from the inherited callback field
		/// rather than eventCallback and takes a plain EventArgs handler, registered through the
		/// IsRunningChanged imports.
		/// </summary>
		public event EventHandler<EventArgs> IsRunningChanged
		{
			add
			{
				using (HNCallback h = NTypes.CreateCallback(callback, this, value))
				{
					NResult.Check(NSurveillanceAddIsRunningChanged(SafeHandle, h));
				}
			}
			remove
			{
				using (HNCallback h = NTypes.CreateCallback(callback, this, value))
				{
					NResult.Check(NSurveillanceRemoveIsRunningChanged(SafeHandle, h));
				}
			}
		}
		#endregion

		/// <summary>
		/// Maps the NObjectCollection overrides onto native source functions for the owning engine.
		/// The operations with no native counterpart throw NotSupportedException: indexed set,
		/// plain add, insert, remove by value, capacity and range removal. Adding works only
		/// through the out-index form.
		/// </summary>
		public sealed class SourceCollection : NObjectCollection<NSurveillanceSource>
		{

			#region Native methods

		#region Native types

			[DllImport(DllName)]
			private static extern int NSurveillanceGetSourceCount(HNObject hSurveillance, out int value);
			#endregion

			#region Each item

			[DllImport(DllName)]
			private static extern int NSurveillanceGetSources(HNObject hSurveillance, out IntPtr arhValues, out int valueCount);

			[DllImport(DllName)]
			private static extern int NSurveillanceAddSource(HNObject hSurveillance, HNObject hValue, out int outIndex);

			[DllImport(DllName)]
			private static extern int NSurveillanceGetSource(HNObject hSurveillance, int index, out HNObject hValue);

			[DllImport(DllName)]
			private static extern int NSurveillanceRemoveSourceAt(HNObject hSurveillance, int index);

			[DllImport(DllName)]
			private static extern int NSurveillanceClearSources(HNObject hSurveillance);

			#endregion

			#region Collection

			[DllImport(DllName)]
			private static extern int NSurveillanceAddSourceCollectionChanged(HNObject hSurveillance, HNCallback hCallback);

			[DllImport(DllName)]
			private static extern int NSurveillanceRemoveSourceCollectionChanged(HNObject hSurveillance, HNCallback hCallback);

			#endregion
			#endregion
		#region Constructors

			/// <summary>
			/// Internal, so the only instance per engine comes from NSurveillance's private
			/// constructor.
			/// </summary>
			internal SourceCollection(NSurveillance owner) :
				base(owner)
			{
			}

		#endregion

		 #region NObjectCollection

			/// <summary>
			/// Maps an owner object back to its Sources collection; the cast expects the owner to
			/// be an NSurveillance.
			/// </summary>
			protected override Func<NObject, object> GetObjectToCollection()
			{
				return (obj) => ((NSurveillance)obj).Sources;
			}

			protected override int GetNative(HNObject handle, int index, out HNObject hValue)
			{
				return NSurveillanceGetSource(handle, index, out hValue);
			}

			/// <summary>
			/// Bulk reads use the out-array form instead, as SupportsGetAllOut below signals.
			/// </summary>
			protected override int GetAllNative(HNObject handle, IntPtr arValues, int valuesLength)
			{
				throw new NotSupportedException();
			}

			/// <summary>
			/// Native code allocates the returned array and reports its count; the caller does not
			/// pass in a buffer.
			/// </summary>
			protected override int GetAllOutNative(HNObject handle, out IntPtr arhValues, out int valueCount)
			{
				return NSurveillanceGetSources(handle, out arhValues, out valueCount);
			}

			protected override bool SupportsGetAllOut
			{
				get { return true; }
			}

			protected override int SetNative(HNObject handle, int index, HNObject hValue)
			{
				throw new NotSupportedException();
			}

			protected override int AddNative(HNObject handle, HNObject hValue)
			{
				throw new NotSupportedException();
			}

			protected override bool SupportsAddWithOutIndex
			{
				get { return true; }
			}

			/// <summary>
			/// The native add reports the new item's index through the out parameter;
			/// SupportsAddWithOutIndex returning true marks this as the add path in place of
			/// AddNative.
			/// </summary>
			protected override int AddWithOutIndexNative(HNObject handle, HNObject hValue, out int index)
			{
				return NSurveillanceAddSource(handle, hValue, out index);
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
			/// The count comes from the engine on each call, not from a managed list.
			/// </summary>
			protected override int GetCountNative(HNObject handle, out int value)
			{
				return NSurveillanceGetSourceCount(handle, out value);
			}

			protected override int GetCapacityNative(HNObject handle, out int value)
			{
				throw new NotSupportedException();
			}

			protected override int SetCapacityNative(HNObject handle, int value)
			{
				throw new NotSupportedException();
			}

			/// <summary>
			/// Removal by index is the only removal besides ClearNative, since removal by value
			/// throws.
			/// </summary>
			protected override int RemoveAtNative(HNObject handle, int index)
			{
				return NSurveillanceRemoveSourceAt(handle, index);
			}

			protected override int RemoveRangeNative(HNObject handle, int index, int count)
			{
				throw new NotSupportedException();
			}

			protected override int ClearNative(HNObject handle)
			{
				return NSurveillanceClearSources(handle);
			}

			/// <summary>
			/// Returns true because the native library offers collection-changed registration,
			/// wired through the two methods below.
			/// </summary>
			protected override bool SupportsCollectionChanged
			{
				get { return true; }
			}

			protected override int AddCollectionChangedNative(HNObject hObject, HNCallback hCallback)
			{
				return NSurveillanceAddSourceCollectionChanged(hObject, hCallback);
			}

			protected override int RemoveCollectionChangedNative(HNObject hObject, HNCallback hCallback)
			{
				return NSurveillanceRemoveSourceCollectionChanged(hObject, hCallback);
			}

		 #endregion
		}

		#region Public methods
		/// <summary>
		/// Only template is checked for null here; templateId goes into an NStringWrapper that is
		/// disposed once the native add returns.
		/// </summary>
		public void AddTemplate(string templateId, Neurotec.IO.NBuffer template)
		{
			if (template == null) throw new ArgumentNullException("template");
			using (NStringWrapper tid = new NStringWrapper(templateId))
			{
				NResult.Check(NSurveillanceAddTemplateN(SafeHandle, tid.Handle, template.SafeHandle));
			}
		}

		/// <summary>
		/// The null check comes before the NBuffer is built, so a null array fails here with the
		/// parameter name "template"; the temporary buffer is disposed after the NBuffer overload
		/// returns.
		/// </summary>
		public void AddTemplate(string templateId, byte[] template)
		{
			if (template == null) throw new ArgumentNullException("template");
			using (Neurotec.IO.NBuffer tpl = new Neurotec.IO.NBuffer(template))
			{
				AddTemplate(templateId, tpl);
			}
		}
		/// <summary>
		/// The id is wrapped in a temporary native string for the single native call.
		/// </summary>
		public void RemoveTemplate(string templateId)
		{
			using (NStringWrapper tid = new NStringWrapper(templateId))
			{
				NResult.Check(NSurveillanceRemoveTemplateN(SafeHandle, tid.Handle));
			}
		}

		public void RemoveAllTemplates()
		{
			NResult.Check(NSurveillanceRemoveAllTemplates(SafeHandle));
		}

		/// <summary>
		/// Two-call pattern: with three stored templates, the first call returns 3, a StringArray
		/// of 3 slots is allocated, and the second call fills those 3 slots before they are copied
		/// into a managed string array.
		/// </summary>
		public string[] GetTemplateIds()
		{
			// The count is the value NResult.Check hands back from the sizing call made with a
			// zero pointer and length 0.
			int length = NResult.Check(NSurveillanceGetTemplateIdsN(SafeHandle, IntPtr.Zero, 0));
			using (StringArray arTemplateIds = new StringArray(length))
			{
				NResult.Check(NSurveillanceGetTemplateIdsN(SafeHandle, arTemplateIds.Ptr, length));
				return arTemplateIds.ToArray();
			}
		}

		/// <summary>
		/// Optimizes the models of the given modalities.
		/// </summary>
		/// <param name="modalities">Modalities whose data should be optimized</param>
		/// <param name="progressCallback">Progress callback.</param>
		/// <returns>Asynchronous operation expecting no result.</returns>
		public NAsyncOperation OptimizeModelsAsync(NSurveillanceModalityType modalities, NSurveillanceProgressCallback progressCallback = null)
		{
			// Unlike the static overload, the progress wrapper gets this instance as its target
			// and the native call gets the engine handle, with no explicit GPU arguments.
			using (var h = progressCallback != null ? NTypes.CreateCallback(NSurveillance.progressCallback, this, progressCallback) : new HNCallback(IntPtr.Zero))
			{
				HNObject phAsyncOperation;
				NResult.Check(NSurveillanceOptimizeModelsWithProgressAsync(SafeHandle, modalities, h, out phAsyncOperation));
				try
				{
					return NAsyncOperation<NSurveillance>.FromHandle(phAsyncOperation);
				}
				catch
				{
					phAsyncOperation.Dispose();
					throw;
				}
			}
		}
		#endregion
	}
}
