// Stand-in for the vendor's core assemblies: the managed object model over native objects (wrappers,
// the type map, named properties, owners, async operations). It calls libNCore's stand-in.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Neurotec.Interop;

namespace Neurotec
{
	/// <summary>Managed wrapper of one native object; it owns one reference through its handle.</summary>
	public class NObject : IDisposable
	{
		public delegate int GetObjectPlain(out HNObject hValue);
		protected delegate int GetObjectOf(HNObject hObject, out HNObject hValue);
		protected delegate int SetObjectOf(HNObject hObject, HNObject hValue);
		protected delegate int GetObjectsOf(HNObject hObject, out IntPtr arhValues, out int valueCount);
		protected delegate int GetStringOf(HNObject hObject, out HNString hValue);
		protected delegate int GetStringPlain(out HNString hValue);
		protected delegate int SetStringPlain(HNString hValue);
		protected delegate int PlainCallback(IntPtr hObject, IntPtr pParam);

		// Wrappers by native object, so that a cached lookup gives back the same wrapper.
		private static readonly Dictionary<IntPtr, WeakReference<NObject>> wrappers = new Dictionary<IntPtr, WeakReference<NObject>>();

		/// <summary>Trampoline for events with plain EventArgs handlers.</summary>
		protected static readonly PlainCallback callback = OnCallback;

		private static int OnCallback(IntPtr hObject, IntPtr pParam)
		{
			try
			{
				NTypes.CallbackParam param = (NTypes.CallbackParam)NTypes.GetObjectFromPointer(pParam);
				((EventHandler<EventArgs>)param.Delegate)(param.Target, EventArgs.Empty);
				return 0;
			}
			catch (Exception e)
			{
				return NResult.SetLastError(e);
			}
		}

		protected NObject(HNObject handle)
		{
			SafeHandle = handle;
			IntPtr key = handle.DangerousGetHandle();
			lock (wrappers)
			{
				NObject existing;
				if (!wrappers.TryGetValue(key, out WeakReference<NObject> w) || !w.TryGetTarget(out existing)) wrappers[key] = new WeakReference<NObject>(this);
			}
		}

		public HNObject SafeHandle { get; private set; }

		public NObject Owner { get { return GetObject<NObject>(NCore.NObjectGetOwner, true); } }

		public static HNObject ToHandle(NObject value) { return value == null ? new HNObject(IntPtr.Zero, false) : value.SafeHandle; }

		/// <summary>Wraps a handle by the class registered for the object's own native type; null for a zero handle.</summary>
		public static T FromHandle<T>(HNObject handle, bool ownsHandle = true) where T : NObject
		{
			return FromHandle<T>(handle, ownsHandle, true);
		}

		private static T FromHandle<T>(HNObject handle, bool ownsHandle, bool cache) where T : NObject
		{
			if (handle == null || handle.IsInvalid) return null;
			IntPtr key = handle.DangerousGetHandle();
			if (!ownsHandle)
			{
				NCore.NObjectRef(key);
				handle = new HNObject(key);
			}
			if (cache)
			{
				lock (wrappers)
				{
					NObject existing;
					if (wrappers.TryGetValue(key, out WeakReference<NObject> w) && w.TryGetTarget(out existing) && existing is T)
					{
						handle.Dispose();
						return (T)existing;
					}
				}
			}
			RuntimeHelpers.RunClassConstructor(typeof(T).TypeHandle);
			try
			{
				return (T)NTypeMap.Wrap(handle);
			}
			catch
			{
				handle.Dispose();
				throw;
			}
		}

		public static T GetObject<T>(GetObjectPlain getter, bool cache) where T : NObject
		{
			HNObject h;
			NResult.Check(getter(out h));
			return FromHandle<T>(h, true, cache);
		}

		protected T GetObject<T>(GetObjectOf getter, bool cache = true) where T : NObject
		{
			HNObject h;
			NResult.Check(getter(SafeHandle, out h));
			return FromHandle<T>(h, true, cache);
		}

		protected void SetObject<T>(SetObjectOf setter, T value) where T : NObject
		{
			NResult.Check(setter(SafeHandle, ToHandle(value)));
		}

