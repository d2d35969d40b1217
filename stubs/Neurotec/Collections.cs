// Stand-in for the vendor's core assemblies: list views over native collections, read through the
// native calls that each subclass names.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using Neurotec.Collections.Specialized;
using Neurotec.Interop;

namespace Neurotec.Collections.Specialized
{
	/// <summary>What native code calls when a collection changes: action 0 add, 1 remove, 4 reset.</summary>
	public delegate int NCollectionChangedCallback(IntPtr hObject, int action, int index, IntPtr hItem, IntPtr pParam);
}

namespace Neurotec.Collections.ObjectModel
{
	/// <summary>Read-only list of native objects that belong to an owner.</summary>
	public abstract class NObjectReadOnlyCollection<T> : IReadOnlyList<T> where T : NObject
	{
		private static readonly NCollectionChangedCallback changedCallback = OnChanged;
		private NotifyCollectionChangedEventHandler changed;

		protected NObjectReadOnlyCollection(NObject owner) { Owner = owner; }

		protected NObject Owner { get; private set; }

		protected abstract int GetCountNative(HNObject handle, out int value);
		protected abstract int GetNative(HNObject handle, int index, out HNObject hValue);
		protected abstract int GetAllNative(HNObject handle, IntPtr arhValues, int valuesLength);
		protected abstract int GetAllOutNative(HNObject handle, out IntPtr arhValues, out int valueCount);
		protected abstract int AddCollectionChangedNative(HNObject hObject, HNCallback hCallback);
		protected abstract int RemoveCollectionChangedNative(HNObject hObject, HNCallback hCallback);
		protected abstract Func<NObject, object> GetObjectToCollection();
		protected virtual bool SupportsGetAllOut { get { return false; } }
		protected virtual bool SupportsCollectionChanged { get { return false; } }

		public int Count
		{
			get
			{
				int value;
				NResult.Check(GetCountNative(Owner.SafeHandle, out value));
				return value;
			}
		}

		public T this[int index]
		{
			get
			{
				HNObject h;
				NResult.Check(GetNative(Owner.SafeHandle, index, out h));
				return NObject.FromHandle<T>(h);
			}
		}

		public T[] ToArray()
		{
			if (!SupportsGetAllOut)
			{
				T[] items = new T[Count];
				for (int i = 0; i < items.Length; i++) items[i] = this[i];
				return items;
			}
			IntPtr arhValues;
			int count;
			NResult.Check(GetAllOutNative(Owner.SafeHandle, out arhValues, out count));
			using (NObjectArray<T> values = new NObjectArray<T>(arhValues, count, true, true)) return values.ToArray();
		}

		public IEnumerator<T> GetEnumerator() { return ((IEnumerable<T>)ToArray()).GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

		public event NotifyCollectionChangedEventHandler CollectionChanged
		{
			add
			{
				if (!SupportsCollectionChanged) throw new NotSupportedException();
				lock (this)
				{
					if (changed == null) ChangeNative(AddCollectionChangedNative);
					changed += value;
				}
			}
			remove
			{
				lock (this)
				{
					changed -= value;
					if (changed == null && SupportsCollectionChanged) ChangeNative(RemoveCollectionChangedNative);
				}
			}
		}

		private void ChangeNative(Func<HNObject, HNCallback, int> change)
		{
			using (HNCallback h = NTypes.CreateCallback(changedCallback, Owner, (Action<int, int, IntPtr>)Raise)) NResult.Check(change(Owner.SafeHandle, h));
		}

		private void Raise(int action, int index, IntPtr hItem)
		{
			NotifyCollectionChangedEventArgs e = action == 4
				? new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset)
				: new NotifyCollectionChangedEventArgs((NotifyCollectionChangedAction)action, NObject.FromHandle<T>(new HNObject(hItem, false), false), index);
			NotifyCollectionChangedEventHandler handler = changed;
			if (handler != null) handler(this, e);
		}

		private static int OnChanged(IntPtr hObject, int action, int index, IntPtr hItem, IntPtr pParam)
		{
			try
			{
				((Action<int, int, IntPtr>)((NTypes.CallbackParam)NTypes.GetObjectFromPointer(pParam)).Delegate)(action, index, hItem);
				return 0;
			}
			catch (Exception e)
			{
				return NResult.SetLastError(e);
			}
		}
	}

