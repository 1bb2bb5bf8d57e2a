/*
 * Bridges managed code that uses the Revit API to the lmvnative library, and manages the managed
 * side of that library's load and unload. Most members are P/Invoke declarations into lmvnative
 * for strings, asset packages, property tables, geometry, camera, metadata and design-description
 * writing, plus KERNEL32 pointer encoding. The array-allocation helpers share one pattern: check
 * the count against an overflow limit, multiply by a fixed element size, then send requests under
 * 4096 bytes to AllocateBlock and larger ones to AllocateLargeBlock. A group of Revit helpers
 * computes box centres, face planes, plane-line intersections and colour comparisons. The rest
 * tracks load and unload: a GCHandle at the start of a LanguageSupport block holds the current
 * error message, DomainCount and ExitGuard decide which caller runs the exit callbacks, and
 * ReferenceCount pairs BeginInitScope with EndInitScope around a managed handle.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using Autodesk.Revit.DB;
using autodesk.cloudplatform.package;
using autodesk.platform.assets;
using autodesk.platform.assets.json;
using e;
using pdb;
using sdb;
using std;
using core = autodesk.platform.core;
using designdescription = autodesk.cloudplatform.designdescription;
using math = autodesk.cloudplatform.core.math;
using UTF8String = autodesk.cloudplatform.core.@string.UTF8String;

internal partial class Module1
{
	/// <summary>
	/// The first OnAppDomainUnload call that gets through sets this to 1 with Interlocked.Exchange,
	/// so later calls skip the callbacks until ResetExitGuard sets it back to 0.
	/// FixedAddressValueType keeps each of these statics at one fixed address, so native code can
	/// keep a pointer to it.
	/// </summary>
	[FixedAddressValueType]
	internal static int ExitGuard;

	/// <summary>
	/// UnloadProgress, ShutdownProgress, InitProgress and CleanupProgress are each returned to
	/// Progress.Default by their matching Reset method.
	/// </summary>
	[FixedAddressValueType]
	internal static Progress UnloadProgress;

	[FixedAddressValueType]
	internal static Progress ShutdownProgress;

	/// <summary>
	/// While this is 0, OnAppDomainUnload returns at once and leaves ExitGuard and DomainCount as
	/// they were. ResetHandlerCount sets it to 0.
	/// </summary>
	[FixedAddressValueType]
	internal static int ExitHandlerCount;

	[FixedAddressValueType]
	internal static bool StartupComplete;

	[FixedAddressValueType]
	internal static Progress InitProgress;

	[FixedAddressValueType]
	internal static Progress CleanupProgress;

	/// <summary>
	/// Encoded end pointer of the app-domain exit list. _initatexit_app_domain sets it equal to the
	/// begin pointer, so a fresh list holds no entries. It holds EncodePointer output and must go
	/// through DecodePointer before it is used as an address.
	/// </summary>
	[FixedAddressValueType]
	internal unsafe static delegate*<void>* __onexitend_app_domain;

	/// <summary>
	/// Raw GCHandle value stored as a pointer, with null meaning no handle. GetManagedHandleValue
	/// rebuilds the GCHandle from it with GCHandle.FromIntPtr, and SetManagedHandleValue clears it
	/// before a new handle is allocated.
	/// </summary>
	[FixedAddressValueType]
	internal unsafe static void* ManagedHandle;

	/// <summary>
	/// Counts open init scopes. IncrementInitCount zeroes it when it creates a new handle and then
	/// adds one. DecrementInitCount frees the handle when the count falls to 0.
	/// </summary>
	[FixedAddressValueType]
	internal static int ReferenceCount;

	/// <summary>
	/// Capacity of the app-domain exit list in entries. 32 entries of 8 bytes fill exactly the 256
	/// bytes that _initatexit_app_domain allocates.
	/// </summary>
	[FixedAddressValueType]
	internal static ulong __exit_list_size_app_domain;

	/// <summary>
	/// Encoded start of the app-domain exit list. It points at unmanaged memory from
	/// Marshal.AllocHGlobal, so the garbage collector never moves or frees it.
	/// </summary>
	[FixedAddressValueType]
	internal unsafe static delegate*<void>* __onexitbegin_app_domain;

	/// <summary>
	/// KERNEL32 DecodePointer reverses EncodePointer within the same process, so only values
	/// produced by EncodePointer give back a usable address. The reliability contract declares that
	/// the call succeeds and corrupts no state, which allows it inside constrained execution
	/// regions.
	/// </summary>
	[DllImport("KERNEL32.dll")]
	[SecurityCritical]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void* DecodePointer(void* _Ptr);

	/// <summary>
	/// The _initatexit methods use this to store exit-list pointers in encoded form. The begin and
	/// end fields therefore never hold plain addresses.
	/// </summary>
	[DllImport("KERNEL32.dll")]
	[SecurityCritical]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void* EncodePointer(void* _Ptr);

	/// <summary>
	/// SuppressUnmanagedCodeSecurity skips the runtime's unmanaged-code permission stack walk on
	/// each call. SetLastError = true makes the runtime save the native last-error value right
	/// after the call, so Marshal.GetLastWin32Error can read it afterwards.
	/// </summary>
	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern sbyte* FindChar(sbyte* p0, int p1);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern int CompareChars(sbyte* p0, sbyte* p1, ulong p2);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern void _invalid_parameter_noinfo_noreturn();

	/// <summary>
	/// This declaration and the others with no CallingConvention use the DllImport default
	/// convention. PreserveSig keeps the signature exactly as declared, so the native return value
	/// comes back as the managed return value.
	/// </summary>
	[DllImport("lmvnative")]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	internal unsafe static extern void ReleaseValue(Value* p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	internal unsafe static extern void ResetValue(Value* p0);

	/// <summary>
	/// A bool marked MarshalAs U1 crosses as one byte, which matches a one-byte native bool.
	/// Without it the marshaler would pass a four-byte value.
	/// </summary>
	[DllImport("lmvnative")]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	internal unsafe static extern void SetValueString
		(Value* p0, sbyte* p1, [MarshalAs(UnmanagedType.U1)] bool p2);

	[DllImport("lmvnative")]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	internal unsafe static extern void SetValueBuffer
		(Value* p0, void* p1, int p2, [MarshalAs(UnmanagedType.U1)] bool p3);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern int __CxxQueryExceptionSize();

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern void _CxxThrowException(void* p0, _s__ThrowInfo* p1);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern int __CxxDetectRethrow(void* p0);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern void __CxxUnregisterExceptionObject(void* p0, int p1);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern int __CxxExceptionFilter(void* p0, void* p1, int p2, void* p3);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern void ReleaseUtf8String(UTF8String* p0);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern UTF8String* AssignUtf8FromChars(UTF8String* p0, sbyte* p1);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern sbyte* GetUtf8Chars(UTF8String* p0);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern UTF8String* GetPackageName(Package* p0);

	/// <summary>
	/// The U1 return marshaling reads back a single byte, so a native bool result is not mixed with
	/// stray upper bytes of a wider register value.
	/// </summary>
	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static extern bool TryAddAsset
		(Package* p0, AssetEntry* p1, [MarshalAs(UnmanagedType.U1)] bool p2);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern AssetEntry* InitAssetEntry
		(
			AssetEntry* p0,
			UTF8String* p1,
			UTF8String* p2,
			UTF8String* p3,
			UTF8String* p4,
			ulong p5,
			ulong p6,
			UTF8String* p7
		);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern void ReleaseAssetEntry(AssetEntry* p0);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern void ReleaseStringHandle(core.@string.UTF8String* p0);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern core.@string.UTF8String* AppendString
		(core.@string.UTF8String* p0, core.@string.UTF8String* p1);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern core.@string.UTF8String* AppendChars
		(core.@string.UTF8String* p0, sbyte* p1);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern core.@string.UTF8String* ClearString
		(core.@string.UTF8String* p0);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern sbyte* GetStringBuffer(core.@string.UTF8String* p0);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static extern bool StringsEqual(core.@string.UTF8String* p0, core.@string.UTF8String* p1);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern sbyte* GetStringLength(core.@string.UTF8String* p0);

	[DllImport("lmvnative")]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	internal unsafe static extern PropertyDatabase* CreatePropertyDatabase(PropertyDatabase* p0);

	[DllImport("lmvnative")]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	internal unsafe static extern void DestroyPropertyDatabase(PropertyDatabase* p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static extern bool SetFlagByName(sbyte* p0, [MarshalAs(UnmanagedType.U1)] bool p1);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static extern bool SetDatabaseFlag
		(
			PropertyDatabase* p0,
			sbyte* p1,
			[MarshalAs(UnmanagedType.U1)] bool p2,
			[MarshalAs(UnmanagedType.U1)] bool p3
		);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static extern bool HasDatabaseProperty(PropertyDatabase* p0, sbyte* p1);

	[DllImport("lmvnative")]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static extern bool IsDatabaseOpen(PropertyDatabase* p0);

	[DllImport("lmvnative")]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static extern bool IsDatabaseDirty(PropertyDatabase* p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	internal unsafe static extern ExternalReferenceMap* AddExternalReference
		(ExternalReferenceMap* p0, sbyte* p1, sbyte* p2);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	internal unsafe static extern void DestroyReferenceMap(ExternalReferenceMap* p0);

	[DllImport("lmvnative")]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	internal unsafe static extern PropertyTable* CreatePropertyTable(PropertyTable* p0);

	[DllImport("lmvnative")]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	internal unsafe static extern void DestroyPropertyTable(PropertyTable* p0);

	[DllImport("lmvnative")]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static extern bool AddTableProperty
		(
			PropertyTable* p0,
			PropertyDatabase* p1,
			sbyte* p2,
			[MarshalAs(UnmanagedType.U1)] bool p3
		);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	internal unsafe static extern long GetAttributeIndex(PropertyTable* p0, AttributeDef* p1);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	internal unsafe static extern long GetAttributeCount(PropertyTable* p0, AttributeDef* p1);

	[DllImport("lmvnative")]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	internal unsafe static extern long SetTableValue(PropertyTable* p0, Value* p1, long p2);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	internal unsafe static extern long SetTableValueAt(PropertyTable* p0, Value* p1, long p2);

	[DllImport("lmvnative")]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	internal unsafe static extern long AppendTableValue(PropertyTable* p0, Value* p1, long p2);

	[DllImport("lmvnative")]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	internal unsafe static extern long GetTableValue(PropertyTable* p0, Value* p1);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	internal unsafe static extern long CopyTableRange(PropertyTable* p0, long p1, long p2, long p3);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	internal unsafe static extern long FillTableRange(PropertyTable* p0, long p1, long p2, Value* p3);

	[DllImport("lmvnative")]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	internal unsafe static extern void SetTableString(PropertyTable* p0, long p1, sbyte* p2, sbyte* p3);

	[DllImport("lmvnative")]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	internal unsafe static extern long FindTableString(PropertyTable* p0, long p1, sbyte* p2);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	internal unsafe static extern void BindReferenceMap(PropertyTable* p0, ExternalReferenceMap* p1);

	/// <summary>
	/// The sized overload receives the byte count of the block being freed. ReleaseBuffer passes 24
	/// and ReleaseProxyContainer passes 16, the same element sizes that AllocateBufferSlots and
	/// AllocateProxyArray use.
	/// </summary>
	[DllImport("lmvnative")]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	internal unsafe static extern void delete(void* p0, ulong p1);

	[DllImport("lmvnative")]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	internal unsafe static extern void delete(void* p0);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern void __std_exception_copy
		(__std_exception_data* p0, __std_exception_data* p1);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern void ReportNativeError(sbyte* p0);

	/// <summary>
	/// Every array-allocation helper below sends its nonzero requests under 4096 bytes here.
	/// Requests of 4096 bytes or more go to AllocateLargeBlock, so memory from the two routes may
	/// need different release paths.
	/// </summary>
	[DllImport("lmvnative")]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	internal unsafe static extern void* AllocateBlock(ulong p0);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern int __CxxRegisterExceptionObject(void* p0, void* p1);

	/// <summary>
	/// As with C memmove, source and destination may overlap, and the destination pointer is
	/// returned.
	/// </summary>
	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern void* memmove(void* p0, void* p1, ulong p2);

	[DllImport("lmvnative")]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	internal unsafe static extern void ZeroMemory(void* p0, ulong p1);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern void __std_exception_destroy(__std_exception_data* p0);

	/// <summary>
	/// As with C strnlen, the scan stops at the first zero byte or after p1 bytes, whichever comes
	/// first. This makes it usable on buffers that may not be zero-terminated.
	/// </summary>
	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern ulong strnlen(sbyte* p0, ulong p1);

	/// <summary>
	/// As with C strtol, p2 is the numeric base and the end of the parsed text is written through
	/// p1 when p1 is not null.
	/// </summary>
	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern int strtol(sbyte* p0, sbyte** p1, int p2);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern void* __RTDynamicCast
		(void* p0, int p1, void* p2, void* p3, int p4);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern UTF8String* CopyUtf8String
		(UTF8String* p0);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern MaterialWriterStream* OpenMaterialWriter(Package* p0);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern SimpleMaterial* CreateSimpleMaterial(SimpleMaterial* p0);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern void ReleaseSimpleMaterial(SimpleMaterial* p0);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern void SetMaterialName(SimpleMaterial* p0, sbyte* p1);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern void SetMaterialColor
		(SimpleMaterial* p0, SimpleMaterial.ColorType p1, SimpleMaterial.Color* p2);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern void SetMaterialScalar
		(SimpleMaterial* p0, SimpleMaterial.ScalarType p1, float p2);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern UTF8String* GetMaterialTexture
		(SimpleMaterial* p0, UTF8String* p1);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static extern bool WriteMaterialPair
		(MaterialWriterStream* p0, UTF8String* p1, UTF8String* p2);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static extern bool WriteMaterialEntry
		(MaterialWriterStream* p0, UTF8String* p1, UTF8String* p2);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern sbyte* GetUtf8Data(core.@string.UTF8String* p0);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern void ReleaseWideString(core.@string.WideString* p0);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern core.@string.WideString* AssignWideChars
		(core.@string.WideString* p0, char* p1);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern IAssetLibraryManager* CreateAssetLibraryManager();

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern math.AffineMatrix* CreateAffineTransform
		(
			math.AffineMatrix* p0,
			float p1,
			float p2,
			float p3,
			float p4,
			float p5,
			float p6,
			float p7,
			float p8,
			float p9
		);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern void ReleaseVector(math.Point3d* p0);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern math.Point3d* AddVectors(math.Point3d* p0, math.Point3d* p1);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern math.Point3d* SetVectorValues(math.Point3d* p0, double p1, double p2, double p3);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern void ReleasePoint(math.Point3f* p0);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern math.Point3f* SetPointValues(math.Point3f* p0, float p1, float p2, float p3);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern void ReleaseBox(math.Box3f* p0);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern math.Box3f* SetBoxExtents(math.Box3f* p0, float p1, float p2, float p3);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern void ReleaseRay(math.Ray* p0);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern math.Ray* SetRayDirection(math.Ray* p0, double p1, double p2, double p3);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern float* GetMatrixElement(math.Vector3* p0, int p1);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern void ReleaseMatrix(math.Vector3* p0);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern math.Vector3* MultiplyMatrix(math.Vector3* p0, math.Vector3* p1);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern math.Vector3* AssignMatrix(math.Vector3* p0, math.Vector3* p1);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern float MatrixDeterminant(math.Vector3* p0, math.Vector3* p1);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern math.Vector3* AddMatrix(math.Vector3* p0, math.Vector3* p1);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern math.Vector3* TranslateMatrix(math.Vector3* p0, float p1, float p2, float p3);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern float GetQuaternionX(math.Quaternion* p0);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern float GetQuaternionY(math.Quaternion* p0);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern float GetQuaternionZ(math.Quaternion* p0);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern float* GetMatrixRow(math.Vector3* p0, int p1);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern math.IAffineTransform* CreateAffineFromRay
		(math.AffineMatrix* p0, math.Ray* p1, float p2);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static extern bool MatricesNearlyEqual(math.Vector3* p0, math.Vector3* p1, float p2);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern float GetMatrixScale(math.Vector3* p0);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern float GetIdentityValue();

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern UTF8String* ConcatUtf8
		(UTF8String* p0, UTF8String* p1);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static extern bool WriteGeometryMesh
		(
			GeometryWriterStream* p0,
			sbyte* p1,
			uint p2,
			uint p3,
			[MarshalAs(UnmanagedType.U1)] bool p4,
			[MarshalAs(UnmanagedType.U1)] bool p5,
			[MarshalAs(UnmanagedType.U1)] bool p6
		);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static extern bool WriteGeometryNode
		(GeometryWriterStream* p0, GeometryEntry* p1, [MarshalAs(UnmanagedType.U1)] bool p2);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static extern bool WriteGeometryFace
		(
			GeometryWriterStream* p0,
			sbyte* p1,
			uint p2,
			uint p3,
			[MarshalAs(UnmanagedType.U1)] bool p4,
			float p5
		);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static extern bool EndGeometryNode(GeometryWriterStream* p0, GeometryEntry* p1);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static extern bool IsGeometryOpen(GeometryWriterStream* p0);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static extern bool FlushGeometry(GeometryWriterStream* p0);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static extern bool WriteVertex
		(
			GeometryWriterStream* p0,
			float p1,
			float p2,
			float p3
		);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static extern bool WriteNormal
		(
			GeometryWriterStream* p0,
			float p1,
			float p2,
			float p3
		);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static extern bool WriteIndexedVertex
		(
			GeometryWriterStream* p0,
			float p1,
			float p2,
			uint p3
		);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static extern bool WriteTriangle
		(GeometryWriterStream* p0, uint p1, uint p2, uint p3);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static extern bool WriteIndex(GeometryWriterStream* p0, uint p1);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern void SetGeometryCount(GeometryWriterStream* p0, ulong p1);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern math.IAffineTransform* GetNodeTransform
		(InstanceTreeNode* p0, InstanceTreeNode.PathID* p1);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern CameraDefinition* SetCameraProjection
		(CameraDefinition* p0, ICameraDefinition.Projection p1);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern void ReleaseCamera(CameraDefinition* p0);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern void SetCameraPosition(CameraDefinition* p0, math.Point3f* p1);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern void SetCameraTarget(CameraDefinition* p0, math.Point3f* p1);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern void SetCameraBounds(CameraDefinition* p0, math.Box3f* p1);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern void SetCameraNear(CameraDefinition* p0, float p1);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern void SetCameraFar(CameraDefinition* p0, float p1);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern void SetCameraFieldOfView(CameraDefinition* p0, float p1);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern Package* OpenPackage
		(Package* p0, UTF8String* p1, IReadFileMap* p2);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern void ClosePackage(Package* p0);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static extern bool SetPackageCompression
		(Package* p0, [MarshalAs(UnmanagedType.U1)] bool p1, Package.CompressionLevel p2);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static extern bool IsPackageValid(Package* p0);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern Metadata* GetPackageMetadata(Package* p0);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern GeometryWriterStream* OpenGeometryWriter(Package* p0);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern InstanceTreeWriterStream* OpenInstanceTreeWriter(Package* p0);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern CameraDefinitionWriterStream* OpenCameraWriter(Package* p0);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern void WriteInstanceNode
		(InstanceTreeWriterStream* p0, InstanceTreeNode* p1);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static extern bool WriteCameraDefinition
		(CameraDefinitionWriterStream* p0, CameraDefinition* p1, uint* p2);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern GeometryEntry* CreateNodeEntry(GeometryEntry* p0);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern GeometryEntry* CreateNodeWithBounds(GeometryEntry* p0, math.Point3f* p1, math.Point3f* p2);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern void ReleaseNodeEntry(GeometryEntry* p0);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern math.Point3f* GetNodeMin(GeometryEntry* p0);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern math.Point3f* GetNodeMax(GeometryEntry* p0);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern GeometryEntry* TransformNodeEntry
		(GeometryEntry* p0, GeometryEntry* p1, math.IAffineTransform* p2);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern GeometryEntry* MergeNodeEntries(GeometryEntry* p0, GeometryEntry* p1);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern void SetMetadataName(Metadata* p0, UTF8String* p1);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern void SetMetadataPath
		(Metadata* p0, InstanceTreeNode.PathID* p1);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern void SetMetadataBounds(Metadata* p0, math.Box3f* p1);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern void SetMetadataExtents(Metadata* p0, math.Box3f* p1);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern void SetMetadataOrigin(Metadata* p0, math.Box3f* p1);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern void SetMetadataUnit
		(Metadata* p0, UTF8String* p1);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern void SetMetadataRange
		(Metadata* p0, math.Point3d* p1, math.Point3d* p2);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern void SetMetadataVectorName
		(Metadata* p0, math.Point3d* p1, UTF8String* p2);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern CustomNumberProperty* AddNumberProperty
		(Metadata* p0, UTF8String* p1, double p2);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern CustomNumberProperty* GetNumberProperty
		(Metadata* p0, UTF8String* p1);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern InstanceTreeNode* GetTransformNode
		(math.IAffineTransform* p0);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static extern bool IsNodeVisible(InstanceTreeNode* p0);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern InstanceTreeNode* ApplyNodeTransform
		(InstanceTreeNode* p0, math.IAffineTransform* p1);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern InstanceTreeNode* ConcatNodeTransform
		(InstanceTreeNode* p0, math.IAffineTransform* p1);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern InstanceTreeNode* SetNodeTransform
		(InstanceTreeNode* p0, math.IAffineTransform* p1);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern InstanceTreeNode.PathID* GetNodePath(InstanceTreeNode* p0);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern void SetNodeId(InstanceTreeNode* p0, ulong p1);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern void SetNodeVisible
		(InstanceTreeNode* p0, [MarshalAs(UnmanagedType.U1)] bool p1);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static extern bool AddNamedChild
		(
			InstanceTreeNode* p0,
			sbyte* p1,
			uint p2,
			InstanceTreeNode* p3
		);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static extern bool InsertChildAt
		(InstanceTreeNode* p0, uint p1, InstanceTreeNode* p2);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern void SetNumberValue(CustomNumberProperty* p0, double p1);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern designdescription.DesignObject* GetDesignObjectParent
		(designdescription.DesignObject* p0);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern void ReleaseDesignObject(designdescription.DesignObject* p0);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern designdescription.DesignObject* SetDesignObjectName
		(designdescription.DesignObject* p0, UTF8String* p1);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern designdescription.DesignObject* AddDesignChild
		(designdescription.DesignObject* p0, UTF8String* p1);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern designdescription.DesignObject* FindDesignChild
		(designdescription.DesignObject* p0, UTF8String* p1);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern designdescription.DesignObject* LinkDesignObjects
		(designdescription.DesignObject* p0, designdescription.DesignObject* p1);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern designdescription.DesignObject* SetDesignValue
		(designdescription.DesignObject* p0, UTF8String* p1);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern designdescription.DesignDescription* GetDesignDescriptionRoot
		(designdescription.DesignDescription* p0);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern void ReleaseDesignDescription(designdescription.DesignDescription* p0);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern designdescription.DesignDescription* SetDesignTitle
		(designdescription.DesignDescription* p0, UTF8String* p1);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern designdescription.DesignDescription* SetDesignAuthor
		(designdescription.DesignDescription* p0, UTF8String* p1);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern designdescription.DesignDescription* SetDesignVersion
		(designdescription.DesignDescription* p0, UTF8String* p1);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern designdescription.DesignDescription* AttachDesignGraph
		(
			designdescription.DesignDescription* p0,
			designdescription.DesignGraph* p1
		);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static extern bool HasDesignKey
		(designdescription.DesignDescription* p0, UTF8String* p1);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern designdescription.DesignGraph* GetDesignGraphRoot
		(designdescription.DesignGraph* p0);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern void ReleaseDesignGraph(designdescription.DesignGraph* p0);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern designdescription.DesignGraph* FindGraphNode
		(designdescription.DesignGraph* p0, UTF8String* p1);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern designdescription.DesignGraph* AddGraphNode
		(
			designdescription.DesignGraph* p0,
			designdescription.DesignObject* p1
		);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern designdescription.DesignGraph* RemoveGraphNode
		(
			designdescription.DesignGraph* p0,
			designdescription.DesignObject* p1
		);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern UTF8String* JoinUtf8
		(UTF8String* p0, UTF8String* p1);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern core.@string.UTF8String* AppendWideString
		(core.@string.UTF8String* p0, core.@string.WideString* p1);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern core.@string.UTF8String* CopyUtf8
		(core.@string.UTF8String* p0, core.@string.UTF8String* p1);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern void FreeBlock(void* p0);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static extern bool IsUtf8Empty(core.@string.UTF8String* p0);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern int CompareUtf8Chars(core.@string.UTF8String* p0, sbyte* p1);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern int CompareUtf8Prefix
		(core.@string.UTF8String* p0, sbyte* p1, ulong p2);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern int FillUtf8Char
		(core.@string.UTF8String* p0, sbyte p1, ulong p2);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern core.@string.UTF8String* InsertUtf8Range
		(
			core.@string.UTF8String* p0,
			core.@string.UTF8String* p1,
			ulong p2,
			int p3
		);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern core.@string.UTF8String* ConcatUtf8Three
		(
			core.@string.UTF8String* p0,
			core.@string.UTF8String* p1,
			core.@string.UTF8String* p2
		);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static extern bool StartsWithChars
		(core.@string.UTF8String* p0, sbyte* p1);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static extern bool StartsWithUtf8
		(core.@string.UTF8String* p0, core.@string.UTF8String* p1);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static extern bool EndsWithChars
		(core.@string.UTF8String* p0, sbyte* p1);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern core.@string.WideString* AssignWideFromUtf8
		(core.@string.WideString* p0, core.@string.UTF8String* p1);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern char* GetWideChars(core.@string.WideString* p0);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static extern bool IsWideEmpty(char* p0);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern void ReleaseCharBuffer(sbyte* p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	internal unsafe static extern void* _getFiberPtrId();

	/// <summary>
	/// RunExitCallbacks calls this only while NativeInitialized is set, and resets the native
	/// startup state afterwards, so the teardown does not run twice.
	/// </summary>
	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern void _cexit();

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern void Sleep(uint p0);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern void abort();

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	internal static extern void __security_init_cookie();

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern int __FrameUnwindFilter
		(_EXCEPTION_POINTERS* p0);

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern void** __current_exception_context();

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern void terminate();

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern void** __current_exception();

	internal unsafe static sbyte* cJSON_Print(cJSON* item)
	{
		return print(item, 0, 1);
	}

	/// <summary>
	/// The flag passed as true is forwarded unchanged to SetValueString. The same Value pointer is
	/// returned, so the call can be used inside an expression.
	/// </summary>
	internal unsafe static Value* SetValueFromString(Value* a, sbyte* str)
	{
		SetValueString(a, str, true);
		return a;
	}

	internal unsafe static void ReleaseStringBuffer(StringBuffer* a)
	{
		// Hands the buffer to ReleaseStringHandle as a core UTF8String, so StringBuffer has to
		// share that string's layout for the release to work.
		ReleaseStringHandle((core.@string.UTF8String*)a);
	}

	internal unsafe static void ReleaseIterator(Iterator* a)
	{
	}

	/// <summary>
	/// Writes the node pointer into the iterator's first 8 bytes and returns the same iterator
	/// pointer, so initialising and using it can happen in one expression.
	/// </summary>
	internal unsafe static MapNodeIterator* InitListNode(MapNodeIterator* a, MapNode* _Pnode, MapNodeList* _Plist)
	{
		*(long*)a = (long)_Pnode;
		return a;
	}

	internal unsafe static void ReleaseBlockType(StringStorage._Bxty* a)
	{
	}

	/// <summary>
	/// The header's own address is passed to AllocateVectorNode as its allocator, and the returned
	/// node pointer is written over the header's first 8 bytes. InitDequeHeader and InitMapHeader
	/// follow the same pattern with their own allocators.
	/// </summary>
	internal unsafe static void InitVectorHeader(VectorHeader* a)
	{
		*(long*)a = (long)AllocateVectorNode((VectorNodeAllocator*)a);
	}

	internal unsafe static void InitDequeHeader(DequeHeader* a)
	{
		*(long*)a = (long)AllocateDequeValue((DequeValueAllocator*)a);
	}

	internal unsafe static void InitMapHeader(MapHeader* a)
	{
		*(long*)a = (long)AllocateMapNode((MapNodeAllocator*)a);
	}

	internal unsafe static ulong GetMaxSize(DefaultAllocator* a)
	{
		// The size limit reported for this allocator type.
		return long.MaxValue;
	}

	internal unsafe static VectorNode* AllocateNodeArray(VectorNodeAllocator* a, ulong _Count)
	{
		// 288230376151711743 is ulong.MaxValue divided by 64 and rounded down, the largest count
		// whose byte size still fits: 288230376151711743 × 64 = 18446744073709551552. A larger
		// count is sent to ThrowArrayTooLarge before a multiply that would wrap. Each array helper
		// below pairs its limit with its element size the same way.
		if (_Count > 288230376151711743L)
		{
			ThrowArrayTooLarge();
		}
		ulong num = _Count * 64;
		void* value;
		// Requests below 4096 bytes go to AllocateBlock, and larger ones go through
		// AllocateLargeBlock. A count of zero allocates nothing and returns null, so callers must
		// accept a null array for an empty request.
		if (num < 4096)
		{
			if (num != 0)
			{
				value = AllocateBlock(num);
			}
			else
			{
				value = null;
			}
		}
		else
		{
			value = AllocateLargeBlock(num);
		}
		return (VectorNode*)(nint)value;
	}

	internal unsafe static DequeValue* AllocateValueArray(DequeValueAllocator* a, ulong _Count)
	{
		// Same 64-byte element size and limit as AllocateNodeArray. At this size 63 elements need
		// 4032 bytes and go to AllocateBlock. 64 elements need exactly 4096 bytes and go to
		// AllocateLargeBlock, because the test is strictly below 4096.
		if (_Count > 288230376151711743L)
		{
			ThrowArrayTooLarge();
		}
		ulong num = _Count * 64;
		void* value;
		if (num < 4096)
		{
			if (num != 0)
			{
				value = AllocateBlock(num);
			}
			else
			{
				value = null;
			}
		}
		else
		{
			value = AllocateLargeBlock(num);
		}
		return (DequeValue*)(nint)value;
	}

	internal unsafe static SetNode* AllocateSetNodes(SetNodeAllocator* a, ulong _Count)
	{
		// Set nodes are 72 bytes. The limit is the largest count that fits: 256204778801521550 ×
		// 72 = 18446744073709551600, just under ulong.MaxValue. 56 nodes (4032 bytes) go to
		// AllocateBlock, and 57 nodes (4104 bytes) go to AllocateLargeBlock.
		if (_Count > 256204778801521550L)
		{
			ThrowArrayTooLarge();
		}
		ulong num = _Count * 72;
		void* value;
		if (num < 4096)
		{
			if (num != 0)
			{
				value = AllocateBlock(num);
			}
			else
			{
				value = null;
			}
		}
		else
		{
			value = AllocateLargeBlock(num);
		}
		return (SetNode*)(nint)value;
	}

	internal unsafe static MapNode* AllocateMapNodes(MapNodeAllocator* a, ulong _Count)
	{
		// Map nodes are 88 bytes. The limit is 209622091746699450, since 209622091746699450 × 88 =
		// 18446744073709551600 still fits in a ulong. 46 nodes (4048 bytes) stay under 4096 and
		// use AllocateBlock, while 47 nodes (4136 bytes) use AllocateLargeBlock.
		if (_Count > 209622091746699450L)
		{
			ThrowArrayTooLarge();
		}
		ulong num = _Count * 88;
		void* value;
		if (num < 4096)
		{
			if (num != 0)
			{
				value = AllocateBlock(num);
			}
			else
			{
				value = null;
			}
		}
		else
		{
			value = AllocateLargeBlock(num);
		}
		return (MapNode*)(nint)value;
	}

	internal unsafe static ListNode* AllocateListNodes(ListNodeAllocator* a, ulong _Count)
	{
		// Shares the 64-byte size and limit with AllocateNodeArray, so the same split applies: up
		// to 63 nodes come from AllocateBlock and 64 or more from AllocateLargeBlock.
		if (_Count > 288230376151711743L)
		{
			ThrowArrayTooLarge();
		}
		ulong num = _Count * 64;
		void* value;
		if (num < 4096)
		{
			if (num != 0)
			{
				value = AllocateBlock(num);
			}
			else
			{
				value = null;
			}
		}
		else
		{
			value = AllocateLargeBlock(num);
		}
		return (ListNode*)(nint)value;
	}

	/// <summary>
	/// Each Release*Storage helper casts its argument to the matching block type and hands it to
	/// that block's free routine. Each storage struct therefore has to begin with its block's
	/// layout for the call to read the right fields.
	/// </summary>
	internal unsafe static void ReleaseNodeStorage(NodeStorage* a)
	{
		FreeNodeBlock((NodeStorageBlock*)a);
	}

	internal unsafe static void ReleaseValueStorage(ValueStorage* a)
	{
		FreeValueBlock((ValueStorageBlock*)a);
	}

	internal unsafe static void ReleaseSetStorage(SetStorage* a)
	{
		FreeSetBlock((SetStorageBlock*)a);
	}

	internal unsafe static void ReleaseMapStorage(MapStorage* a)
	{
		FreeMapBlock((MapStorageBlock*)a);
	}

	internal unsafe static void ResetContainer(Container* a)
	{
		FreeContainerBlock(a);
	}

	/// <summary>
	/// The first field holds a pointer to a 24-byte block. That block is handed to ClearBufferBlock
	/// first and freed afterwards, so the delete must stay after the ClearBufferBlock call.
	/// </summary>
	internal unsafe static void ReleaseBuffer(AssetCache* a)
	{
		ClearBufferBlock((BufferSlotAllocator*)a, (nint)(*(long*)a));
		delete((void*)(nint)(*(long*)a), 24);
	}

	internal unsafe static BufferSlot* AllocateBufferSlots(BufferSlotAllocator* a, ulong _Count)
	{
		// Buffer slots are 24 bytes, the same size ReleaseBuffer passes to delete. The limit is
		// 768614336404564650, since 768614336404564650 × 24 = 18446744073709551600. 170 slots
		// (4080 bytes) use AllocateBlock, and 171 slots (4104 bytes) use AllocateLargeBlock.
		if (_Count > 768614336404564650L)
		{
			ThrowArrayTooLarge();
		}
		ulong num = _Count * 24;
		void* value;
		if (num < 4096)
		{
			if (num != 0)
			{
				value = AllocateBlock(num);
			}
			else
			{
				value = null;
			}
		}
		else
		{
			value = AllocateLargeBlock(num);
		}
		return (BufferSlot*)(nint)value;
	}

	internal unsafe static void ReleaseIteratorBase(IteratorBase* a)
	{
		FreeIteratorBlock((IteratorBaseBlock*)a);
	}

	/// <summary>
	/// Averages the minimum and maximum bounds in the box's own frame, then maps that point through
	/// the box Transform into model coordinates. Example: bounds (0,0,0) and (2,4,6) with an
	/// identity transform give (1,2,3). A transform that shifts by (10,0,0) gives (11,2,3).
	/// </summary>
	internal static XYZ GetBoxCenter(BoundingBoxXYZ bbox)
	{
		XYZ center = bbox.get_Bounds(0).Add(bbox.get_Bounds(1)).Divide(2.0);
		return bbox.Transform.OfPoint(center);
	}

	/// <summary>
	/// dim picks the axis (0 X, 1 Y, 2 Z) and idx picks the face: 0 for the minimum bound, 1 for
	/// the maximum. The face coordinate comes from the untransformed bound and is placed on that
	/// axis with the other two coordinates at 0. That is enough to fix a plane perpendicular to the
	/// axis. For dim outside 0 to 2, no case matches and normal stays null.
	/// </summary>
	internal static Plane GetBoxPlane(BoundingBoxXYZ bbox, int dim, int idx)
	{
		XYZ origin = null;
		XYZ normal = null;
		var coord = bbox.get_Bounds(idx)[dim];
		switch (dim)
		{
			case 0:
				origin = new XYZ(coord, 0.0, 0.0);
				normal = new XYZ(1.0, 0.0, 0.0);
				break;
			case 1:
				origin = new XYZ(0.0, coord, 0.0);
				normal = new XYZ(0.0, 1.0, 0.0);
				break;
			case 2:
				origin = new XYZ(0.0, 0.0, coord);
				normal = new XYZ(0.0, 0.0, 1.0);
				break;
		}
		// The minimum face gets a normal pointing toward negative values and the maximum face one
		// pointing toward positive values, so both point out of the box. Example: dim 2, idx 0
		// with a minimum Z of -3 gives origin (0,0,-3) and normal (0,0,-1) before the transform is
		// applied.
		normal = normal.Multiply((idx != 0) ? 1.0 : (-1.0));
		// The origin and normal are both mapped through the box transform into model coordinates,
		// as GetBoxCenter maps the center, so they stay in the same frame as each other.
		var transform = bbox.Transform;
		origin = transform.OfPoint(origin);
		normal = transform.OfVector(normal);
		return Plane.CreateByNormalAndOrigin(normal, origin);
	}

	/// <summary>
	/// Unbounded lines accept any parameter. Bounded lines accept parameters between their two end
	/// parameters, with 1e-9 of slack on each side to absorb rounding. Example: end parameters 0
	/// and 10 accept 10.0000000005 but reject 10.00001.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsParameterOnLine(Line line, double param)
	{
		if (!line.IsBound)
		{
			return true;
		}
		return line.GetEndParameter(0) - 1E-09 <= param && param <= line.GetEndParameter(1) + 1E-09;
	}

	/// <summary>
	/// Finds t with n·(p + t·d) = n·o, where p and d are the line origin and direction and o and n
	/// are the plane origin and normal. This gives t = n·(o − p) / n·d. The result is then checked
	/// against the line bounds and evaluated as a raw, unnormalised parameter.
	/// </summary>
	internal static XYZ IntersectPlaneLine(Plane plane, Line line)
	{
		XYZ origin = plane.Origin;
		XYZ normal = plane.Normal;
		XYZ offset = origin - line.Origin;
		var denominator = normal.DotProduct(line.Direction);
		var numerator = normal.DotProduct(offset);
		// When n·d is within 1e-9 of zero, the line is parallel to the plane: null, whether the line
		// lies in the plane or runs beside it.
		if (Math.Abs(denominator) <= 1E-09)
		{
			return null;
		}
		// Example: a plane with origin (0,0,5) and normal (0,0,1), and a line from (0,0,0) with
		// direction (0,0,1). Here n·d is 1 and n·(o − p) is 5, so t is 5. The point at parameter 5
		// is returned only if the line's bounds reach 5; a bounded line ending at 3 gives null.
		var param = numerator / denominator;
		if (!IsParameterOnLine(line, param))
		{
			return null;
		}
		return line.Evaluate(param, false);
	}

	/// <summary>
	/// Moves each minimum coordinate down and each maximum coordinate up by extendValue in the
	/// box's own frame, leaving the Transform unchanged. Example: bounds (0,0,0)–(1,1,1) with 0.5
	/// become (-0.5,-0.5,-0.5)–(1.5,1.5,1.5). A negative value shrinks the box by that amount on
	/// every side.
	/// </summary>
	internal static void ExtendBox(BoundingBoxXYZ bbox, double extendValue)
	{
		XYZ min = bbox.get_Bounds(0);
		XYZ max = bbox.get_Bounds(1);
		bbox.set_Bounds(0, new XYZ(min.X - extendValue, min.Y - extendValue, min.Z - extendValue));
		bbox.set_Bounds(1, new XYZ(max.X + extendValue, max.Y + extendValue, max.Z + extendValue));
	}

	/// <summary>
	/// OrphanIterators runs first, while the container still points at its proxy. The pointer field
	/// is zeroed before the 16-byte proxy is deleted, so the container never refers to freed
	/// memory. The size 16 matches the element size used by AllocateProxyArray.
	/// </summary>
	internal unsafe static void ReleaseProxyContainer(ProxyContainer* a)
	{
		OrphanIterators(a);
		var proxy = (_Container_proxy*)(nint)(*(long*)a);
		*(long*)a = 0L;
		delete((void*)proxy, 16);
	}

	internal unsafe static _Container_proxy* AllocateProxyArray(ProxyAllocator* a, ulong _Count)
	{
		// Proxies are 16 bytes. 1152921504606846975 is 2^60 − 1, and 1152921504606846975 × 16 =
		// 18446744073709551600. 255 proxies (4080 bytes) use AllocateBlock, while 256 proxies need
		// exactly 4096 bytes and use AllocateLargeBlock.
		if (_Count > 1152921504606846975L)
		{
			ThrowArrayTooLarge();
		}
		ulong num = _Count * 16;
		void* value;
		if (num < 4096)
		{
			if (num != 0)
			{
				value = AllocateBlock(num);
			}
			else
			{
				value = null;
			}
		}
		else
		{
			value = AllocateLargeBlock(num);
		}
		return (_Container_proxy*)(nint)value;
	}

	internal unsafe static InstanceTreeNode** AllocateInstanceNodePointers(InstanceNodePointerAllocator* a, ulong _Count)
	{
		// Each element is a single 8-byte pointer. 2305843009213693951 is 2^61 − 1, the largest
		// count whose byte size, 18446744073709551608, fits in a ulong. 511 pointers (4088 bytes)
		// use AllocateBlock, and 512 (4096 bytes) use AllocateLargeBlock.
		if (_Count > 2305843009213693951L)
		{
			ThrowArrayTooLarge();
		}
		ulong num = _Count * 8;
		void* value;
		if (num < 4096)
		{
			if (num != 0)
			{
				value = AllocateBlock(num);
			}
			else
			{
				value = null;
			}
		}
		else
		{
			value = AllocateLargeBlock(num);
		}
		return (InstanceTreeNode**)(nint)value;
	}

	internal unsafe static InstanceTreeNode*** AllocateInstanceNodeMatrix(InstanceNodeMatrixAllocator* a, ulong _Count)
	{
		// The elements here are pointers to pointer arrays, which are still 8 bytes each, so the
		// limit and the 511/512 split match AllocateInstanceNodePointers.
		if (_Count > 2305843009213693951L)
		{
			ThrowArrayTooLarge();
		}
		ulong num = _Count * 8;
		void* value;
		if (num < 4096)
		{
			if (num != 0)
			{
				value = AllocateBlock(num);
			}
			else
			{
				value = null;
			}
		}
		else
		{
			value = AllocateLargeBlock(num);
		}
		return (InstanceTreeNode***)(nint)value;
	}

	/// <summary>
	/// Passes the same address twice, once as the block and once as its allocator, so the storage
	/// struct fills both roles from its start. ReleaseOffsetStorage and ReleaseCountedStorage do
	/// the same with their own types.
	/// </summary>
	internal unsafe static void ReleaseAbstractStorage(AbstractStorage* a)
	{
		FreeAbstractBlock((AbstractStorageBlock*)a, (CountedNodeAllocator*)a);
	}

	internal unsafe static void ReleaseOffsetStorage(OffsetStorage* a)
	{
		FreeOffsetBlock((OffsetStorageBlock*)a, (OffsetNodeAllocator*)a);
	}

	internal unsafe static void ReleaseCountedStorage(CountedStorage* a)
	{
		FreeCountedBlock((CountedStorageBlock*)a, (AbstractNodeAllocator*)a);
	}

	internal unsafe static void ClearPropertyRange(PropertyRange* a)
	{
		ResetPropertyRange(a);
	}

	internal unsafe static void ClearPropertyTable(PropertyTableData* a)
	{
		ResetPropertyTable(a);
	}

	internal unsafe static void ReleasePropertyRange(PropertyRange* a, IPropertyConstTable.IProperty** _First, IPropertyConstTable.IProperty** _Last)
	{
	}

	internal unsafe static ToJSON.FileReference* AllocateFileReferences(FileReferenceAllocator* a, ulong _Count)
	{
		// File references are 56 bytes. The limit 329406144173384850 satisfies 329406144173384850
		// × 56 = 18446744073709551600. 73 references (4088 bytes) use AllocateBlock, and 74 (4144
		// bytes) use AllocateLargeBlock.
		if (_Count > 329406144173384850L)
		{
			ThrowArrayTooLarge();
		}
		ulong num = _Count * 56;
		void* value;
		if (num < 4096)
		{
			if (num != 0)
			{
				value = AllocateBlock(num);
			}
			else
			{
				value = null;
			}
		}
		else
		{
			value = AllocateLargeBlock(num);
		}
		return (ToJSON.FileReference*)(nint)value;
	}

	internal unsafe static IPropertyConstTable.IProperty** AllocatePropertyPointers(PropertyPointerAllocator* a, ulong _Count)
	{
		// Property pointers are 8 bytes each, so this uses the same 2^61 − 1 limit and the same
		// 511/512 split as the other pointer-array helpers.
		if (_Count > 2305843009213693951L)
		{
			ThrowArrayTooLarge();
		}
		ulong num = _Count * 8;
		void* value;
		if (num < 4096)
		{
			if (num != 0)
			{
				value = AllocateBlock(num);
			}
			else
			{
				value = null;
			}
		}
		else
		{
			value = AllocateLargeBlock(num);
		}
		return (IPropertyConstTable.IProperty**)(nint)value;
	}

	internal unsafe static core.@string.UTF8String* AllocateUtf8Strings(Utf8StringAllocator* a, ulong _Count)
	{
		// UTF8String elements are 24 bytes, giving the same limit as AllocateBufferSlots:
		// 768614336404564650 × 24 = 18446744073709551600. A request of 170 strings stays under
		// 4096 bytes, while 171 goes to AllocateLargeBlock.
		if (_Count > 768614336404564650L)
		{
			ThrowArrayTooLarge();
		}
		ulong num = _Count * 24;
		void* value;
		if (num < 4096)
		{
			if (num != 0)
			{
				value = AllocateBlock(num);
			}
			else
			{
				value = null;
			}
		}
		else
		{
			value = AllocateLargeBlock(num);
		}
		return (core.@string.UTF8String*)(nint)value;
	}

	internal unsafe static AbstractNode* AllocateAbstractNodes(AbstractNodeAllocator* a, ulong _Count)
	{
		// AllocateAbstractNodes, AllocateOffsetNodes and AllocateCountedNodes all use 64-byte
		// nodes with the 288230376151711743 limit. For each of them, 63 nodes come from
		// AllocateBlock and 64 or more from AllocateLargeBlock.
		if (_Count > 288230376151711743L)
		{
			ThrowArrayTooLarge();
		}
		ulong num = _Count * 64;
		void* value;
		if (num < 4096)
		{
			if (num != 0)
			{
				value = AllocateBlock(num);
			}
			else
			{
				value = null;
			}
		}
		else
		{
			value = AllocateLargeBlock(num);
		}
		return (AbstractNode*)(nint)value;
	}

	internal unsafe static OffsetNode* AllocateOffsetNodes(OffsetNodeAllocator* a, ulong _Count)
	{
		if (_Count > 288230376151711743L)
		{
			ThrowArrayTooLarge();
		}
		ulong num = _Count * 64;
		void* value;
		if (num < 4096)
		{
			if (num != 0)
			{
				value = AllocateBlock(num);
			}
			else
			{
				value = null;
			}
		}
		else
		{
			value = AllocateLargeBlock(num);
		}
		return (OffsetNode*)(nint)value;
	}

	internal unsafe static CountedNode* AllocateCountedNodes(CountedNodeAllocator* a, ulong _Count)
	{
		if (_Count > 288230376151711743L)
		{
			ThrowArrayTooLarge();
		}
		ulong num = _Count * 64;
		void* value;
		if (num < 4096)
		{
			if (num != 0)
			{
				value = AllocateBlock(num);
			}
			else
			{
				value = null;
			}
		}
		else
		{
			value = AllocateLargeBlock(num);
		}
		return (CountedNode*)(nint)value;
	}

	internal unsafe static void ReleaseVectorStorage(VectorStorage* a)
	{
		FreeVectorBlock((VectorStorageBlock*)a);
	}

	internal unsafe static void ReleaseListStorage(ListStorage* a)
	{
		FreeListBlock((ListStorageBlock*)a);
	}

	internal unsafe static void ReleaseQueueStorage(QueueStorage* a)
	{
		FreeQueueBlock((QueueStorageBlock*)a);
	}

	/// <summary>
	/// The (object) cast makes the null test a plain reference comparison that no overloaded == on
	/// Color can change. The null test comes first, so IsValid is never read on a null colour.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsColorValid(Color color)
	{
		return (object)color != null && color.IsValid;
	}

	/// <summary>
	/// Any nonzero byte counts as active; only 0 returns false.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsTransparencyActive(byte transparency)
	{
		return transparency != 0;
	}

	/// <summary>
	/// Equality is checked first when the first colour is non-null. After that, two colours match
	/// only when both are non-null and valid and their red, green and blue components are the
	/// same. An invalid colour never matches a different instance here.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool ColorsEqual(Color color1, Color color2)
	{
		if ((object)color1 != null && color1.Equals(color2))
		{
			return true;
		}
		return (object)color1 != null && color1.IsValid && (object)color2 != null && color2.IsValid
			&& color1.Blue == color2.Blue && color1.Red == color2.Red && color1.Green == color2.Green;
	}

	/// <summary>
	/// A null settings object counts as having no override. Otherwise, either the foreground or the
	/// background surface pattern being visible is enough.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool HasPatternOverride(OverrideGraphicSettings ovgs)
	{
		return (object)ovgs != null && (ovgs.IsSurfaceForegroundPatternVisible || ovgs.IsSurfaceBackgroundPatternVisible);
	}

	/// <summary>
	/// The foreground colour wins when both patterns are visible, and the background colour is not
	/// read in that case. The result is null for a null ovgs or when neither pattern is visible;
	/// IsColorValid treats that null as invalid.
	/// </summary>
	internal static Color GetPatternColor(OverrideGraphicSettings ovgs)
	{
		Color result = null;
		if (HasPatternOverride(ovgs))
		{
			if (ovgs.IsSurfaceForegroundPatternVisible)
			{
				result = ovgs.SurfaceForegroundPatternColor;
			}
			else
			{
				result = ovgs.SurfaceBackgroundPatternColor;
			}
		}
		return result;
	}

	/// <summary>
	/// Wraps both exceptions in one ModuleLoadExceptionHandlerException, so the original load
	/// failure stays attached next to the failure raised while cleaning up after it.
	/// HandleUnloadFailure calls it from its catch block.
	/// </summary>
	internal static void ThrowNestedLoadFailure(Exception innerException, Exception nestedException)
	{
		throw new ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
	}

	internal static void ThrowModuleLoadError(string errorMessage)
	{
		throw new ModuleLoadException(errorMessage);
	}

	/// <summary>
	/// LoadNativeModule uses this overload so the ModuleLoadException carries both the stage
	/// message read from the error handle and the exception that caused it.
	/// </summary>
	internal static void ThrowModuleLoadErrorWithCause(string errorMessage, Exception innerException)
	{
		throw new ModuleLoadException(errorMessage, innerException);
	}

	/// <summary>
	/// Hands handlers to ModuleUninitializer._ModuleUninitializer.AddHandler. RegisterUnloadEvents
	/// uses it to hook up OnAppDomainUnload.
	/// </summary>
	internal static void RegisterUnloadHandler(EventHandler handler)
	{
		ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
	}

	/// <summary>
	/// True only when __scrt_native_dllmain_reason is greater than 1. Stored values of 0 and 1 both
	/// give false.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool __scrt_is_safe_for_managed_code()
	{
		return __scrt_native_dllmain_reason > 1u;
	}

	[SecuritySafeCritical]
	internal unsafe static int KeepCookieAlive(void* cookie)
	{
		GC.KeepAlive(int.MaxValue);
		return 0;
	}

	[SecuritySafeCritical]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool ShouldRunExitHandlers()
	{
		// Exit handlers run in two cases: when IsStartupComplete() holds and ra is clear, or when
		// HasExitHandlers() holds, rg is clear and native startup never ran.
		return (IsStartupComplete() && !ra) || (HasExitHandlers() && !rg && __scrt_current_native_startup_state == __scrt_native_startup_state.__scrt_native_startup_not_initialized);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsExitPending()
	{
		return ExitPending;
	}

	/// <summary>
	/// The Reset methods return each guard, counter and Progress field to its starting value: 0,
	/// false or Progress.Default. Resetting ExitGuard lets OnAppDomainUnload run its callbacks
	/// again, while a zero ExitHandlerCount makes it skip them. The order of these resets relative
	/// to an unload therefore decides whether callbacks run.
	/// </summary>
	internal static void ResetHandlerCount()
	{
		ExitHandlerCount = 0;
	}

	internal static void ResetExitGuard()
	{
		ExitGuard = 0;
	}

	internal static void ResetStartupComplete()
	{
		StartupComplete = false;
	}

	internal static void ResetInitProgress()
	{
		InitProgress = Progress.Default;
	}

	internal static void ResetUnloadProgress()
	{
		UnloadProgress = Progress.Default;
	}

	internal static void ResetCleanupProgress()
	{
		CleanupProgress = Progress.Default;
	}

	internal static void ResetShutdownProgress()
	{
		ShutdownProgress = Progress.Default;
	}

	/// <summary>
	/// The stage message is set before MarkNativeStartupInitialized, so if that call throws,
	/// GetModuleErrorMessage returns the default-appdomain text. RegisterUnloadEvents and
	/// LoadNativeModule use the same set-message-then-act order.
	/// </summary>
	[SecuritySafeCritical]
	internal unsafe static void InitLanguageSupport(LanguageSupport* a)
	{
		SetModuleErrorMessage((ErrorMessageHandle*)a, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
		MarkNativeStartupInitialized();
	}

	/// <summary>
	/// OnAppDomainUnload has the (object, EventArgs) shape, so the method group converts to the
	/// EventHandler that RegisterUnloadHandler takes. The stage message is written first, so a
	/// failure during registration is reported with the unload-events text.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static void RegisterUnloadEvents(LanguageSupport* a)
	{
		SetModuleErrorMessage((ErrorMessageHandle*)a, "The C++ module failed to load during registration for the unload events.\n");
		RegisterUnloadHandler(OnAppDomainUnload);
	}

	[SecurityCritical]
	internal static void RunAppExitCallback()
	{
		_app_exit_callback();
	}

	/// <summary>
	/// The order matters. The exit callbacks run first, and the native CRT is torn down with _cexit
	/// only if NativeInitialized was set. Startup state and NativeInitialized are then reset so the
	/// teardown cannot run a second time.
	/// </summary>
	[SecurityCritical]
	internal unsafe static int RunExitCallbacks(void* cookie)
	{
		_exit_callback();
		ra = false;
		if (NativeInitialized)
		{
			_cexit();
			__scrt_current_native_startup_state = __scrt_native_startup_state.__scrt_native_startup_not_initialized;
			NativeInitialized = false;
		}
		rg = false;
		return 0;
	}

	/// <summary>
	/// PrePrepareMethod and the reliability contract mark this handler for preparation as part of a
	/// constrained execution region. This lets it run during unload without first having to be
	/// compiled at that point.
	/// </summary>
	[PrePrepareMethod]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[SecurityCritical]
	internal static void OnAppDomainUnload(object sender, EventArgs args)
	{
		// Both conditions must hold: a nonzero ExitHandlerCount, and being the caller that swaps
		// ExitGuard from 0 to 1. A repeated or concurrent unload call sees Exchange return 1 and
		// does nothing. RunAppExitCallback therefore runs at most once until ResetExitGuard clears
		// the guard.
		if (ExitHandlerCount != 0 && Interlocked.Exchange(ref ExitGuard, 1) == 0)
		{
			// Only the caller that brings DomainCount down to zero runs RunModuleExitCallback. The app
			// exit callbacks still run before it.
			var flag = Interlocked.Decrement(ref DomainCount) == 0;
			RunAppExitCallback();
			if (flag)
			{
				RunModuleExitCallback();
			}
		}
	}

	/// <summary>
	/// Undoes the DomainCount increment from LoadNativeModule after a failed load. Any exception raised
	/// while doing so is wrapped together with the original one, so neither is lost.
	/// </summary>
	[DebuggerStepThrough]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[SecurityCritical]
	internal unsafe static void HandleUnloadFailure(LanguageSupport* a, Exception innerException)
	{
		try
		{
			// Runs the same decrement-then-callback sequence as OnAppDomainUnload, but checks
			// neither ExitHandlerCount nor ExitGuard. Example: if the failed load raised
			// DomainCount from 0 to 1, the decrement returns 0 and RunModuleExitCallback also
			// runs. If another load still holds a count, only RunAppExitCallback runs.
			var flag = Interlocked.Decrement(ref DomainCount) == 0;
			RunAppExitCallback();
			if (flag)
			{
				RunModuleExitCallback();
			}
		}
		catch (Exception nestedException)
		{
			ThrowNestedLoadFailure(innerException, nestedException);
		}
	}

	/// <summary>
	/// Must run before any SetModuleErrorMessage or GetModuleErrorMessage call on the same block,
	/// because those read the GCHandle this stores. FreeLanguageSupportHandle ends that window.
	/// </summary>
	[SecurityCritical]
	internal unsafe static LanguageSupport* CreateLanguageSupportHandle(LanguageSupport* a)
	{
		AllocateModuleErrorHandle((ErrorMessageHandle*)a);
		return a;
	}

	[SecurityCritical]
	internal unsafe static void FreeLanguageSupportHandle(LanguageSupport* a)
	{
		FreeModuleErrorHandle((ErrorMessageHandle*)a);
	}

	/// <summary>
	/// The error handle must already exist through CreateLanguageSupportHandle, because the first
	/// step writes the stage message through it. That message stays in place unless a later step
	/// replaces it.
	/// </summary>
	[DebuggerStepThrough]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[SecurityCritical]
	internal unsafe static void LoadNativeModule(LanguageSupport* a)
	{
		var flag = false;
		RuntimeHelpers.PrepareConstrainedRegions();
		try
		{
			SetModuleErrorMessage((ErrorMessageHandle*)a, "The C++ module failed to load.\n");
			// The increment sits in the finally of a constrained region, so it cannot be cut off
			// between changing DomainCount and setting the flag. The flag lets the catch undo the increment
			// only when it really happened.
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
			}
			finally
			{
				Interlocked.Increment(ref DomainCount);
				flag = true;
			}
			SetUpLanguageSupport(a);
		}
		catch (Exception ex)
		{
			// flag is false only when the exception arrived before the increment, which can come
			// only from the first SetModuleErrorMessage call. In that case DomainCount was never
			// raised and nothing is undone.
			if (flag)
			{
				HandleUnloadFailure(a, ex);
			}
			// The ModuleLoadException carries whatever message the handle holds at this point,
			// normally the text set at the top of this method. If HandleUnloadFailure throws
			// through ThrowNestedLoadFailure, that exception leaves first and this line is not
			// reached.
			ThrowModuleLoadErrorWithCause(GetModuleErrorMessage((ErrorMessageHandle*)a), ex);
		}
	}

	/// <summary>
	/// Reads the GCHandle from the block's first 8 bytes and casts its target to string. Before any
	/// SetModuleErrorMessage the target is null, so this returns null. After FreeModuleErrorHandle
	/// the slot holds 0, and converting a zero IntPtr to a GCHandle throws
	/// InvalidOperationException.
	/// </summary>
	[SecuritySafeCritical]
	internal unsafe static string GetModuleErrorMessage(ErrorMessageHandle* a)
	{
		return (string)((GCHandle)new IntPtr(*(long*)a)).Target;
	}

	/// <summary>
	/// Replaces the target of the existing handle without allocating a new one. Repeated calls keep
	/// a single handle, and the last message written wins. The same block pointer is returned.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static ErrorMessageHandle* SetModuleErrorMessage(ErrorMessageHandle* a, string t)
	{
		var handle = (GCHandle)new IntPtr(*(long*)a);
		handle.Target = t;
		return a;
	}

	/// <summary>
	/// Frees the handle and then zeroes the slot, so a later read or a second free fails on the
	/// zero instead of reaching a freed handle.
	/// </summary>
	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static void FreeModuleErrorHandle(ErrorMessageHandle* a)
	{
		var handle = (GCHandle)new IntPtr(*(long*)a);
		handle.Free();
		*(long*)a = 0L;
	}

	/// <summary>
	/// GCHandle.Alloc(null) creates a Normal handle with no target yet. Its IntPtr form is written
	/// into the block's first 8 bytes, which is where every error-handle accessor here reads it.
	/// SetModuleErrorMessage fills in the target later.
	/// </summary>
	[DebuggerStepThrough]
	[SecuritySafeCritical]
	internal unsafe static ErrorMessageHandle* AllocateModuleErrorHandle(ErrorMessageHandle* a)
	{
		IntPtr value = (IntPtr)GCHandle.Alloc(null);
		*(long*)a = (long)value;
		return a;
	}

	/// <summary>
	/// Returns the GCHandle rebuilt from ManagedHandle as a boxed value, or null when ManagedHandle
	/// is null. Callers must unbox it to GCHandle to reach the target.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static ValueType GetManagedHandleValue()
	{
		if (ManagedHandle != null)
		{
			return (ValueType)GCHandle.FromIntPtr(new IntPtr(ManagedHandle));
		}
		return null;
	}

	/// <summary>
	/// Clears ManagedHandle first, then lets AllocateManagedHandle create a handle for value.
	/// IncrementInitCount calls it only after HasManagedHandle reports false.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static void SetManagedHandleValue(object value)
	{
		ManagedHandle = null;
		AllocateManagedHandle(value);
	}

	/// <summary>
	/// True when GetManagedHandleTarget returns a non-null object. IncrementInitCount uses it to
	/// decide whether to create a handle, and BeginInitScope uses it to report whether a scope is
	/// live.
	/// </summary>
	[SecurityCritical]
	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool HasManagedHandle()
	{
		return GetManagedHandleTarget() != null;
	}

	/// <summary>
	/// The first caller creates the managed handle and resets the count. Every call then adds one,
	/// and FreeManagedHandle runs when DecrementInitCount brings the count back to zero.
	/// </summary>
	[SecurityCritical]
	[DebuggerStepThrough]
	internal static void IncrementInitCount()
	{
		if (!HasManagedHandle())
		{
			SetManagedHandleValue(new object());
			ReferenceCount = 0;
		}
		ReferenceCount++;
	}

	/// <summary>
	/// Each call must pair with an earlier IncrementInitCount. Example: at a count of 2, one call
	/// leaves 1 and the handle stays. The next call reaches 0 and runs FreeManagedHandle.
	/// </summary>
	[SecurityCritical]
	[DebuggerStepThrough]
	internal static void DecrementInitCount()
	{
		ReferenceCount--;
		if (ReferenceCount == 0)
		{
			FreeManagedHandle();
		}
	}

	/// <summary>
	/// Always raises the count first and then reports whether a managed handle exists. A matching
	/// EndInitScope is therefore needed even when this returns false. The _initatexit methods
	/// allocate their lists only when it returns true.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool BeginInitScope()
	{
		IncrementInitCount();
		return HasManagedHandle();
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal static void EndInitScope()
	{
		DecrementInitCount();
	}

	/// <summary>
	/// Returns 1 only when BeginInitScope reports a live handle. Otherwise no list is allocated and
	/// 0 comes back. The begin and end pointers start equal, so a new list holds no callbacks.
	/// </summary>
	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static int _initatexit_m()
	{
		var result = 0;
		if (BeginInitScope())
		{
			// 256 bytes hold 32 function pointers of 8 bytes each, which is why the size is set to
			// 32. The block comes from Marshal.AllocHGlobal, so it lives outside the GC heap and
			// is released only through Marshal.FreeHGlobal, after DecodePointer restores its
			// address.
			var num = Marshal.AllocHGlobal(256);
			__onexitbegin_m = (delegate*<void>*)EncodePointer((void*)num);
			__onexitend_m = __onexitbegin_m;
			__exit_list_size_m = 32uL;
			result = 1;
		}
		return result;
	}

	/// <summary>
	/// Makes the same 256-byte, 32-entry allocation for the app-domain list with the same encoded
	/// begin and end pointers. It returns 1 whether or not BeginInitScope allowed the allocation.
	/// </summary>
	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static int _initatexit_app_domain()
	{
		if (BeginInitScope())
		{
			var num = Marshal.AllocHGlobal(256);
			__onexitbegin_app_domain = (delegate*<void>*)EncodePointer((void*)num);
			__onexitend_app_domain = __onexitbegin_app_domain;
			__exit_list_size_app_domain = 32uL;
		}
		return 1;
	}

	/// <summary>
	/// typeof(ThisModule).Module is the module that defines ThisModule, so tokens resolved against
	/// this handle are looked up in that module's metadata.
	/// </summary>
	[DebuggerStepThrough]
	internal static ModuleHandle GetThisModuleHandle()
	{
		return typeof(ThisModule).Module.ModuleHandle;
	}

	/// <summary>
	/// The pointer argument holds a method metadata token in its low 32 bits, not an address. It is
	/// cut to int, resolved in this module with ResolveMethodHandle, and replaced by the real entry
	/// address from GetFunctionPointer. A token this module does not define makes
	/// ResolveMethodHandle throw.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static delegate*<void*> ResolveMethodPointer(delegate*<void*> methodToken)
	{
		return (delegate*<void*>)(void*)GetThisModuleHandle()
			.ResolveMethodHandle((int)(nint)methodToken)
			.GetFunctionPointer();
	}
}
