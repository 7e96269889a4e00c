/*
 * Declares cdecl delegate signatures for native entry points and holds one static field of each
 * signature, so managed code calls native code through these fields. Handles and addresses cross
 * the boundary as nint. Strings are converted to null-terminated UTF-8, or UTF-16 for the WString
 * setter. Bool results marked U1 are read as a single byte. Each field is null until something
 * assigns it, and calling a field that is still null throws NullReferenceException.
 */
using Luke;
using Luke.Utils;
using System;
using System.Runtime.InteropServices;

namespace Mark
{
    /// <summary>
    /// The class passes itself as the type argument of its generic base, so that base can name this
    /// derived type. The class holds only nested delegate types and static fields, so every member
    /// is reached through the type and no instance is needed.
    /// </summary>
    internal class NativeStubs : NativeStubs<NativeStubs>
    {
        /// <summary>
        /// UnmanagedFunctionPointer with Cdecl applies when a native function pointer is wrapped as
        /// one of these delegates. The caller then cleans the stack, so the native function must
        /// also use cdecl or the stack is left unbalanced after each call.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate nint Fn_Dynamic_GetData(nint entity);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate nint Fn_Dynamic_GetType(nint entity);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate nint Fn_Editor_BeginShaderGraphLive(nint item, int width, int height);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate nint Fn_Editor_BeginThumbnailRender(nint item, int width, int height);

        /// <summary>
        /// LPUTF8Str converts the managed string to a null-terminated UTF-8 buffer that exists only
        /// for the call. Native code must copy the text if it needs it after returning, and a
        /// string with an embedded NUL is cut short at that character.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate nint Fn_Editor_CreateResourceView(nint item, [MarshalAs(UnmanagedType.LPUTF8Str)] string data);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void Fn_Editor_DestroyView(nint view);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void Fn_Editor_EndShaderGraphLive();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void Fn_Editor_EndThumbnailRender();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void Fn_Editor_IterateResources();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void Fn_Editor_ShutDown();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void Fn_Editor_UpdateView(nint view);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate nint Fn_Editor_ViewGetContext(nint view);

        /// <summary>
        /// This delegate and Fn_Name_DataToNative pair a nint-returning reader with a string-taking
        /// writer over the same native pointer. Fn_String and Fn_WString below follow the same
        /// shape.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate nint Fn_Name_DataFromNative(nint native);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void Fn_Name_DataToNative(nint native, [MarshalAs(UnmanagedType.LPUTF8Str)] string data);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate nint Fn_Property_Cache(nint type);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void Fn_Property_CacheProperty(nint type, nint cache);

        /// <summary>
        /// With U1, any nonzero byte returned is read as true and zero as false. The upper bytes of
        /// the return register are not examined.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        internal delegate bool Fn_Property_CollectionContainsKey(nint entity, nint prop, nint key);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        internal delegate bool Fn_Property_CollectionContainsStringKey(nint entity, nint prop, [MarshalAs(UnmanagedType.LPUTF8Str)] string key);

        /// <summary>
        /// The count comes back as an unsigned 32-bit value. If it is cast to int, counts above
        /// int.MaxValue turn negative.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate uint Fn_Property_CollectionGetCount(nint entity, nint prop);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate nint Fn_Property_CollectionGetItemType(nint entity, nint prop);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate nint Fn_Property_CollectionGetKeyType(nint entity, nint prop);

        /// <summary>
        /// The index is a uint, so a negative int from managed code must be cast first. For
        /// example, -1 becomes 4294967295 rather than being rejected on the managed side.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate nint Fn_Property_CollectionGetValueByIndex(nint entity, nint prop, uint index);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate nint Fn_Property_CollectionGetValueByKey(nint entity, nint prop, nint key);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate nint Fn_Property_CollectionGetValueByStringKey(nint entity, nint prop, [MarshalAs(UnmanagedType.LPUTF8Str)] string key);

        /// <summary>
        /// The nint returned here is the value that the other iterator delegates, from IsValid
        /// through End, take as their only argument.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate nint Fn_Property_CollectionIteratorBegin(nint entity, nint prop);