	/// <summary>List of native objects that belong to an owner, changed through native calls.</summary>
	public abstract class NObjectCollection<T> : NObjectReadOnlyCollection<T>, IList<T> where T : NObject
	{
		protected NObjectCollection(NObject owner) : base(owner) { }

		protected abstract int SetNative(HNObject handle, int index, HNObject hValue);
		protected abstract int AddNative(HNObject handle, HNObject hValue);
		protected abstract int AddWithOutIndexNative(HNObject handle, HNObject hValue, out int index);
		protected abstract int InsertNative(HNObject handle, int index, HNObject hValue);
		protected abstract int RemoveWithOutIndexNative(HNObject handle, HNObject hValue, out int index);
		protected abstract int GetCapacityNative(HNObject handle, out int value);
		protected abstract int SetCapacityNative(HNObject handle, int value);
		protected abstract int RemoveAtNative(HNObject handle, int index);
		protected abstract int RemoveRangeNative(HNObject handle, int index, int count);
		protected abstract int ClearNative(HNObject handle);
		protected virtual bool SupportsAddWithOutIndex { get { return false; } }

		public new T this[int index]
		{
			get { return base[index]; }
			set { NResult.Check(SetNative(Owner.SafeHandle, index, NObject.ToHandle(value))); }
		}

		public bool IsReadOnly { get { return false; } }

		public int Add(T item)
		{
			int index;
			if (SupportsAddWithOutIndex) NResult.Check(AddWithOutIndexNative(Owner.SafeHandle, NObject.ToHandle(item), out index));
			else
			{
				NResult.Check(AddNative(Owner.SafeHandle, NObject.ToHandle(item)));
				index = Count - 1;
			}
			return index;
		}

		void ICollection<T>.Add(T item) { Add(item); }
		public void Insert(int index, T item) { NResult.Check(InsertNative(Owner.SafeHandle, index, NObject.ToHandle(item))); }
		public void RemoveAt(int index) { NResult.Check(RemoveAtNative(Owner.SafeHandle, index)); }
		public void Clear() { NResult.Check(ClearNative(Owner.SafeHandle)); }

		public int IndexOf(T item)
		{
			IntPtr h = NObject.ToHandle(item).DangerousGetHandle();
			T[] items = ToArray();
			return Array.FindIndex(items, i => i.SafeHandle.DangerousGetHandle() == h);
		}

		public bool Contains(T item) { return IndexOf(item) >= 0; }

		public bool Remove(T item)
		{
			int index = IndexOf(item);
			if (index >= 0) RemoveAt(index);
			return index >= 0;
		}

		public void CopyTo(T[] array, int arrayIndex) { ToArray().CopyTo(array, arrayIndex); }
	}

	/// <summary>List of native values that belong to an owner.</summary>
	public abstract class StructCollection<T> : IList<T> where T : struct
	{
		protected StructCollection(NObject owner) { Owner = owner; }

		protected NObject Owner { get; private set; }

		protected abstract int GetCountNative(HNObject handle, out int value);
		protected abstract int GetNative(HNObject handle, int index, out T value);
		protected abstract int GetAllNative(HNObject handle, IntPtr arValues, int valuesLength);
		protected abstract int GetAllOutNative(HNObject handle, out IntPtr arValues, out int valueCount);
		protected abstract int SetNative(HNObject handle, int index, ref T value);
		protected abstract int AddNative(HNObject handle, ref T value);
		protected abstract int AddWithOutIndexNative(HNObject handle, ref T value, out int index);
		protected abstract int InsertNative(HNObject handle, int index, ref T value);
		protected abstract int RemoveWithOutIndexNative(HNObject handle, ref T value, out int index);
		protected abstract int GetCapacityNative(HNObject handle, out int value);
		protected abstract int SetCapacityNative(HNObject handle, int value);
		protected abstract int RemoveAtNative(HNObject handle, int index);
		protected abstract int RemoveRangeNative(HNObject handle, int index, int count);
		protected abstract int ClearNative(HNObject handle);
		protected abstract int AddCollectionChangedNative(HNObject hObject, HNCallback hCallback);
		protected abstract int RemoveCollectionChangedNative(HNObject hObject, HNCallback hCallback);
		protected abstract Func<NObject, object> GetObjectToCollection();
		protected virtual bool SupportsGetAllOut { get { return false; } }
		protected virtual bool SupportsAddWithOutIndex { get { return false; } }

