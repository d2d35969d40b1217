// Stand-in for the vendor's core assemblies: buffers, PPM images, media readers and samples, the
// device manager with a camera read from a file, and the biometric value objects. It calls libNCore's
// stand-in.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using Neurotec.Images;
using Neurotec.Interop;
using Neurotec.IO;

namespace Neurotec.IO
{
	public sealed class NBuffer : NObject
	{
		[DllImport("NCore")] private static extern int NBufferTypeOf(out HNObject hValue);
		[DllImport("NCore")] private static extern int NBufferCreateFromData(byte[] data, int size, out HNObject hValue);
		[DllImport("NCore")] private static extern int NBufferGetData(HNObject h, out IntPtr data, out int size);

		static NBuffer() { NTypeMap.Add(NBufferTypeOf, typeof(NBuffer), h => new NBuffer(h)); }

		private NBuffer(HNObject handle) : base(handle) { }

		public NBuffer(byte[] data) : this(Create(data)) { }

		private static HNObject Create(byte[] data)
		{
			HNObject h;
			NResult.Check(NBufferCreateFromData(data, data.Length, out h));
			return h;
		}

		public byte[] ToArray()
		{
			IntPtr data;
			int size;
			NResult.Check(NBufferGetData(SafeHandle, out data, out size));
			byte[] bytes = new byte[size];
			Marshal.Copy(data, bytes, 0, size);
			return bytes;
		}
	}
}

namespace Neurotec.Images
{
	/// <summary>An RGB image; files are binary PPM (P6).</summary>
	public sealed class NImage : NObject
	{
		[DllImport("NCore")] private static extern int NImageTypeOf(out HNObject hValue);
		[DllImport("NCore")] private static extern int NImageCreateFromFileP([MarshalAs(UnmanagedType.LPUTF8Str)] string fileName, out HNObject hValue);
		[DllImport("NCore")] private static extern int NImageGetSize(HNObject h, out int width, out int height);

		static NImage() { NTypeMap.Add(NImageTypeOf, typeof(NImage), h => new NImage(h)); }

		private NImage(HNObject handle) : base(handle)
		{
			int width, height;
			NResult.Check(NImageGetSize(handle, out width, out height));
			Width = width;
			Height = height;
		}

		/// <summary>
		/// Only binary PPM is read here, whereas the SDK's NImage.FromFile also reads common
		/// formats such as BMP, JPEG and PNG.
		/// </summary>
		public static NImage FromFile(string fileName)
		{
			HNObject h;
			NResult.Check(NImageCreateFromFileP(fileName, out h));
			return FromHandle<NImage>(h);
		}

		public int Width { get; private set; }
		public int Height { get; private set; }
	}
}

namespace Neurotec.Media
{
	public enum NMediaState
	{
		Stopped = 0,
		Paused = 1,
		Running = 2
	}

	/// <summary>Reads a PPM video: several P6 images one after another, 25 frames a second.</summary>
	public sealed class NMediaReader : NObject
	{
		[DllImport("NCore")] private static extern int NMediaReaderTypeOf(out HNObject hValue);
		[DllImport("NCore")] private static extern int NMediaReaderCreateP([MarshalAs(UnmanagedType.LPUTF8Str)] string fileName, out HNObject hValue);

		static NMediaReader() { NTypeMap.Add(NMediaReaderTypeOf, typeof(NMediaReader), h => new NMediaReader(h)); }

		private NMediaReader(HNObject handle) : base(handle) { }

		public NMediaReader(string fileName) : this(Create(fileName)) { }

		private static HNObject Create(string fileName)
		{
			HNObject h;
			NResult.Check(NMediaReaderCreateP(fileName, out h));
			return h;
		}
	}

	public sealed class NMediaFormat : NObject
	{
		[DllImport("NCore")] private static extern int NMediaFormatTypeOf(out HNObject hValue);
		[DllImport("NCore")] private static extern int NMediaFormatGetSize(HNObject h, out int width, out int height);

		static NMediaFormat() { NTypeMap.Add(NMediaFormatTypeOf, typeof(NMediaFormat), h => new NMediaFormat(h)); }

		private NMediaFormat(HNObject handle) : base(handle)
		{
			int width, height;
			NResult.Check(NMediaFormatGetSize(handle, out width, out height));
			Width = width;
			Height = height;
		}

		public int Width { get; private set; }
		public int Height { get; private set; }
	}

	public sealed class NVideoSample : NObject
	{
		[DllImport("NCore")] private static extern int NVideoSampleTypeOf(out HNObject hValue);
		[DllImport("NCore")] private static extern int NVideoSampleGetImage(HNObject h, out HNObject hValue);