        /// <summary>
        /// Takes the same nint that IteratorBegin returned.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void Fn_Property_CollectionIteratorEnd(nint iterator);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate nint Fn_Property_CollectionIteratorIndirect(nint iterator);

        /// <summary>
        /// Like the other U1 results, this reads a single byte, so only a zero byte is read as
        /// false.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        internal delegate bool Fn_Property_CollectionIteratorIsValid(nint iterator);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate nint Fn_Property_CollectionIteratorKey(nint iterator);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate nint Fn_Property_CollectionIteratorKeyType(nint iterator);

        /// <summary>
        /// The next step has the same single-byte bool result, so it can drive a loop together with
        /// IsValid.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        internal delegate bool Fn_Property_CollectionIteratorNext(nint iterator);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate nint Fn_Property_CollectionIteratorValue(nint iterator);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate nint Fn_Property_CollectionIteratorValueType(nint iterator);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate bool Fn_Property_CollectionRemoveValueByStringKey(nint entity, nint prop, [MarshalAs(UnmanagedType.LPUTF8Str)] string key);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void Fn_Property_CollectionSetValueByIndex(nint entity, nint prop, nint data, uint index);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void Fn_Property_CollectionSetValueByKey(nint entity, nint prop, nint data, nint key);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void Fn_Property_CollectionUpdateValueByStringKey(nint entity, nint prop, nint data, [MarshalAs(UnmanagedType.LPUTF8Str)] string key);

        /// <summary>
        /// This delegate and Fn_Property_GetValueIndirect take the same arguments, an entity, a
        /// property and a destination address. Any buffer passed as address must stay pinned or
        /// unmanaged for the whole call, because native code writes through it.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void Fn_Property_GetValueCopy(nint entity, nint prop, nint address);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void Fn_Property_GetValueIndirect(nint entity, nint prop, nint address);

        /// <summary>
        /// Takes a caller-supplied buffer and returns a nint. That nint has the same type as the
        /// single parameter of Fn_Property_GetValueStringCleanup declared next.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate nint Fn_Property_GetValueString(nint entity, nint prop, nint buffer);

        /// <summary>
        /// Takes one nint, matching the type of the pointer returned by Property_GetValueString.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void Fn_Property_GetValueStringCleanup(nint data);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void Fn_Property_SetValueIndirect(nint entity, nint prop, nint address);

        /// <summary>
        /// The setter takes a managed string converted to UTF-8, while the getter above returns a
        /// raw nint. Reading and writing a value therefore marshal text in different ways.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void Fn_Property_SetValueString(nint entity, nint prop, [MarshalAs(UnmanagedType.LPUTF8Str)] string data);

        /// <summary>
        /// The count is a uint and is passed unchanged, so the native side receives any value up to
        /// uint.MaxValue.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void Fn_Property_VectorResize(nint entity, nint prop, uint count);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate nint Fn_String_DataFromNative(nint native);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void Fn_String_DataToNative(nint native, [MarshalAs(UnmanagedType.LPUTF8Str)] string data);

        /// <summary>
        /// Returns a nint that Fn_Type_Invoke and Fn_Type_EndInvoke both accept as their context
        /// argument.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate nint Fn_Type_BeginInvoke(nint entity);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate nint Fn_Type_BeginSerialize(nint entity);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate nint Fn_Type_Cache(nint type);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void Fn_Type_CacheType(nint type, nint cache);

        /// <summary>
        /// This delegate and Fn_Type_DestructInstance share the same (type, data) shape. Type_Size
        /// reports a size in bytes as a uint, which can be used to size the data block passed here.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void Fn_Type_ConstructInstance(nint type, nint data);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void Fn_Type_DestructInstance(nint type, nint data);

        /// <summary>
        /// Receives the context nint produced by Type_BeginInvoke, together with the same entity.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void Fn_Type_EndInvoke(nint entity, nint context);

        /// <summary>
        /// Takes one nint, the same type that Fn_Type_BeginSerialize returns.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void Fn_Type_EndSerialize(nint result);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate nint Fn_Type_GetProperty(nint type, [MarshalAs(UnmanagedType.LPUTF8Str)] string prop);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate nint Fn_Type_GetType([MarshalAs(UnmanagedType.LPUTF8Str)] string type);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void Fn_Type_Invoke(nint entity, nint context, nint obj);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        internal delegate bool Fn_Type_IsClass(nint type);