		protected T[] GetObjects<T>(GetObjectsOf getter) where T : NObject
		{
			IntPtr arhValues;
			int count;
			NResult.Check(getter(SafeHandle, out arhValues, out count));
			using (NObjectArray<T> values = new NObjectArray<T>(arhValues, count, true, true)) return values.ToArray();
		}

		protected string GetString(GetStringOf getter)
		{
			HNString h;
			NResult.Check(getter(SafeHandle, out h));
			using (h) return h.ToString();
		}

		protected static string GetString(GetStringPlain getter)
		{
			HNString h;
			NResult.Check(getter(out h));
			using (h) return h.ToString();
		}

		protected static void SetString(SetStringPlain setter, string value)
		{
			using (NStringWrapper h = new NStringWrapper(value)) NResult.Check(setter(h.Handle));
		}

		protected T GetProperty<T>(string name)
		{
			Type type = typeof(T);
			if (type == typeof(string))
			{
				HNString h;
				NResult.Check(NCore.NObjectGetPropertyStringP(SafeHandle, name, out h));
				using (h) return (T)(object)h.ToString();
			}
			int kind;
			long value;
			double floatValue;
			NResult.Check(NCore.NObjectGetPropertyP(SafeHandle, name, out kind, out value, out floatValue));
			if (type.IsEnum) return (T)Enum.ToObject(type, value);
			if (type == typeof(bool)) return (T)(object)(value != 0);
			if (type == typeof(float) || type == typeof(double)) return (T)Convert.ChangeType(floatValue, type);
			return (T)Convert.ChangeType(value, type);
		}

		protected void SetProperty<T>(string name, T value)
		{
			object v = value;
			if (v is string || v == null)
			{
				using (NStringWrapper h = new NStringWrapper((string)v)) NResult.Check(NCore.NObjectSetPropertyStringP(SafeHandle, name, h));
			}
			else if (v is float || v is double)
			{
				NResult.Check(NCore.NObjectSetPropertyP(SafeHandle, name, 3, 0, Convert.ToDouble(v)));
			}
			else
			{
				NResult.Check(NCore.NObjectSetPropertyP(SafeHandle, name, v is bool ? 1 : 2, Convert.ToInt64(v), 0));
			}
		}

		public void Dispose()
		{
			lock (wrappers)
			{
				IntPtr key = SafeHandle.DangerousGetHandle();
				NObject existing;
				if (wrappers.TryGetValue(key, out WeakReference<NObject> w) && w.TryGetTarget(out existing) && existing == this) wrappers.Remove(key);
			}
			SafeHandle.Dispose();
		}
	}

	/// <summary>An object whose class can carry more named properties.</summary>
	public class NExpandableObject : NObject
	{
		protected NExpandableObject(HNObject handle) : base(handle) { }
	}

	/// <summary>A native type: its name.</summary>
	public sealed class NType : NObject
	{
		[DllImport(NCore.DllName)] private static extern int NTypeTypeOf(out HNObject hValue);

		static NType() { NTypeMap.Add(NTypeTypeOf, typeof(NType), h => new NType(h)); }

		private NType(HNObject handle) : base(handle) { }

		public string Name { get { return GetString(NCore.NTypeGetNameN); } }
	}

	/// <summary>A native module: its name and version.</summary>
	public sealed class NModule : NObject
	{
		[DllImport(NCore.DllName)] private static extern int NModuleTypeOf(out HNObject hValue);
		[DllImport(NCore.DllName)] private static extern int NModuleGetInfoN(HNObject h, out HNString hName, out int major, out int minor);

		static NModule() { NTypeMap.Add(NModuleTypeOf, typeof(NModule), h => new NModule(h)); }

		private NModule(HNObject handle) : base(handle)
		{
			HNString name;
			int major, minor;
			NResult.Check(NModuleGetInfoN(handle, out name, out major, out minor));
			using (name) Name = name.ToString();
			Version = new Version(major, minor);
		}

		public string Name { get; private set; }
		public Version Version { get; private set; }
	}

