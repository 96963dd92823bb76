// Stand-in for Il2CppInterop: every game object has a native pointer, weak GC handles answer a
// pointer while its object lives, and Il2CppSystem's Dictionary is the game's own map type.
using System.Collections.Concurrent;

namespace Il2CppInterop.Runtime.InteropTypes
{
    public abstract class Il2CppObjectBase
    {
        private static long _lastPointer = 0x1000;

        // The first object made at a pointer owns it; a wrapper made from that pointer does not.
        internal static readonly ConcurrentDictionary<nint, WeakReference> Objects = new();

        protected Il2CppObjectBase() : this(NewPointer()) { }

        protected Il2CppObjectBase(IntPtr pointer)
        {
            Pointer = pointer;
            Objects.TryAdd(pointer, new WeakReference(this));
        }

        public IntPtr Pointer { get; }

        internal static IntPtr NewPointer() => (IntPtr)Interlocked.Add(ref _lastPointer, 16);

        // The live object at a pointer, for wrappers that must see its state.
        internal static object? Owner(nint pointer) =>
            Objects.TryGetValue(pointer, out WeakReference? reference) ? reference.Target : null;
    }
}

namespace Il2CppInterop.Runtime
{
    using Il2CppInterop.Runtime.InteropTypes;

    public static class IL2CPP
    {
        private static long _lastHandle;
        private static readonly ConcurrentDictionary<nint, nint> Handles = new();

        public static IntPtr il2cpp_gchandle_new_weakref(IntPtr pointer, bool trackResurrection)
        {
            nint handle = (nint)Interlocked.Increment(ref _lastHandle);
            Handles[handle] = pointer;
            return handle;
        }

        // The pointer while its object lives, zero once it is collected or the handle freed.
        public static IntPtr il2cpp_gchandle_get_target(IntPtr handle) =>
            Handles.TryGetValue(handle, out nint pointer) && Il2CppObjectBase.Owner(pointer) != null ? pointer : IntPtr.Zero;

        public static void il2cpp_gchandle_free(IntPtr handle) => Handles.TryRemove(handle, out _);
    }
}

namespace Il2CppSystem.Collections.Generic
{
    public class Dictionary<TKey, TValue> : System.Collections.Generic.Dictionary<TKey, TValue> where TKey : notnull
    {
    }
}