        /// <summary>
        /// The size is a 32-bit unsigned count. Converting it to int for allocation APIs overflows
        /// above int.MaxValue.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate uint Fn_Type_Size(nint type);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate nint Fn_WString_DataFromNative(nint native);

        /// <summary>
        /// LPWStr marshals the string as null-terminated UTF-16, so the Fn_WString pair uses
        /// two-byte code units. The Fn_String and Fn_Name setters use UTF-8 instead.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void Fn_WString_DataToNative(nint native, [MarshalAs(UnmanagedType.LPWStr)] string data);

        /// <summary>
        /// The cursor argument is a plain int, passed through with no managed-side check on its
        /// range.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void Fn_Windows_SetCursor(nint view, int cur);

        /// <summary>
        /// The only delegate here that takes and returns a double.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate double Fn_Windows_SetFocus(nint hwnd, double stamp);

        /// <summary>
        /// Type fields that take either a type name string or a type handle and return sizes,
        /// flags, properties or cache handles.
        /// </summary>
        internal static Fn_Type_Size Type_Size;
        internal static Fn_Type_IsClass Type_IsClass;
        internal static Fn_Type_GetType Type_GetType;
        internal static Fn_Type_GetProperty Type_GetProperty;
        internal static Fn_Type_CacheType Type_CacheType;
        internal static Fn_Type_Cache Type_Cache;

        /// <summary>
        /// Property cache fields, with the same (type, cache) shape as Type_CacheType and
        /// Type_Cache above.
        /// </summary>
        internal static Fn_Property_CacheProperty Property_CacheProperty;
        internal static Fn_Property_Cache Property_Cache;

        /// <summary>
        /// Three reader and writer pairs that differ only in how the written string is marshaled.
        /// </summary>
        internal static Fn_String_DataFromNative String_DataFromNative;
        internal static Fn_String_DataToNative String_DataToNative;
        internal static Fn_WString_DataFromNative WString_DataFromNative;
        internal static Fn_WString_DataToNative WString_DataToNative;
        internal static Fn_Name_DataFromNative Name_DataFromNative;
        internal static Fn_Name_DataToNative Name_DataToNative;

        /// <summary>
        /// Property value access in several forms: by string, with a cleanup call for the string
        /// result, by address for indirect access, and by copy into a destination address.
        /// </summary>
        internal static Fn_Property_GetValueString Property_GetValueString;
        internal static Fn_Property_GetValueStringCleanup Property_GetValueStringCleanup;
        internal static Fn_Property_SetValueString Property_SetValueString;
        internal static Fn_Property_GetValueIndirect Property_GetValueIndirect;
        internal static Fn_Property_SetValueIndirect Property_SetValueIndirect;
        internal static Fn_Property_GetValueCopy Property_GetValueCopy;

        /// <summary>
        /// Both dynamic fields take one entity handle and return a nint.
        /// </summary>
        internal static Fn_Dynamic_GetType Dynamic_GetType;
        internal static Fn_Dynamic_GetData Dynamic_GetData;

        /// <summary>
        /// Resizes through a uint count. See the delegate declaration for the range.
        /// </summary>
        internal static Fn_Property_VectorResize Property_VectorResize;

        /// <summary>
        /// Collection queries that take an (entity, property) pair and return a count or type
        /// handles for items and keys.
        /// </summary>
        internal static Fn_Property_CollectionGetCount Property_CollectionGetCount;
        internal static Fn_Property_CollectionGetItemType Property_CollectionGetItemType;
        internal static Fn_Property_CollectionGetKeyType Property_CollectionGetKeyType;

        /// <summary>
        /// Index-based access, where the setter puts the data pointer before the uint index.
        /// </summary>
        internal static Fn_Property_CollectionGetValueByIndex Property_CollectionGetValueByIndex;
        internal static Fn_Property_CollectionSetValueByIndex Property_CollectionSetValueByIndex;

