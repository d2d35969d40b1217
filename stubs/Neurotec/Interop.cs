// Stand-in for the vendor's core assemblies: handles, strings, callbacks, results and arrays handed
// over by native code. It calls the core library's stand-in, libNCore (stubs/native/core.cpp).
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace Neurotec.Interop
{
	internal static class NCore
	{
		public const string DllName = "NCore";
		[DllImport(DllName)] public static extern int NObjectRef(IntPtr h);
		[DllImport(DllName)] public static extern int NObjectUnref(IntPtr h);
		[DllImport(DllName)] public static extern void NFree(IntPtr p);
		[DllImport(DllName)] public static extern int NObjectGetType(HNObject h, out HNObject hType);
		[DllImport(DllName)] public static extern int NTypeGetNameN(HNObject hType, out HNString hValue);
		[DllImport(DllName)] public static extern int NTypeGetBase(HNObject hType, out HNObject hValue);
		[DllImport(DllName)] public static extern int NObjectGetOwner(HNObject h, out HNObject hValue);
		[DllImport(DllName)] public static extern int NObjectGetPropertyP(HNObject h, [MarshalAs(UnmanagedType.LPUTF8Str)] string name, out int kind, out long value, out double floatValue);
		[DllImport(DllName)] public static extern int NObjectSetPropertyP(HNObject h, [MarshalAs(UnmanagedType.LPUTF8Str)] string name, int kind, long value, double floatValue);
		[DllImport(DllName)] public static extern int NObjectGetPropertyStringP(HNObject h, [MarshalAs(UnmanagedType.LPUTF8Str)] string name, out HNString hValue);
		[DllImport(DllName)] public static extern int NObjectSetPropertyStringP(HNObject h, [MarshalAs(UnmanagedType.LPUTF8Str)] string name, HNString hValue);
		[DllImport(DllName)] public static extern int NStringCreate([MarshalAs(UnmanagedType.LPUTF8Str)] string value, out HNString hValue);
		[DllImport(DllName)] public static extern int NStringGetBuffer(HNString h, out IntPtr value);
		[DllImport(DllName)] public static extern int NCallbackCreate(IntPtr fn, IntPtr param, IntPtr freeFn, out HNCallback hValue);
		[DllImport(DllName)] public static extern int NErrorSetLast(int code, [MarshalAs(UnmanagedType.LPUTF8Str)] string message);
		[DllImport(DllName)] public static extern int NErrorGetLastMessageN(out HNString hValue);
		[DllImport(DllName)] public static extern int NErrorGetInfoN(HNObject h, out int code, out HNString hMessage);
	}

	/// <summary>A counted reference to a native object; releasing the handle drops the reference.</summary>
	public class HNObject : SafeHandle
	{
		public HNObject() : base(IntPtr.Zero, true) { }
		public HNObject(IntPtr handle, bool ownsHandle = true) : base(IntPtr.Zero, ownsHandle) { SetHandle(handle); }
		public override bool IsInvalid { get { return handle == IntPtr.Zero; } }
		protected override bool ReleaseHandle() { NCore.NObjectUnref(handle); return true; }
	}

	public sealed class HNString : HNObject
	{
		public HNString() { }
		public HNString(IntPtr handle, bool ownsHandle = true) : base(handle, ownsHandle) { }

		public override string ToString()
		{
			if (IsInvalid) return null;
			IntPtr value;
			NResult.Check(NCore.NStringGetBuffer(this, out value));
			return Marshal.PtrToStringUTF8(value);
		}
	}

	public sealed class HNCallback : HNObject
	{
		public HNCallback() { }
		public HNCallback(IntPtr handle, bool ownsHandle = true) : base(handle, ownsHandle) { }
	}

	/// <summary>A native string made from a managed one for the length of a call.</summary>
	public sealed class NStringWrapper : IDisposable
	{
		public NStringWrapper(string value)
		{
			HNString handle;
			NResult.Check(NCore.NStringCreate(value, out handle));
			Handle = handle;
		}

		public HNString Handle { get; private set; }
		public static implicit operator HNString(NStringWrapper wrapper) { return wrapper.Handle; }
		public void Dispose() { Handle.Dispose(); }
	}

	/// <summary>A native name and value string pair, as native arrays hand them over.</summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct NNameStringPair_
	{
		public IntPtr hName;
		public IntPtr hValue;

		[DllImport(NCore.DllName)]
		private static extern int NNameStringPairDispose(ref NNameStringPair_ value);

		public static KeyValuePair<string, string> ToStruct(ref NNameStringPair_ value)
		{
			return new KeyValuePair<string, string>(new HNString(value.hName, false).ToString(), new HNString(value.hValue, false).ToString());
		}

		public static void Dispose(ref NNameStringPair_ value) { NResult.Check(NNameStringPairDispose(ref value)); }
	}

	public static class NTypes
	{
		public delegate T NativeStructToStruct<T, TNative>(ref TNative value);
		public delegate void DisposeNativeStruct<TNative>(ref TNative value);
		private delegate void FreeParamCallback(IntPtr param);

		/// <summary>What native code hands back to a callback: the managed target and handler.</summary>
		public sealed class CallbackParam
		{
			internal CallbackParam(object key, NObject target, Delegate handler) { Key = key; Target = target; Delegate = handler; }
			internal object Key;
			internal int Count;
			internal GCHandle Handle;
			public NObject Target { get; private set; }
			public Delegate Delegate { get; private set; }
			public T GetTarget<T>(IntPtr hSender) where T : NObject { return (T)Target; }
		}

		// One parameter per trampoline, target and handler, so callbacks made from them compare equal natively.
		private static readonly Dictionary<object, CallbackParam> callbackParams = new Dictionary<object, CallbackParam>();
		private static readonly FreeParamCallback freeParam = FreeParam;

		private static void FreeParam(IntPtr param)
		{
			lock (callbackParams)
			{
				CallbackParam p = (CallbackParam)GCHandle.FromIntPtr(param).Target;
				if (--p.Count > 0) return;
				callbackParams.Remove(p.Key);
				p.Handle.Free();
			}
		}

		public static HNCallback CreateCallback(Delegate callback, NObject target, Delegate handler)
		{
			var key = (callback, target, handler);
			IntPtr param;
			lock (callbackParams)
			{
				CallbackParam p;
				if (!callbackParams.TryGetValue(key, out p))
				{
					p = new CallbackParam(key, target, handler);
					p.Handle = GCHandle.Alloc(p);
					callbackParams.Add(key, p);
				}
				p.Count++;
				param = GCHandle.ToIntPtr(p.Handle);
			}
			HNCallback h;
			int result = NCore.NCallbackCreate(Marshal.GetFunctionPointerForDelegate(callback), param, Marshal.GetFunctionPointerForDelegate(freeParam), out h);
			if (result < 0) FreeParam(param);
			NResult.Check(result);
			return h;
		}

		public static object GetObjectFromPointer(IntPtr ptr) { return GCHandle.FromIntPtr(ptr).Target; }

		internal static void Free(IntPtr array) { if (array != IntPtr.Zero) NCore.NFree(array); }

		internal static IntPtr HandleAt(IntPtr array, int index) { return Marshal.ReadIntPtr(array, index * IntPtr.Size); }

		internal static TNative StructAt<TNative>(IntPtr array, int index) where TNative : struct
		{
			return Marshal.PtrToStructure<TNative>(array + index * Marshal.SizeOf<TNative>());
		}

		public static void FreeStringArray(IntPtr arhValues, int count)
		{
			for (int i = 0; i < count; i++) NCore.NObjectUnref(HandleAt(arhValues, i));
			Free(arhValues);
		}

		public static void DisposeArray<TNative>(DisposeNativeStruct<TNative> dispose, IntPtr arValues, int count) where TNative : struct
		{
			for (int i = 0; i < count; i++)
			{
				TNative value = StructAt<TNative>(arValues, i);
				dispose(ref value);
			}
			Free(arValues);
		}
	}

	/// <summary>Native string handles in an array that native code allocated, or one made here to be filled.</summary>
	public sealed class StringArray : IDisposable
	{
		private readonly int count;
		private readonly bool ownsHandles, ownsArray, allocatedHere;

		public StringArray(IntPtr arhValues, int count, bool ownsHandles, bool ownsArray)
		{
			Ptr = arhValues;
			this.count = count;
			this.ownsHandles = ownsHandles;
			this.ownsArray = ownsArray;
		}

		public StringArray(int length)
		{
			Ptr = Marshal.AllocHGlobal(Math.Max(1, length) * IntPtr.Size);
			for (int i = 0; i < length; i++) Marshal.WriteIntPtr(Ptr, i * IntPtr.Size, IntPtr.Zero);
			count = length;
			ownsHandles = ownsArray = allocatedHere = true;
		}

		public IntPtr Ptr { get; private set; }

		public string[] ToArray()
		{
			string[] values = new string[count];
			for (int i = 0; i < count; i++) values[i] = new HNString(NTypes.HandleAt(Ptr, i), false).ToString();
			return values;
		}

		public void Dispose()
		{
			if (Ptr == IntPtr.Zero) return;
			if (ownsHandles)
				for (int i = 0; i < count; i++) NCore.NObjectUnref(NTypes.HandleAt(Ptr, i));
			if (allocatedHere) Marshal.FreeHGlobal(Ptr);
			else if (ownsArray) NTypes.Free(Ptr);
			Ptr = IntPtr.Zero;
		}
	}

	/// <summary>Native object handles in an array that native code allocated.</summary>
	public sealed class NObjectArray<T> : IDisposable where T : NObject
	{
		private IntPtr ptr;
		private readonly int count;
		private bool ownsHandles;
		private readonly bool ownsArray;

		public NObjectArray(IntPtr arhValues, int count, bool ownsHandles, bool ownsArray)
		{
			ptr = arhValues;
			this.count = count;
			this.ownsHandles = ownsHandles;
			this.ownsArray = ownsArray;
		}

		/// <summary>Wraps every handle; owned handles pass to the wrappers, others get a reference of their own.</summary>
		public T[] ToArray()
		{
			T[] values = new T[count];
			for (int i = 0; i < count; i++) values[i] = NObject.FromHandle<T>(new HNObject(NTypes.HandleAt(ptr, i), ownsHandles), ownsHandles);
			ownsHandles = false;
			return values;
		}

		public void Dispose()
		{
			if (ownsHandles) NTypes.FreeStringArray(ptr, count);
			else if (ownsArray) NTypes.Free(ptr);
			ptr = IntPtr.Zero;
		}
	}

	/// <summary>Native structs in an array that native code allocated, converted to managed values.</summary>
	public sealed class DisposableValueTypeArray<T, TNative> : IDisposable where TNative : struct
	{
		private readonly NTypes.NativeStructToStruct<T, TNative> toStruct;
		private readonly NTypes.DisposeNativeStruct<TNative> dispose;
		private IntPtr ptr;
		private readonly int count;
		private readonly bool ownsArray;

		public DisposableValueTypeArray(NTypes.NativeStructToStruct<T, TNative> toStruct, NTypes.DisposeNativeStruct<TNative> dispose, IntPtr arValues, int count, bool ownsArray)
		{
			this.toStruct = toStruct;
			this.dispose = dispose;
			ptr = arValues;
			this.count = count;
			this.ownsArray = ownsArray;
		}

		public T[] ToArray()
		{
			T[] values = new T[count];
			for (int i = 0; i < count; i++)
			{
				TNative value = NTypes.StructAt<TNative>(ptr, i);
				values[i] = toStruct(ref value);
			}
			return values;
		}

		public void Dispose()
		{
			if (ownsArray) NTypes.DisposeArray(dispose, ptr, count);
			ptr = IntPtr.Zero;
		}
	}
}

