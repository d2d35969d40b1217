using System.Runtime.InteropServices;
using Neurotec.IO;
using Neurotec.Images;
using Neurotec.Interop;

namespace Neurotec.Surveillance.Encoding
{
	/// <summary>
	/// GPU accelerated JPEG encoder.
	/// </summary>
	public class NGpuJpegEncoder : NObject
	{
		#region Native Methods

		[DllImport("NSurveillance", EntryPoint = "NGpuJpegEncoderTypeOf")]
		private static extern int NGpuJpegEncoderTypeOf(out HNObject hType);

		[DllImport("NSurveillance", EntryPoint = "NGpuJpegEncoderCreate")]
		private static extern int NGpuJpegEncoderCreate(int gpuIndex, out HNObject phValue);

		[DllImport("NSurveillance", EntryPoint = "NGpuJpegEncoderEncode")]
		private static extern int NGpuJpegEncoderEncode(HNObject hEncoder, HNObject hImage, out HNObject phValue);

		[DllImport("NSurveillance", EntryPoint = "NGpuJpegEncoderScaleAndEncode")]
		private static extern int NGpuJpegEncoderScaleAndEncode(HNObject hEncoder, HNObject hImage, uint outputWidth, uint outputHeight, NScaleMethod scaleMethod, out HNObject phValue);

		[DllImport("NSurveillance", EntryPoint = "NScaleMethodTypeOf")]
		private static extern int NScaleMethodTypeOf(out HNObject hValue);

		#endregion

		static NGpuJpegEncoder()
		{
			NTypeMap.Add(NGpuJpegEncoderTypeOf, typeof(NGpuJpegEncoder), hObject => new NGpuJpegEncoder(hObject));
			NTypeMap.Add(NScaleMethodTypeOf, typeof(NScaleMethod));
		}

		public static NType NativeType
		{
			get
			{
				return GetObject<NType>(NGpuJpegEncoderTypeOf, true);
			}
		}

		/// <summary>
		/// Throws before any wrapper exists if native creation fails, so no half-built object is
		/// left.
		/// </summary>
		private static HNObject Create(int gpuIndex)
		{
			HNObject handle;
			NResult.Check(NGpuJpegEncoderCreate(gpuIndex, out handle));
			return handle;
		}

		/// <summary>
		/// Initializes new instance of encoder.
		/// </summary>
		/// <param name="gpuIndex">Zero based GPU index.</param>
		public NGpuJpegEncoder(int gpuIndex = 0)
			: this(Create(gpuIndex))
		{
		}

		private NGpuJpegEncoder(HNObject hObject)
			: base(hObject)
		{
		}

		/// <summary>
		/// Compression quality.
		/// </summary>
		public int CompressionQuality
		{
			get
			{
				return GetProperty<int>("CompressionQuality");
			}

			set
			{
				SetProperty<int>("CompressionQuality", value);
			}
		}

		/// <summary>
		/// GPU index.
		/// </summary>
		public int GpuIndex
		{
			get
			{
				return GetProperty<int>("GpuIndex");
			}
		}

		/// <summary>
		/// Encodes JPEG using specified image. Resulting buffer will have the same size as specified image.
		/// </summary>
		/// <returns>JPEG buffer.</returns>
		public NBuffer Encode(NImage image)
		{
			// If wrapping the returned buffer fails, the raw handle is disposed so the native
			// buffer does not leak.
			HNObject value;
			NResult.Check(NGpuJpegEncoderEncode(SafeHandle, NObject.ToHandle(image), out value));
			try
			{
				return FromHandle<NBuffer>(value);
			}
			catch
			{
				value.Dispose();
				throw;
			}
		}

		/// <summary>
		/// Scales and encodes JPEG using specified image. JPEG resulting buffer will have the size as specified as output width and height.
		/// </summary>
		public NBuffer ScaleAndEncode(NImage image, uint outputWidth, uint outputHeight, NScaleMethod scaleMethod = NScaleMethod.Lanczos)
		{
			HNObject value;
			// Width and height are unsigned, so negative sizes cannot be passed.
			NResult.Check(NGpuJpegEncoderScaleAndEncode(SafeHandle, NObject.ToHandle(image), outputWidth, outputHeight, scaleMethod, out value));
			try
			{
				return FromHandle<NBuffer>(value);
			}
			catch
			{
				value.Dispose();
				throw;
			}
		}
	}
}