	/// <summary>Maps native types, by name, to managed classes and the factories that wrap their objects.</summary>
	public static class NTypeMap
	{
		private sealed class Entry
		{
			public NObject.GetObjectPlain TypeOf;
			public Type Type;
			public Func<HNObject, NObject> Factory;
		}

		private static readonly List<Entry> pending = new List<Entry>();
		private static readonly Dictionary<string, Entry> byName = new Dictionary<string, Entry>();

		public static void Add(NObject.GetObjectPlain typeOf, Type type)
		{
			Add(typeOf, type, (Func<HNObject, NObject>)null);
		}

		/// <summary>Registers a class and runs the static constructors of the classes it lists.</summary>
		public static void Add(NObject.GetObjectPlain typeOf, Type type, Func<HNObject, NObject> factory, params Type[] dependencies)
		{
			lock (pending) pending.Add(new Entry { TypeOf = typeOf, Type = type, Factory = factory });
			foreach (Type dependency in dependencies) RuntimeHelpers.RunClassConstructor(dependency.TypeHandle);
		}

		public static void Add(NObject.GetObjectPlain typeOf, Type type, Delegate callback)
		{
			Add(typeOf, type);
		}

		public static void AddDisposable(NObject.GetObjectPlain typeOf, Type type, Type nativeType)
		{
			Add(typeOf, type);
		}

		private static string NameOf(HNObject hType)
		{
			HNString name;
			NResult.Check(NCore.NTypeGetNameN(hType, out name));
			using (name) return name.ToString();
		}

		internal static NObject Wrap(HNObject handle)
		{
			lock (pending)
			{
				foreach (Entry e in pending)
				{
					HNObject hType;
					try { NResult.Check(e.TypeOf(out hType)); }
					catch (EntryPointNotFoundException) { continue; } // that part of the engine is not there
					using (hType) byName[NameOf(hType)] = e;
				}
				pending.Clear();
			}
			HNObject t;
			NResult.Check(NCore.NObjectGetType(handle, out t));
			string first = null;
			while (!t.IsInvalid)
			{
				string name = NameOf(t);
				first = first ?? name;
				Entry e;
				lock (pending) byName.TryGetValue(name, out e);
				if (e != null && e.Factory != null)
				{
					t.Dispose();
					return e.Factory(handle);
				}
				HNObject b;
				NResult.Check(NCore.NTypeGetBase(t, out b));
				t.Dispose();
				t = b;
			}
			throw new NotSupportedException("No managed class is registered for native type " + first);
		}
	}

	/// <summary>A native asynchronous operation; the stand-in finishes the work before handing it out.</summary>
	public class NAsyncOperation : NObject
	{
		[DllImport(NCore.DllName)] private static extern int NAsyncOperationTypeOf(out HNObject hValue);
		[DllImport(NCore.DllName)] private static extern int NAsyncOperationGetResult(HNObject h, out HNObject hValue);
		[DllImport(NCore.DllName)] private static extern int NAsyncOperationGetError(HNObject h, out HNObject hValue);

		static NAsyncOperation() { NTypeMap.Add(NAsyncOperationTypeOf, typeof(NAsyncOperation), h => new NAsyncOperation(h)); }

		protected NAsyncOperation(HNObject handle) : base(handle) { }

		public Exception Error
		{
			get
			{
				HNObject h;
				NResult.Check(NAsyncOperationGetError(SafeHandle, out h));
				using (h) return NError.Get(h);
			}
		}

		public void WaitForCompletion()
		{
			Exception error = Error;
			if (error != null) throw error;
		}

		protected T GetResult<T>() where T : NObject
		{
			WaitForCompletion();
			return GetObject<T>(NAsyncOperationGetResult);
		}
	}

	public sealed class NAsyncOperation<T> : NAsyncOperation where T : NObject
	{
		private NAsyncOperation(HNObject handle) : base(handle) { }

		public static NAsyncOperation<T> FromHandle(HNObject handle) { return handle.IsInvalid ? null : new NAsyncOperation<T>(handle); }

		public T Result { get { return GetResult<T>(); } }
	}
}