namespace Neurotec
{
	using Neurotec.Interop;

	public static class NResult
	{
		/// <summary>Throws the exception that a negative code and the native last error describe; returns the code otherwise.</summary>
		public static int Check(int result)
		{
			if (result >= 0) return result;
			HNString message;
			NCore.NErrorGetLastMessageN(out message);
			using (message) throw NError.Create(result, message.ToString());
		}

		/// <summary>Keeps the exception's message as the native last error; returns the error code.</summary>
		public static int SetLastError(Exception exception)
		{
			return NCore.NErrorSetLast(-1, exception.Message);
		}
	}

	public static class NError
	{
		internal static Exception Create(int code, string message)
		{
			switch (code)
			{
				case -2: case -3: return new ArgumentException(message);
				case -4: return new ArgumentOutOfRangeException(null, message);
				case -5: return new InvalidOperationException(message);
				case -6: return new NotSupportedException(message);
				case -7: return new IOException(message);
				default: return new Exception(message);
			}
		}

		/// <summary>The exception that a native error object describes, or null for no error.</summary>
		public static Exception Get(HNObject hError)
		{
			if (hError == null || hError.IsInvalid) return null;
			int code;
			HNString message;
			NResult.Check(NCore.NErrorGetInfoN(hError, out code, out message));
			using (message) return Create(code, message.ToString());
		}
	}
}