		static NVideoSample() { NTypeMap.Add(NVideoSampleTypeOf, typeof(NVideoSample), h => new NVideoSample(h)); }

		private NVideoSample(HNObject handle) : base(handle) { }

		public NImage Image { get { return GetObject<NImage>(NVideoSampleGetImage); } }
	}
}

namespace Neurotec.Devices
{
	/// <summary>A camera; the stand-in's plays the PPM video that NSURVEILLANCE_CAMERA names.</summary>
	public sealed class NCamera : NObject
	{
		[DllImport("NCore")] private static extern int NCameraTypeOf(out HNObject hValue);
		[DllImport("NCore")] private static extern int NDeviceGetDisplayNameN(HNObject h, out HNString hValue);

		static NCamera() { NTypeMap.Add(NCameraTypeOf, typeof(NCamera), h => new NCamera(h)); }

		private NCamera(HNObject handle) : base(handle) { }

		public string DisplayName { get { return GetString(NDeviceGetDisplayNameN); } }
	}

	/// <summary>
	/// The constructor is private and Devices lists only cameras, unlike the SDK's NDeviceManager,
	/// which can be created directly and can also list devices of other kinds.
	/// </summary>
	public sealed class NDeviceManager : NObject
	{
		[DllImport("NCore")] private static extern int NDeviceManagerTypeOf(out HNObject hValue);
		[DllImport("NCore")] private static extern int NDeviceManagerGetDevices(HNObject h, out IntPtr arhValues, out int count);

		static NDeviceManager() { NTypeMap.Add(NDeviceManagerTypeOf, typeof(NDeviceManager), h => new NDeviceManager(h), typeof(NCamera)); }

		private NDeviceManager(HNObject handle) : base(handle) { }

		public IReadOnlyList<NCamera> Devices { get { return GetObjects<NCamera>(NDeviceManagerGetDevices); } }
	}
}

namespace Neurotec.Biometrics
{
	/// <summary>Named only as a related type; the stand-in has no biometric engine.</summary>
	public sealed class NBiometricEngine
	{
		private NBiometricEngine() { }
	}

	public enum NTemplateSize
	{
		Small = 64,
		Medium = 96,
		Large = 128
	}

	public enum NGender
	{
		Unspecified = 0,
		Male = 1,
		Female = 2,
		Unknown = 3
	}

	public sealed class NMatchingDetails : NObject
	{
		[DllImport("NCore")] private static extern int NMatchingDetailsTypeOf(out HNObject hValue);
		[DllImport("NCore")] private static extern int NMatchingDetailsGetScore(HNObject h, out int value);

		static NMatchingDetails() { NTypeMap.Add(NMatchingDetailsTypeOf, typeof(NMatchingDetails), h => new NMatchingDetails(h)); }

		private NMatchingDetails(HNObject handle) : base(handle) { }

		public int Score
		{
			get
			{
				int value;
				NResult.Check(NMatchingDetailsGetScore(SafeHandle, out value));
				return value;
			}
		}
	}

	public sealed class NFace : NObject
	{
		[DllImport("NCore")] private static extern int NFaceTypeOf(out HNObject hValue);
		[DllImport("NCore")] private static extern int NFaceGetImage(HNObject h, out HNObject hValue);

		static NFace() { NTypeMap.Add(NFaceTypeOf, typeof(NFace), h => new NFace(h)); }

		private NFace(HNObject handle) : base(handle) { }

		public NImage Image { get { return GetObject<NImage>(NFaceGetImage); } }
	}

	public sealed class NLAttributes : NObject
	{
		[DllImport("NCore")] private static extern int NLAttributesTypeOf(out HNObject hValue);
		[DllImport("NCore")] private static extern int NLAttributesGetBoundingRect(HNObject h, out Rectangle value);

		static NLAttributes() { NTypeMap.Add(NLAttributesTypeOf, typeof(NLAttributes), h => new NLAttributes(h)); }

		private NLAttributes(HNObject handle) : base(handle) { }

		public Rectangle BoundingRect
		{
			get
			{
				Rectangle value;
				NResult.Check(NLAttributesGetBoundingRect(SafeHandle, out value));
				return value;
			}
		}
	}

	public sealed class NLTemplate : NObject
	{
		[DllImport("NCore")] private static extern int NLTemplateTypeOf(out HNObject hValue);
		[DllImport("NCore")] private static extern int NLTemplateSave(HNObject h, out HNObject hValue);

		static NLTemplate() { NTypeMap.Add(NLTemplateTypeOf, typeof(NLTemplate), h => new NLTemplate(h)); }

		private NLTemplate(HNObject handle) : base(handle) { }

		public NBuffer Save() { return GetObject<NBuffer>(NLTemplateSave, false); }
	}
}