        /// <summary>
        /// Key-based access comes in two forms: nint keys, and UTF-8 string keys converted for each
        /// call.
        /// </summary>
        internal static Fn_Property_CollectionContainsKey Property_CollectionContainsKey;
        internal static Fn_Property_CollectionContainsStringKey Property_CollectionContainsStringKey;
        internal static Fn_Property_CollectionGetValueByKey Property_CollectionGetValueByKey;
        internal static Fn_Property_CollectionSetValueByKey Property_CollectionSetValueByKey;
        internal static Fn_Property_CollectionGetValueByStringKey Property_CollectionGetValueByStringKey;
        internal static Fn_Property_CollectionUpdateValueByStringKey Property_CollectionUpdateValueByStringKey;
        internal static Fn_Property_CollectionRemoveValueByStringKey Property_CollectionRemoveValueByStringKey;

        /// <summary>
        /// Iterator fields, where Begin produces the nint that every other field in this group
        /// takes.
        /// </summary>
        internal static Fn_Property_CollectionIteratorBegin Property_CollectionIteratorBegin;
        internal static Fn_Property_CollectionIteratorNext Property_CollectionIteratorNext;
        internal static Fn_Property_CollectionIteratorKey Property_CollectionIteratorKey;
        internal static Fn_Property_CollectionIteratorKeyType Property_CollectionIteratorKeyType;
        internal static Fn_Property_CollectionIteratorValue Property_CollectionIteratorValue;
        internal static Fn_Property_CollectionIteratorValueType Property_CollectionIteratorValueType;
        internal static Fn_Property_CollectionIteratorIndirect Property_CollectionIteratorIndirect;
        internal static Fn_Property_CollectionIteratorIsValid Property_CollectionIteratorIsValid;
        internal static Fn_Property_CollectionIteratorEnd Property_CollectionIteratorEnd;

        /// <summary>
        /// A three-step invoke sequence that shares the context returned by Type_BeginInvoke.
        /// </summary>
        internal static Fn_Type_BeginInvoke Type_BeginInvoke;
        internal static Fn_Type_Invoke Type_Invoke;
        internal static Fn_Type_EndInvoke Type_EndInvoke;

        /// <summary>
        /// Construct and destruct, which both take a type handle and a data address.
        /// </summary>
        internal static Fn_Type_ConstructInstance Type_ConstructInstance;
        internal static Fn_Type_DestructInstance Type_DestructInstance;

        /// <summary>
        /// Serialize begin and end, where End takes one nint.
        /// </summary>
        internal static Fn_Type_BeginSerialize Type_BeginSerialize;
        internal static Fn_Type_EndSerialize Type_EndSerialize;

        /// <summary>
        /// View fields that take a view nint, created from an item and a UTF-8 string.
        /// </summary>
        internal static Fn_Editor_CreateResourceView Editor_CreateResourceView;
        internal static Fn_Editor_ViewGetContext Editor_ViewGetContext;
        internal static Fn_Editor_UpdateView Editor_UpdateView;
        internal static Fn_Editor_DestroyView Editor_DestroyView;

        /// <summary>
        /// Thumbnail begin takes an item with an int width and height, and returns a nint. The end
        /// call takes no arguments.
        /// </summary>
        internal static Fn_Editor_BeginThumbnailRender Editor_BeginThumbnailRender;
        internal static Fn_Editor_EndThumbnailRender Editor_EndThumbnailRender;

        /// <summary>
        /// This pair has the same shape as the thumbnail pair.
        /// </summary>
        internal static Fn_Editor_BeginShaderGraphLive Editor_BeginShaderGraphLive;
        internal static Fn_Editor_EndShaderGraphLive Editor_EndShaderGraphLive;

        /// <summary>
        /// Both fields take no arguments and return nothing.
        /// </summary>
        internal static Fn_Editor_IterateResources Editor_IterateResources;
        internal static Fn_Editor_ShutDown Editor_ShutDown;

        /// <summary>
        /// Window fields, where SetCursor takes a view and SetFocus takes an hwnd and a double.
        /// </summary>
        internal static Fn_Windows_SetCursor Windows_SetCursor;
        internal static Fn_Windows_SetFocus Windows_SetFocus;
    }
}