		public int Count
		{
			get
			{
				int value;
				NResult.Check(GetCountNative(Owner.SafeHandle, out value));
				return value;
			}
		}

		public T this[int index]
		{
			get
			{
				T value;
				NResult.Check(GetNative(Owner.SafeHandle, index, out value));
				return value;
			}
			set { NResult.Check(SetNative(Owner.SafeHandle, index, ref value)); }
		}

		public bool IsReadOnly { get { return false; } }

		public T[] ToArray()
		{
			if (!SupportsGetAllOut)
			{
				T[] items = new T[Count];
				for (int i = 0; i < items.Length; i++) items[i] = this[i];
				return items;
			}
			IntPtr arValues;
			int count;
			NResult.Check(GetAllOutNative(Owner.SafeHandle, out arValues, out count));
			T[] values = new T[count];
			for (int i = 0; i < count; i++) values[i] = NTypes.StructAt<T>(arValues, i);
			NTypes.Free(arValues);
			return values;
		}

		public int Add(T item)
		{
			int index;
			if (SupportsAddWithOutIndex) NResult.Check(AddWithOutIndexNative(Owner.SafeHandle, ref item, out index));
			else
			{
				NResult.Check(AddNative(Owner.SafeHandle, ref item));
				index = Count - 1;
			}
			return index;
		}

		void ICollection<T>.Add(T item) { Add(item); }
		public void Insert(int index, T item) { NResult.Check(InsertNative(Owner.SafeHandle, index, ref item)); }
		public void RemoveAt(int index) { NResult.Check(RemoveAtNative(Owner.SafeHandle, index)); }
		public void Clear() { NResult.Check(ClearNative(Owner.SafeHandle)); }
		public int IndexOf(T item) { return Array.IndexOf(ToArray(), item); }
		public bool Contains(T item) { return IndexOf(item) >= 0; }

		public bool Remove(T item)
		{
			int index = IndexOf(item);
			if (index >= 0) RemoveAt(index);
			return index >= 0;
		}

		public void CopyTo(T[] array, int arrayIndex) { ToArray().CopyTo(array, arrayIndex); }
		public IEnumerator<T> GetEnumerator() { return ((IEnumerable<T>)ToArray()).GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}

	/// <summary>Read-only list of native structs that own native parts, converted to managed values.</summary>
	public abstract class DisposableStructReadOnlyCollection<T, TNative> : IReadOnlyList<T> where TNative : struct
	{
		protected DisposableStructReadOnlyCollection(NObject owner) { Owner = owner; }

		protected NObject Owner { get; private set; }

		protected abstract int GetCountNative(HNObject handle, out int value);
		protected abstract int GetNative(HNObject handle, int index, out TNative value);
		protected abstract int GetAllNative(HNObject handle, IntPtr arValues, int valuesLength);
		protected abstract int GetAllOutNative(HNObject handle, out IntPtr arValues, out int valueCount);
		protected abstract NTypes.NativeStructToStruct<T, TNative> GetToStruct();
		protected abstract NTypes.DisposeNativeStruct<TNative> GetDispose();
		protected abstract int AddCollectionChangedNative(HNObject hObject, HNCallback hCallback);
		protected abstract int RemoveCollectionChangedNative(HNObject hObject, HNCallback hCallback);
		protected abstract Func<NObject, object> GetObjectToCollection();
		protected virtual bool SupportsGetAllOut { get { return false; } }

		public int Count
		{
			get
			{
				int value;
				NResult.Check(GetCountNative(Owner.SafeHandle, out value));
				return value;
			}
		}

		public T this[int index]
		{
			get
			{
				TNative value;
				NResult.Check(GetNative(Owner.SafeHandle, index, out value));
				try
				{
					return GetToStruct()(ref value);
				}
				finally
				{
					GetDispose()(ref value);
				}
			}
		}

		public T[] ToArray()
		{
			if (!SupportsGetAllOut)
			{
				T[] items = new T[Count];
				for (int i = 0; i < items.Length; i++) items[i] = this[i];
				return items;
			}
			IntPtr arValues;
			int count;
			NResult.Check(GetAllOutNative(Owner.SafeHandle, out arValues, out count));
			using (var values = new DisposableValueTypeArray<T, TNative>(GetToStruct(), GetDispose(), arValues, count, true)) return values.ToArray();
		}

		public IEnumerator<T> GetEnumerator() { return ((IEnumerable<T>)ToArray()).GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}
}
