/*
 * Holds two kinds of static helpers side by side: load and unload bookkeeping for the module, and
 * in-place byte-order converters for fixed-layout structs. LoadModule stores a stage message in a
 * GCHandle whose 32-bit value sits at the start of a language-support block, raises the shared
 * counter bi inside a constrained finally, and then runs cq. If that fails, CleanupOnFailure
 * lowers bi again and RaiseLoadError reports the stored message. OnDomainUnload runs the exit work
 * once until exitStarted is cleared, and AcquireLock and ReleaseLock keep a nesting count for the
 * lock object. The gReverse* routines reverse the bytes of multi-byte fields at hard-coded
 * offsets, the SwapWords* routines reverse the order of 16-bit words inside 4- and 8-byte fields,
 * and some of both pick their fields from a selector stored in the struct.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;

internal partial class Module1
{
	/// <summary>
	/// OnDomainUnload sets this to 1 through Interlocked.Exchange, so only the first caller that
	/// sees 0 runs the exit work. ResetExitStarted returns it to 0 so that work can run again.
	/// </summary>
	[FixedAddressValueType]
	internal static int exitStarted;

	/// <summary>
	/// Each phase state field is set back to NotStarted by its matching Reset method; nothing else
	/// in this class reads or writes them.
	/// </summary>
	[FixedAddressValueType]
	internal static c.Progress.State phaseStateA;

	[FixedAddressValueType]
	internal static bool initializedFlag;

	[FixedAddressValueType]
	internal static c.Progress.State phaseStateB;

	/// <summary>
	/// While this is 0, OnDomainUnload returns at its first test and does no exit work.
	/// </summary>
	[FixedAddressValueType]
	internal static int moduleInitialized;

	[FixedAddressValueType]
	internal static c.Progress.State phaseStateC;

	[FixedAddressValueType]
	internal static c.Progress.State phaseStateD;

	/// <summary>
	/// Holds the raw pointer value of a GCHandle. GetLockObject turns it back into a boxed
	/// GCHandle, and null stands for no handle.
	/// </summary>
	[FixedAddressValueType]
	internal unsafe static void* lockHandle;

	/// <summary>
	/// Counts nested AcquireLock calls. AcquireLock sets it to 0 when it creates a new lock object
	/// and then adds 1; ReleaseLock calls dg() when the count falls back to 0.
	/// </summary>
	[FixedAddressValueType]
	internal static int lockRefCount;

	/// <summary>
	/// Set to 32 by _initatexit_app_domain along with the 128-byte block that the begin and end
	/// pointers below refer to.
	/// </summary>
	[FixedAddressValueType]
	internal static uint __exit_list_size_app_domain;

	/// <summary>
	/// Both pointers hold the value returned by _encode_pointer rather than the raw AllocHGlobal
	/// address. Begin equal to end right after _initatexit_app_domain means the list starts empty.
	/// </summary>
	[FixedAddressValueType]
	internal unsafe static delegate*<void>* __onexitbegin_app_domain;

	[FixedAddressValueType]
	internal unsafe static delegate*<void>* __onexitend_app_domain;

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe void* _getFiberPtrId();

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	public static extern void _amsg_exit(int p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void __security_init_cookie();

	[SuppressUnmanagedCodeSecurity]
	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.StdCall, EntryPoint = "")]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public static extern void Sleep(uint p0);

	[SuppressUnmanagedCodeSecurity]
	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public static extern void RaiseLoadError(string p0, Exception p1);

	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public static extern void RaiseLoadError(string p0);

	[SuppressUnmanagedCodeSecurity]
	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public static extern void RaiseFatalError();

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	public static extern void RaiseNestedLoadError(Exception p0, Exception p1);

	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void RegisterUnloadHandler(EventHandler p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	public static extern void _cexit();

	/// <summary>
	/// The _initatexit_* methods store the result of this call, so any code that reads those list
	/// pointers receives the encoded form.
	/// </summary>
	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void* _encode_pointer(void* p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	public unsafe static extern void* _decode_pointer(void* p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	public unsafe static extern void* _encoded_null();

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);

	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int memcmp(void* p0, void* p1, uint p2);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	public unsafe static extern void* memset(void* p0, int p1, uint p2);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	public unsafe static extern void* memcpy(void* p0, void* p1, uint p2);

	[SuppressUnmanagedCodeSecurity]
	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern uint strlen(sbyte* p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	public unsafe static extern void delete(void* p0);

	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void* @new(uint p0);

	/// <summary>
	/// Returns false in only one case: __native_dllmain_reason is 0 or 1 and
	/// __native_vcclrit_reason is uint.MaxValue. For example, a dllmain reason of 1 with a vcclrit
	/// reason of MaxValue falls through all three tests and gives false. A dllmain reason of 2
	/// gives true at the second or third test, whatever the vcclrit reason holds.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool CanInitializeNative()
	{
		if (__native_dllmain_reason == uint.MaxValue)
		{
			return true;
		}
		if (__native_vcclrit_reason != uint.MaxValue)
		{
			return true;
		}
		if (__native_dllmain_reason != 1u && __native_dllmain_reason != 0u)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Ignores cookie and returns 0. Its signature fits the int-returning void* callbacks such as
	/// DefaultDomainExit.
	/// </summary>
	internal unsafe static int NoOpCallback(void* cookie)
	{
		GC.KeepAlive(int.MaxValue);
		return 0;
	}

	/// <summary>
	/// True when bx() holds and bf is false. Failing that, it is true when bz() holds, bh is false
	/// and the native startup state is still __uninitialized. Every other combination gives false.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool NeedsDomainInitialization()
	{
		if (bx() && !bf)
		{
			return true;
		}
		if (bz() && !bh && __native_startup_state == __enative_startup_state.__uninitialized)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// With moduleInitialized at 0, OnDomainUnload skips its exit work even if exitStarted is also
	/// 0.
	/// </summary>
	internal static void ResetModuleInitialized()
	{
		moduleInitialized = 0;
	}

	/// <summary>
	/// Clearing exitStarted lets the next OnDomainUnload that finds moduleInitialized non-zero win
	/// the exchange again and repeat the exit work.
	/// </summary>
	internal static void ResetExitStarted()
	{
		exitStarted = 0;
	}

	internal static void ResetInitializedFlag()
	{
		initializedFlag = false;
	}

	internal static void ResetPhaseStateC()
	{
		phaseStateC = c.Progress.State.NotStarted;
	}

	internal static void ResetPhaseStateB()
	{
		phaseStateB = c.Progress.State.NotStarted;
	}

	internal static void ResetPhaseStateD()
	{
		phaseStateD = c.Progress.State.NotStarted;
	}

	internal static void ResetPhaseStateA()
	{
		phaseStateA = c.Progress.State.NotStarted;
	}

	/// <summary>
	/// The message is stored before cb() runs. Any later GetHandleMessage on the same block, such
	/// as the one in LoadModule's catch, therefore names this stage until another stage replaces
	/// the text.
	/// </summary>
	internal unsafe static void InitializeDefaultDomain(c.LanguageSupport* b)
	{
		SetHandleMessage((d*)b, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
		cb();
	}

	/// <summary>
	/// Stores the stage message first, then registers OnDomainUnload through RegisterUnloadHandler,
	/// so a failure in that registration is reported with this text.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static void InitializeUnloadEvents(c.LanguageSupport* b)
	{
		SetHandleMessage((d*)b, "The C++ module failed to load during registration for the unload events.\n");
		RegisterUnloadHandler(OnDomainUnload);
	}

	internal static void RunAppExitCallbacks()
	{
		_app_exit_callback();
	}

	/// <summary>
	/// Runs _exit_callback and clears bf. If bl is set, it also calls _cexit, puts the native
	/// startup state back to __uninitialized and clears bl. It clears bh in either case and returns
	/// 0 without reading cookie.
	/// </summary>
	internal unsafe static int DefaultDomainExit(void* cookie)
	{
		_exit_callback();
		bf = false;
		// The startup state is reset here only when bl is set. Otherwise it keeps whatever value
		// it had, which NeedsDomainInitialization later compares against __uninitialized.
		if (bl)
		{
			_cexit();
			__native_startup_state = __enative_startup_state.__uninitialized;
			bl = false;
		}
		bh = false;
		return 0;
	}

	/// <summary>
	/// Runs only when moduleInitialized is non-zero and this call is the one that switches
	/// exitStarted from 0 to 1. Concurrent or repeated unload events after that do nothing until
	/// exitStarted is cleared.
	/// </summary>
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[PrePrepareMethod]
	internal static void OnDomainUnload(object source, EventArgs arguments)
	{
		if (moduleInitialized != 0 && Interlocked.Exchange(ref exitStarted, 1) == 0)
		{
			// bi is decremented and its new value tested in one atomic step before the callbacks
			// run, so exactly one caller among concurrent decrements sees 0 and calls ct().
			bool flag = Interlocked.Decrement(ref bi) == 0;
			_app_exit_callback();
			if (flag)
			{
				ct();
			}
		}
	}

	/// <summary>
	/// Mirrors the exit half of OnDomainUnload: it lowers bi, runs the app exit callbacks and calls
	/// ct() if the count reached 0. An exception thrown during that cleanup is reported together
	/// with the original failure through RaiseNestedLoadError; b is not used.
	/// </summary>
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[DebuggerStepThrough]
	internal unsafe static void CleanupOnFailure(c.LanguageSupport* b, Exception innerException)
	{
		try
		{
			bool flag = Interlocked.Decrement(ref bi) == 0;
			RunAppExitCallbacks();
			if (flag)
			{
				ct();
			}
		}
		catch (Exception nestedException)
		{
			RaiseNestedLoadError(innerException, nestedException);
		}
		catch
		{
			// A throw of an object that is not an Exception lands here, so there is no nested
			// exception object to pass.
			RaiseNestedLoadError(innerException, null);
		}
	}

	/// <summary>
	/// Registers the module by raising bi, then runs cq(b). On any failure it undoes the count if
	/// it was raised and reports the message currently stored in b's handle, which is the last
	/// stage text written there.
	/// </summary>
	[DebuggerStepThrough]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	internal unsafe static void LoadModule(c.LanguageSupport* b)
	{
		bool flag = false;
		// Prepares the constrained region so that the runtime readies the finally block below
		// before the try is entered.
		RuntimeHelpers.PrepareConstrainedRegions();
		try
		{
			SetHandleMessage((d*)b, "The C++ module failed to load.\n");
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
			}
			finally
			{
				// Placing the increment in the finally of an empty try lets the increment and the
				// flag update run together without being cut by an asynchronous abort, so flag
				// records whether bi was raised.
				Interlocked.Increment(ref bi);
				flag = true;
			}
			cq(b);
		}
		catch (Exception innerException)
		{
			// Without this check, a failure before the increment would make CleanupOnFailure lower
			// bi below its value at entry and could trigger ct() too early.
			if (flag)
			{
				CleanupOnFailure(b, innerException);
			}
			// GetHandleMessage reads whatever text was stored last, possibly a later stage's
			// message rather than the generic one set at the start of this method.
			RaiseLoadError(GetHandleMessage((d*)b), innerException);
		}
		catch
		{
			if (flag)
			{
				CleanupOnFailure(b, null);
			}
			RaiseLoadError(GetHandleMessage((d*)b), (Exception)null);
		}
	}

	/// <summary>
	/// Allocates the message handle in place and returns the same pointer. DestructLanguageSupport
	/// must run later to free that handle.
	/// </summary>
	internal unsafe static c.LanguageSupport* ConstructLanguageSupport(c.LanguageSupport* b)
	{
		AllocHandle((d*)b);
		return b;
	}

	internal unsafe static void DestructLanguageSupport(c.LanguageSupport* b)
	{
		FreeHandle((d*)b);
	}

	/// <summary>
	/// Allocates a GCHandle with a null target and writes its value, as a 32-bit int, into the
	/// first four bytes at b. SetHandleMessage, GetHandleMessage and FreeHandle all read the handle
	/// back from that slot.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static d* AllocHandle(d* b)
	{
		IntPtr intPtr = (IntPtr)GCHandle.Alloc(null);
		*(int*)b = intPtr.ToInt32();
		return b;
	}

	/// <summary>
	/// Rebuilds the handle from the 32-bit slot, frees it and writes 0 into the slot. The slot must
	/// hold a value written by AllocHandle, and no handle call may follow until AllocHandle runs
	/// again.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static void FreeHandle(d* b)
	{
		GCHandle gCHandle = (GCHandle)new IntPtr(*(int*)b);
		gCHandle.Free();
		*(int*)b = 0;
	}

	/// <summary>
	/// Replaces the handle's target with t, so only the latest message is kept. Returns b so that
	/// calls can be chained.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static d* SetHandleMessage(d* b, string t)
	{
		GCHandle gCHandle = (GCHandle)new IntPtr(*(int*)b);
		string value = t;
		gCHandle.Target = value;
		return b;
	}

	/// <summary>
	/// Returns the handle's current target cast to string, or null if no message has been set since
	/// AllocHandle.
	/// </summary>
	internal unsafe static string GetHandleMessage(d* b)
	{
		return (string)((GCHandle)new IntPtr(*(int*)b)).Target;
	}

	/// <summary>
	/// Returns the GCHandle boxed as a ValueType when lockHandle is set, or null when it is not.
	/// Callers must unbox it to reach the target.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static System.ValueType GetLockObject()
	{
		if (lockHandle != null)
		{
			IntPtr value = new IntPtr(lockHandle);
			return GCHandle.FromIntPtr(value);
		}
		return null;
	}

	/// <summary>
	/// True when df() returns a non-null value; AcquireLock and TryAcquireLock use this as their
	/// test for whether the lock exists.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	[DebuggerStepThrough]
	internal static bool IsLockCreated()
	{
		return df() != null;
	}

	/// <summary>
	/// Creates and registers a lock object on first use, resetting the nesting count to 0, then
	/// adds 1. Example: on a fresh start the first call gives a count of 1 and a second call gives
	/// 2.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static void AcquireLock()
	{
		if (!IsLockCreated())
		{
			object value = new object();
			// lockHandle is cleared before de() receives the new object, so no stale handle value
			// survives into the new lock.
			lockHandle = null;
			de(value);
			lockRefCount = 0;
		}
		lockRefCount++;
	}

	/// <summary>
	/// Adds to the nesting count even when the lock could not be created. A false result therefore
	/// still leaves lockRefCount raised by one.
	/// </summary>
	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool TryAcquireLock()
	{
		AcquireLock();
		return IsLockCreated();
	}

	/// <summary>
	/// Each call undoes one AcquireLock. Example: two acquires followed by two releases call dg()
	/// once, on the second release, when the count reaches 0.
	/// </summary>
	[DebuggerStepThrough]
	internal static void ReleaseLock()
	{
		lockRefCount--;
		if (lockRefCount == 0)
		{
			dg();
		}
	}

	/// <summary>
	/// Only when the lock is obtained does it allocate the 128-byte list block, store its encoded
	/// address in both bq and br (so the list starts empty), set bp to 32 and return 1. Otherwise
	/// it returns 0 and leaves those fields unchanged.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static int _initatexit_m()
	{
		bool flag = true;
		int result = 0;
		if (TryAcquireLock() == flag)
		{
			// AllocHGlobal throws OutOfMemoryException on failure, so this method never stores a
			// null block.
			IntPtr intPtr = Marshal.AllocHGlobal(128);
			bq = (delegate*<void>*)_encode_pointer(intPtr.ToPointer());
			br = bq;
			bp = 32u;
			result = 1;
		}
		return result;
	}

	/// <summary>
	/// Same setup as _initatexit_m, but for the app-domain list fields. It returns 1 whether or not
	/// the lock was obtained.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static int _initatexit_app_domain()
	{
		bool flag = true;
		if (TryAcquireLock() == flag)
		{
			IntPtr intPtr = Marshal.AllocHGlobal(128);
			__onexitbegin_app_domain = (delegate*<void>*)_encode_pointer(intPtr.ToPointer());
			__onexitend_app_domain = __onexitbegin_app_domain;
			__exit_list_size_app_domain = 32u;
		}
		return 1;
	}

	/// <summary>
	/// Takes the module that defines c.ThisModule, which is the module ResolveFunctionPointer
	/// resolves tokens against.
	/// </summary>
	[DebuggerStepThrough]
	internal static ModuleHandle GetThisModuleHandle()
	{
		return typeof(c.ThisModule).Module.ModuleHandle;
	}

	/// <summary>
	/// The argument is not called. Its value is cast to an int and treated as a metadata method
	/// token in this module, and the native entry point of the resolved method is returned as a
	/// callable pointer.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static delegate*<void*> ResolveFunctionPointer(delegate*<void*> methodToken)
	{
		RuntimeMethodHandle methodHandle = GetThisModuleHandle().ResolveMethodHandle((int)methodToken);
		IntPtr intPtr = methodHandle.GetFunctionPointer();
		return (delegate*<void*>)intPtr.ToPointer();
	}

	/// <summary>
	/// Reverses length bytes in place with length/2 swaps; an odd middle byte stays put, and a
	/// length of 0 or 1 does nothing. Example: 11 22 33 44 becomes 44 33 22 11. Reversing twice
	/// restores the input, so one routine converts in either direction.
	/// </summary>
	internal unsafe static void gReverseBytes(byte* pSrc, ushort length)
	{
		for (ushort num = 0; num < length / 2; num = (ushort)(num + 1))
		{
			byte b = pSrc[length - num - 1];
			pSrc[length - num - 1] = pSrc[num];
			pSrc[num] = b;
		}
	}

	internal static void MyAssert()
	{
	}

	/// <summary>
	/// MyAssert is called only for non-zero b; CONTROL_ERROR(0) in the switch default returns
	/// without calling it.
	/// </summary>
	internal static void CONTROL_ERROR(int b)
	{
		if (b != 0)
		{
			MyAssert();
		}
	}

	/// <summary>
	/// The layout is 16 four-byte values at 0..63, then 8 blocks of 16 bytes holding four 4-byte
	/// values at 64..191, then 8 four-byte values at 192..223. Example: j = 2 reverses offsets 96,
	/// 100, 104 and 108.
	/// </summary>
	internal unsafe static void gReverseTTechValsMeasModule(TTechValsMeasModule* pStruct)
	{
		for (int i = 0; i < 16; i++)
		{
			gReverseBytes((byte*)((byte*)pStruct + i * 4), 4);
		}
		for (int j = 0; j < 8; j = unchecked(j + 1))
		{
			gReverseBytes((byte*)((byte*)pStruct + 64 + j * 16), 4);
			gReverseBytes((byte*)((byte*)pStruct + 64 + j * 16 + 4), 4);
			gReverseBytes((byte*)((byte*)pStruct + 64 + j * 16 + 8), 4);
			gReverseBytes((byte*)((byte*)pStruct + 64 + j * 16 + 12), 4);
		}
		for (int k = 0; k < 8; k = unchecked(k + 1))
		{
			gReverseBytes((byte*)((byte*)pStruct + 192 + k * 4), 4);
		}
	}

	/// <summary>
	/// Uses the same 224-byte layout and offsets as gReverseTTechValsMeasModule.
	/// SwapWordsTFirstValsMeasModule walks the same regions at word level.
	/// </summary>
	internal unsafe static void gReverseTFirstValsMeasModule(TFirstValsMeasModule* pStruct)
	{
		for (int i = 0; i < 16; i++)
		{
			gReverseBytes((byte*)((byte*)pStruct + i * 4), 4);
		}
		for (int j = 0; j < 8; j = unchecked(j + 1))
		{
			gReverseBytes((byte*)((byte*)pStruct + 64 + j * 16), 4);
			gReverseBytes((byte*)((byte*)pStruct + 64 + j * 16 + 4), 4);
			gReverseBytes((byte*)((byte*)pStruct + 64 + j * 16 + 8), 4);
			gReverseBytes((byte*)((byte*)pStruct + 64 + j * 16 + 12), 4);
		}
		for (int k = 0; k < 8; k = unchecked(k + 1))
		{
			gReverseBytes((byte*)((byte*)pStruct + 192 + k * 4), 4);
		}
	}

	/// <summary>
	/// Two 4-byte values at offsets 0 and 4, eight bytes in all; gReverseTCalibrValue uses the same
	/// layout.
	/// </summary>
	internal unsafe static void gReverseTCalibrNominal(TCalibrNominal* pStruct)
	{
		gReverseBytes((byte*)pStruct, 4);
		gReverseBytes((byte*)pStruct + 4, 4);
	}

	internal unsafe static void gReverseTCalibrValue(TCalibrValue* pStruct)
	{
		gReverseBytes((byte*)pStruct, 4);
		gReverseBytes((byte*)pStruct + 4, 4);
	}

	/// <summary>
	/// Three 2-byte values at 0, 2 and 4.
	/// </summary>
	internal unsafe static void gReverseTVersionInfo(TVersionInfo* pStruct)
	{
		gReverseBytes((byte*)pStruct, 2);
		gReverseBytes((byte*)pStruct + 2, 2);
		gReverseBytes((byte*)pStruct + 4, 2);
	}

	/// <summary>
	/// Only the words at 0 and 6 are reversed; bytes 2..5 are left as they are.
	/// </summary>
	internal unsafe static void gReverseTSerialCtrl(TSerialCtrl* pStruct)
	{
		gReverseBytes((byte*)pStruct, 2);
		gReverseBytes((byte*)pStruct + 6, 2);
	}

	internal unsafe static void gReverseTDeviceStatus(TDeviceStatus* pStruct)
	{
		gReverseBytes((byte*)pStruct, 2);
		gReverseBytes((byte*)pStruct + 2, 2);
	}

	/// <summary>
	/// The logical config spans 0..3107, which ends with the 2-byte value at 3106, so the values
	/// block starts at 3108.
	/// </summary>
	internal unsafe static void gReverseTExtendModule(TExtendModule* pStruct)
	{
		gReverseTLogicalConfig_IM((TLogicalConfig_IM*)pStruct);
		gReverseTLogicalValues_IM((TLogicalValues_IM*)((byte*)pStruct + 3108));
	}

	/// <summary>
	/// 32 channels of 80 bytes fill 0..2559, and 8 pipe configs of 68 bytes fill 2560..3103. Bytes
	/// 3104..3105 are not touched, and a 2-byte value sits at 3106.
	/// </summary>
	internal unsafe static void gReverseTLogicalConfig_IM(TLogicalConfig_IM* pStruct)
	{
		for (int i = 0; i < 32; i++)
		{
			gReverseTSecondValMeasChanel_IM((TSecondValMeasChanel_IM*)((byte*)pStruct + i * 80));
		}
		for (int j = 0; j < 8; j = unchecked(j + 1))
		{
			gReverseTPipeConfig_IM((TPipeConfig_IM*)((byte*)pStruct + 2560 + j * 68));
		}
		gReverseBytes((byte*)pStruct + 3106, 2);
	}

	/// <summary>
	/// The channel kind is a single byte, so reading it needs no byte-order care: 3 selects the G
	/// layout and any other value selects the TP layout. Both layouts start at offset 24.
	/// </summary>
	internal unsafe static void gReverseTSecondValMeasChanel_IM(TSecondValMeasChanel_IM* pStruct)
	{
		if (*(byte*)pStruct == 3)
		{
			gReverseTGMeasChanel_IM((TGMeasChanel_IM*)((byte*)pStruct + 24));
		}
		else
		{
			gReverseTTPMeasChanel_IM((TTPMeasChanel_IM*)((byte*)pStruct + 24));
		}
	}

	/// <summary>
	/// Seven 4-byte values at 0..27, then a TVortical_IM of six 4-byte values at 28..51.
	/// </summary>
	internal unsafe static void gReverseTGMeasChanel_IM(TGMeasChanel_IM* pStruct)
	{
		gReverseBytes((byte*)pStruct, 4);
		gReverseBytes((byte*)pStruct + 4, 4);
		gReverseBytes((byte*)pStruct + 8, 4);
		gReverseBytes((byte*)pStruct + 12, 4);
		gReverseBytes((byte*)pStruct + 16, 4);
		gReverseBytes((byte*)pStruct + 20, 4);
		gReverseBytes((byte*)pStruct + 24, 4);
		gReverseTVortical_IM((TVortical_IM*)((byte*)pStruct + 28));
	}

	internal unsafe static void gReverseTTPMeasChanel_IM(TTPMeasChanel_IM* pStruct)
	{
		gReverseBytes((byte*)pStruct, 4);
		gReverseBytes((byte*)pStruct + 4, 4);
		gReverseBytes((byte*)pStruct + 8, 4);
		gReverseBytes((byte*)pStruct + 12, 4);
		gReverseBytes((byte*)pStruct + 16, 4);
		gReverseBytes((byte*)pStruct + 20, 4);
	}

	internal unsafe static void gReverseTVortical_IM(TVortical_IM* pStruct)
	{
		gReverseBytes((byte*)pStruct, 4);
		gReverseBytes((byte*)pStruct + 4, 4);
		gReverseBytes((byte*)pStruct + 8, 4);
		gReverseBytes((byte*)pStruct + 12, 4);
		gReverseBytes((byte*)pStruct + 16, 4);
		gReverseBytes((byte*)pStruct + 20, 4);
	}

	/// <summary>
	/// The first four bytes are left alone. Two TP pipe channels sit at 4 and 12, eight bytes
	/// apart, and the G pipe channel starts at 20.
	/// </summary>
	internal unsafe static void gReverseTPipeConfig_IM(TPipeConfig_IM* pStruct)
	{
		gReverseTCfgTPPipeChanel_IM((TCfgTPPipeChanel_IM*)((byte*)pStruct + 4));
		gReverseTCfgTPPipeChanel_IM((TCfgTPPipeChanel_IM*)((byte*)pStruct + 12));
		gReverseTCfgGPipeChanel_IM((TCfgGPipeChanel_IM*)((byte*)pStruct + 20));
	}

	/// <summary>
	/// Only the 4-byte value at offset 4 is reversed; the first four bytes are not touched.
	/// </summary>
	internal unsafe static void gReverseTCfgTPPipeChanel_IM(TCfgTPPipeChanel_IM* pStruct)
	{
		gReverseBytes((byte*)pStruct + 4, 4);
	}

	/// <summary>
	/// Reverses the values at 24, 28, 32 and 40, plus the 20-byte properties block at 4..23. Bytes
	/// 0..3 and 36..39 are not touched, and the call order does not matter because no region
	/// overlaps another.
	/// </summary>
	internal unsafe static void gReverseTCfgGPipeChanel_IM(TCfgGPipeChanel_IM* pStruct)
	{
		gReverseBytes((byte*)pStruct + 24, 4);
		gReverseBytes((byte*)pStruct + 28, 4);
		gReverseBytes((byte*)pStruct + 32, 4);
		gReverseTSUProperties_IM((TSUProperties_IM*)((byte*)pStruct + 4));
		gReverseBytes((byte*)pStruct + 40, 4);
	}

	/// <summary>
	/// Five 4-byte values, 20 bytes in all, which matches the 20-byte stride of the properties
	/// array in gReverseTYesProtect.
	/// </summary>
	internal unsafe static void gReverseTSUProperties(TSUProperties* pStruct)
	{
		CONTROL_ERROR(1);
		gReverseBytes((byte*)pStruct, 4);
		gReverseBytes((byte*)pStruct + 4, 4);
		gReverseBytes((byte*)pStruct + 8, 4);
		gReverseBytes((byte*)pStruct + 12, 4);
		gReverseBytes((byte*)pStruct + 16, 4);
	}

	internal unsafe static void gReverseTSUProperties_IM(TSUProperties_IM* pStruct)
	{
		CONTROL_ERROR(1);
		gReverseBytes((byte*)pStruct, 4);
		gReverseBytes((byte*)pStruct + 4, 4);
		gReverseBytes((byte*)pStruct + 8, 4);
		gReverseBytes((byte*)pStruct + 12, 4);
		gReverseBytes((byte*)pStruct + 16, 4);
	}

	/// <summary>
	/// 32 four-byte values at 0..127, 32 two-byte values at 128..191, and 32 eight-byte values at
	/// 192..447, 448 bytes in all. That total is where gReverseTLogicalValues_IM starts its pipe
	/// array.
	/// </summary>
	internal unsafe static void gReverseTSecondValues_IM(TSecondValues* pStruct)
	{
		for (int i = 0; i < 32; i++)
		{
			gReverseBytes((byte*)((byte*)pStruct + i * 4), 4);
		}
		for (int j = 0; j < 32; j = unchecked(j + 1))
		{
			gReverseBytes((byte*)((byte*)pStruct + 128 + j * 2), 2);
		}
		for (int k = 0; k < 32; k = unchecked(k + 1))
		{
			gReverseBytes((byte*)((byte*)pStruct + 192 + k * 8), 8);
		}
	}

	/// <summary>
	/// The second-values block takes bytes 0..447. It is followed by 8 pipe records of 44 bytes
	/// each at 448..799.
	/// </summary>
	internal unsafe static void gReverseTLogicalValues_IM(TLogicalValues_IM* pStruct)
	{
		gReverseTSecondValues_IM((TSecondValues*)pStruct);
		for (int i = 0; i < 8; i++)
		{
			gReverseTPipeValues_IM((TPipeValues_IM*)((byte*)pStruct + 448 + i * 44));
		}
	}

	/// <summary>
	/// Bytes 0..7 are left as they are. Two 4-byte values come next, then three 8-byte values at
	/// 16, 24 and 32, then a 2-byte value at 40.
	/// </summary>
	internal unsafe static void gReverseTPipeValues_IM(TPipeValues_IM* pStruct)
	{
		gReverseBytes((byte*)pStruct + 8, 4);
		gReverseBytes((byte*)pStruct + 12, 4);
		gReverseBytes((byte*)pStruct + 16, 8);
		gReverseBytes((byte*)pStruct + 24, 8);
		gReverseBytes((byte*)pStruct + 32, 8);
		gReverseBytes((byte*)pStruct + 40, 2);
	}

	internal unsafe static void gReverseTPhysMean(TPhysMean* pStruct)
	{
		gReverseBytes((byte*)pStruct + 34, 2);
	}

	internal unsafe static void gReverseTUseChanel(TUseChanel* pStruct)
	{
		CONTROL_ERROR(1);
		gReverseBytes((byte*)pStruct, 4);
	}

	internal unsafe static void gReverseTMeasTP(TMeasTP* pStruct)
	{
		gReverseBytes((byte*)pStruct, 4);
	}

	/// <summary>
	/// The 4-byte head at offset 0 decides whether the TMeasTP at +4 is converted. When ReadOrWrite
	/// is non-zero the head is reversed before its low four bits are tested; when it is 0 the head
	/// is tested first and reversed afterward. Either way the test sees the head in the order it
	/// has before a zero call and after a non-zero call.
	/// </summary>
	internal unsafe static void gReverseTTPMeasChanel(TTPMeasChanel* pStruct, int TorP, int ReadOrWrite)
	{
		if (ReadOrWrite != 0)
		{
			gReverseTUseChanel((TUseChanel*)pStruct);
		}
		if (TorP != 0)
		{
			// TorP non-zero accepts head kinds 0..2 and TorP zero accepts 0..4. Example: a low
			// nibble of 4 converts the value at +4 only when TorP is 0.
			if ((uint)(*(int*)pStruct & 0xF) < 3u)
			{
				gReverseTMeasTP((TMeasTP*)((byte*)pStruct + 4));
			}
		}
		else if ((uint)(*(int*)pStruct & 0xF) < 5u)
		{
			gReverseTMeasTP((TMeasTP*)((byte*)pStruct + 4));
		}
		if (ReadOrWrite == 0)
		{
			gReverseTUseChanel((TUseChanel*)pStruct);
		}
	}

	/// <summary>
	/// Converts the TTPMeasChanel part at 0..7 first, then the extra 4-byte value at 8.
	/// </summary>
	internal unsafe static void gReverseTPMeasChanel(TPMeasChanel* pStruct, int TorP, int ReadOrWrite)
	{
		gReverseTTPMeasChanel((TTPMeasChanel*)pStruct, TorP, ReadOrWrite);
		gReverseBytes((byte*)pStruct + 8, 4);
	}

	/// <summary>
	/// Reverses one 2-byte value at 2 and six 4-byte values at 4..27. Bytes 0..1 and 28..35 of the
	/// 36-byte stride used in gReverseTYesProtect are not touched.
	/// </summary>
	internal unsafe static void gReverseTConfigWi(TConfigWi* pStruct, int ReadOrWrite)
	{
		gReverseBytes((byte*)pStruct + 2, 2);
		gReverseBytes((byte*)pStruct + 4, 4);
		gReverseBytes((byte*)pStruct + 8, 4);
		gReverseBytes((byte*)pStruct + 12, 4);
		gReverseBytes((byte*)pStruct + 16, 4);
		gReverseBytes((byte*)pStruct + 20, 4);
		gReverseBytes((byte*)pStruct + 24, 4);
	}

	/// <summary>
	/// Offsets 4..27 are reversed while the first four bytes are left alone. That keeps the type
	/// byte gReverseTYesProtect tests at offset 0 readable.
	/// </summary>
	internal unsafe static void gReverseTVortical(TVortical* pStruct)
	{
		gReverseBytes((byte*)pStruct + 4, 4);
		gReverseBytes((byte*)pStruct + 8, 4);
		gReverseBytes((byte*)pStruct + 12, 4);
		gReverseBytes((byte*)pStruct + 16, 4);
		gReverseBytes((byte*)pStruct + 20, 4);
		gReverseBytes((byte*)pStruct + 24, 4);
	}

	internal unsafe static void gReverseTMeasG(TMeasG* pStruct, int ReadOrWrite)
	{
		gReverseBytes((byte*)pStruct, 4);
		gReverseBytes((byte*)pStruct + 4, 4);
		gReverseBytes((byte*)pStruct + 8, 4);
		gReverseBytes((byte*)pStruct + 12, 4);
	}

	/// <summary>
	/// Uses the same before-or-after ordering of the head as gReverseTTPMeasChanel. A low nibble of
	/// 6 skips the four values at +4; any other kind converts them.
	/// </summary>
	internal unsafe static void gReverseTGMeasChanel(TGMeasChanel* pStruct, int ReadOrWrite)
	{
		if (ReadOrWrite != 0)
		{
			gReverseTUseChanel((TUseChanel*)pStruct);
		}
		if ((*(int*)pStruct & 0xF) != 6)
		{
			gReverseTMeasG((TMeasG*)((byte*)pStruct + 4), ReadOrWrite);
		}
		if (ReadOrWrite == 0)
		{
			gReverseTUseChanel((TUseChanel*)pStruct);
		}
	}

	internal unsafe static void gReverseTCfg(TCfg* pStruct)
	{
		CONTROL_ERROR(1);
		gReverseBytes((byte*)pStruct, 4);
	}

	/// <summary>
	/// The 56-byte record holds the 4-byte TCfg at 0, a TP channel at 4 tested with TorP 1, a P
	/// channel at 12 tested with TorP 0, a G channel at 24, and three 4-byte values at 44, 48 and
	/// 52.
	/// </summary>
	internal unsafe static void gReverseTPipeConfig(TPipeConfig* pStruct, int ReadOrWrite)
	{
		gReverseTCfg((TCfg*)pStruct);
		gReverseBytes((byte*)pStruct + 44, 4);
		gReverseBytes((byte*)pStruct + 48, 4);
		gReverseBytes((byte*)pStruct + 52, 4);
		gReverseTTPMeasChanel((TTPMeasChanel*)((byte*)pStruct + 4), 1, ReadOrWrite);
		gReverseTPMeasChanel((TPMeasChanel*)((byte*)pStruct + 12), 0, ReadOrWrite);
		gReverseTGMeasChanel((TGMeasChanel*)((byte*)pStruct + 24), ReadOrWrite);
	}

	/// <summary>
	/// Reverses the words at 0, 2 and 4 and at 10; bytes 6..9 are not touched.
	/// </summary>
	internal unsafe static void gReverseTConstParams(TConstParams* pStruct)
	{
		CONTROL_ERROR(1);
		for (int i = 0; i < 3; i++)
		{
			gReverseBytes((byte*)((byte*)pStruct + i * 2), 2);
		}
		gReverseBytes((byte*)pStruct + 10, 2);
	}

	/// <summary>
	/// 64 four-byte values at 0..255 and 64 two-byte values at 256..383, handled pairwise in one
	/// loop. Example: i = 5 reverses offsets 20 and 266.
	/// </summary>
	internal unsafe static void gReverseTCompareControlInfo(TCompareControlInfo* pStruct)
	{
		CONTROL_ERROR(1);
		for (int i = 0; i < 64; i++)
		{
			gReverseBytes((byte*)pStruct + i * 4, 4);
			gReverseBytes((byte*)pStruct + 256 + i * 2, 2);
		}
	}

	internal unsafe static void gReverseTGasParams(TGasParams* pStruct)
	{
		gReverseBytes((byte*)pStruct, 4);
		gReverseBytes((byte*)pStruct + 4, 4);
		gReverseBytes((byte*)pStruct + 8, 4);
		gReverseBytes((byte*)pStruct + 12, 4);
	}

	internal unsafe static void gReverseTDescrExtParam(TDescrExtParam* pStruct)
	{
		CONTROL_ERROR(1);
		gReverseBytes((byte*)pStruct, 2);
	}

	/// <summary>
	/// The 2-byte descriptor at +14 holds the selector, so it goes through the same before-or-after
	/// ordering as the channel heads: it is reversed first when ReadOrWrite is non-zero and last
	/// when it is 0. The switch therefore always reads it in one consistent order.
	/// </summary>
	internal unsafe static void gReverseTConfigExtParam(TConfigExtParam* pStruct, int ReadOrWrite)
	{
		if (ReadOrWrite != 0)
		{
			gReverseTDescrExtParam((TDescrExtParam*)((byte*)pStruct + 14));
		}
		// The selector is bits 1..3 of the descriptor. Example: 0x0006 gives (6 >> 1) & 7 = 3,
		// which selects the G channel at +16.
		switch ((*(ushort*)((byte*)pStruct + 14) >> 1) & 7u)
		{
		case 0u:
			gReverseTTPMeasChanel((TTPMeasChanel*)((byte*)pStruct + 16), 1, ReadOrWrite);
			gReverseBytes((byte*)pStruct + 24, 4);
			gReverseBytes((byte*)pStruct + 28, 4);
			break;
		case 1u:
		case 2u:
		case 4u:
			gReverseTPMeasChanel((TPMeasChanel*)((byte*)pStruct + 16), 0, ReadOrWrite);
			gReverseBytes((byte*)pStruct + 28, 4);
			gReverseBytes((byte*)pStruct + 32, 4);
			break;
		case 3u:
			gReverseTGMeasChanel((TGMeasChanel*)((byte*)pStruct + 16), ReadOrWrite);
			break;
		case 5u:
			break;
		// Selector values 6 and 7 fall here and leave every field at +16 onward unconverted.
		default:
			CONTROL_ERROR(0);
			break;
		}
		if (ReadOrWrite == 0)
		{
			gReverseTDescrExtParam((TDescrExtParam*)((byte*)pStruct + 14));
		}
	}

	internal unsafe static void gReverseHourDateReset(HourDateReset* pStruct)
	{
		CONTROL_ERROR(1);
		gReverseBytes((byte*)pStruct, 4);
	}

	/// <summary>
	/// 80 four-byte entries in three runs: 32 at 0..127, 16 at 128..191 and 32 at 192..319. That
	/// puts the end at byte 320.
	/// </summary>
	internal unsafe static void gReverseTHourDateReset(THourDateReset* pStruct)
	{
		for (int i = 0; i < 32; i++)
		{
			gReverseHourDateReset((HourDateReset*)((byte*)pStruct + i * 4));
		}
		for (int j = 0; j < 16; j = unchecked(j + 1))
		{
			gReverseHourDateReset((HourDateReset*)((byte*)pStruct + 128 + j * 4));
		}
		for (int k = 0; k < 32; k = unchecked(k + 1))
		{
			gReverseHourDateReset((HourDateReset*)((byte*)pStruct + 192 + k * 4));
		}
	}

	/// <summary>
	/// Reverses the words at 0, 2, 4 and 8; bytes 6..7 and 10..11 of the 12-byte stride are not
	/// touched.
	/// </summary>
	internal unsafe static void gReverseTLineCtrl(TLineCtrl* pStruct)
	{
		gReverseBytes((byte*)pStruct, 2);
		gReverseBytes((byte*)pStruct + 2, 2);
		gReverseBytes((byte*)pStruct + 4, 2);
		gReverseBytes((byte*)pStruct + 8, 2);
	}

	/// <summary>
	/// Three line blocks of 12 bytes fill 0..35, and the hour/date block fills 36..355. Bytes
	/// 356..359 are skipped, then a 4-byte value at 360 and a 2-byte value at 364 follow.
	/// </summary>
	internal unsafe static void gReverseTInternalConfig(TInternalConfig* pStruct)
	{
		for (int i = 0; i < 3; i++)
		{
			gReverseTLineCtrl((TLineCtrl*)((byte*)pStruct + i * 12));
		}
		gReverseTHourDateReset((THourDateReset*)((byte*)pStruct + 36));
		gReverseBytes((byte*)pStruct + 360, 4);
		gReverseBytes((byte*)pStruct + 364, 2);
	}

	internal unsafe static void gReverseTNoProtect(TNoProtect* pStruct)
	{
		gReverseBytes((byte*)pStruct, 4);
		gReverseBytes((byte*)pStruct + 4, 4);
		gReverseBytes((byte*)pStruct + 8, 4);
	}

	/// <summary>
	/// The sections follow one another: 32×36 = 1152 bytes of Wi configs, then 32×56 pipe configs
	/// to 2944, 32×36 ext params to 4096, 96×8 pairs to 4864, and 32×28 G channels to 5760. The
	/// 20-byte properties start at 5856, and the compare block starts at 6176.
	/// </summary>
	internal unsafe static void gReverseTYesProtect(TYesProtect* pStruct, int ReadOrWrite)
	{
		for (int i = 0; i < 32; i++)
		{
			gReverseTConfigWi((TConfigWi*)((byte*)pStruct + i * 36), ReadOrWrite);
		}
		for (int j = 0; j < 32; j = unchecked(j + 1))
		{
			gReverseTPipeConfig((TPipeConfig*)((byte*)pStruct + 1152 + j * 56), ReadOrWrite);
		}
		for (int k = 0; k < 32; k = unchecked(k + 1))
		{
			gReverseTConfigExtParam((TConfigExtParam*)((byte*)pStruct + 2944 + k * 36), ReadOrWrite);
		}
		// Each 8-byte entry is two separate 4-byte values, not one 8-byte value.
		for (int l = 0; l < 96; l = unchecked(l + 1))
		{
			gReverseBytes((byte*)pStruct + 4096 + l * 8, 4);
			gReverseBytes((byte*)pStruct + 4096 + l * 8 + 4, 4);
		}
		for (int m = 0; m < 32; m = unchecked(m + 1))
		{
			// The one-byte kind at the start of each 28-byte channel picks the work: 2 reverses
			// only the 4-byte value at +4, 3 reverses offsets 4..27 through gReverseTVortical, and
			// any other value leaves the entry as it is.
			if (*(byte*)((byte*)pStruct + 4864 + m * 28) == 2)
			{
				gReverseBytes((byte*)pStruct + 4864 + m * 28 + 4, 4);
			}
			else if (*(byte*)((byte*)pStruct + 4864 + m * 28) == 3)
			{
				gReverseTVortical((TVortical*)((byte*)pStruct + 4864 + m * 28));
			}
		}
		for (int n = 0; n < 16; n = unchecked(n + 1))
		{
			gReverseTSUProperties((TSUProperties*)((byte*)pStruct + 5856 + n * 20));
		}
		gReverseTCompareControlInfo((TCompareControlInfo*)((byte*)pStruct + 6176));
	}

	internal unsafe static void gReverseTAllSystemConfig(TAllSystemConfig* pStruct, int ReadOrWrite)
	{
		gReverseTYesProtect((TYesProtect*)pStruct, ReadOrWrite);
	}

	/// <summary>
	/// 64 two-byte values, 128 bytes.
	/// </summary>
	internal unsafe static void gReverseTExtDevicesList(TExtDevicesList* pStruct)
	{
		CONTROL_ERROR(1);
		for (int i = 0; i < 64; i++)
		{
			gReverseBytes((byte*)((byte*)pStruct + i * 2), 2);
		}
	}

	/// <summary>
	/// Six consecutive 2-byte values at 0..11; the middle two are written as a loop.
	/// </summary>
	internal unsafe static void gReverseTCheckSumms(TCheckSumms* pStruct)
	{
		gReverseBytes((byte*)pStruct, 2);
		gReverseBytes((byte*)pStruct + 2, 2);
		for (int i = 0; i < 2; i++)
		{
			gReverseBytes((byte*)pStruct + 4 + i * 2, 2);
		}
		gReverseBytes((byte*)pStruct + 8, 2);
		gReverseBytes((byte*)pStruct + 10, 2);
	}

	/// <summary>
	/// 36 two-byte values starting at offset 10 (10..81). gReversetSOST_KONT_READ does the same
	/// starting at 12.
	/// </summary>
	internal unsafe static void gReversetSOST_KONT_WRITE(tSOST_KONT_WRITE* pStruct)
	{
		for (int i = 0; i < 36; i++)
		{
			gReverseBytes((byte*)pStruct + 10 + i * 2, 2);
		}
	}

	internal unsafe static void gReversefTIMEOUTS(fTIMEOUTS* pStruct)
	{
		gReverseBytes((byte*)pStruct, 2);
		gReverseBytes((byte*)pStruct + 2, 2);
	}

	internal unsafe static void gReversetSOST_KONT_READ(tSOST_KONT_READ* pStruct)
	{
		for (int i = 0; i < 36; i++)
		{
			gReverseBytes((byte*)pStruct + 12 + i * 2, 2);
		}
	}

	internal unsafe static void gReverseTFilters(TFilters* pStruct)
	{
		gReverseBytes((byte*)pStruct, 2);
		gReverseBytes((byte*)pStruct + 2, 2);
		gReverseBytes((byte*)pStruct + 4, 2);
		gReverseBytes((byte*)pStruct + 6, 2);
		gReverseBytes((byte*)pStruct + 8, 2);
		gReverseBytes((byte*)pStruct + 10, 2);
	}

	internal unsafe static void gReverseTGasParamsAccess(TGasParamsAccess* pStruct)
	{
		CONTROL_ERROR(1);
		gReverseBytes((byte*)pStruct, 2);
	}

	internal unsafe static void gReverseTRegistrator(TRegistrator* pStruct)
	{
		CONTROL_ERROR(1);
		gReverseBytes((byte*)pStruct, 2);
	}

	internal unsafe static void gReversetSOST_SHIM_WRITE(tSOST_SHIM_WRITE* pStruct)
	{
		for (int i = 0; i < 4; i++)
		{
			gReverseBytes((byte*)pStruct + 4 + i * 4, 4);
		}
	}

	/// <summary>
	/// Reverses the words at 6, 8 and 10; bytes 0..5 are not touched.
	/// </summary>
	internal unsafe static void gReverseTModbusValueType(TModbusValueType* pStruct)
	{
		gReverseBytes((byte*)pStruct + 6, 2);
		gReverseBytes((byte*)pStruct + 8, 2);
		gReverseBytes((byte*)pStruct + 10, 2);
	}

	/// <summary>
	/// A 36-byte common header is followed by four 1152-byte records. Example: record 2 starts at
	/// 36 + 2×1152 = 2340.
	/// </summary>
	internal unsafe static void gReverseTModbusDataRecord_Warm(TModbusDataRecord_Warm* pStruct)
	{
		gReverseTModbusDataRecordCommon2((TModbusDataRecordCommon2*)pStruct);
		for (byte b = 0; b < 4; b = (byte)(b + 1))
		{
			gReverseTModbusDataRecordOne_Warm((TModbusDataRecordOne_Warm*)((byte*)pStruct + 36 + b * 1152));
		}
	}

	/// <summary>
	/// Reverses one 2-byte value at 6, one 8-byte value at 12 and four 2-byte values at 20..27.
	/// Bytes 28..35 are not touched before the records begin at 36.
	/// </summary>
	internal unsafe static void gReverseTModbusDataRecordCommon2(TModbusDataRecordCommon2* pStruct)
	{
		gReverseBytes((byte*)pStruct + 6, 2);
		gReverseBytes((byte*)pStruct + 12, 8);
		for (byte b = 0; b < 4; b = (byte)(b + 1))
		{
			gReverseBytes((byte*)pStruct + 20 + b * 2, 2);
		}
	}

	/// <summary>
	/// The sections add up to the 1152-byte stride: 8×16 to 128, 8×10 words to 288, 8×24 to 480,
	/// 8×3 words to 528, 8×4 to 560, 8×3 words to 608, 8×60 to 1088, and 8×8 to 1152.
	/// </summary>
	internal unsafe static void gReverseTModbusDataRecordOne_Warm(TModbusDataRecordOne_Warm* pStruct)
	{
		for (byte b = 0; b < 8; b = (byte)(b + 1))
		{
			gReverse_tPipeWarmWorking((tPipeWarmWorking*)((byte*)pStruct + b * 16));
		}
		for (byte b2 = 0; b2 < 8; b2 = (byte)(b2 + 1))
		{
			for (byte b3 = 0; b3 < 10; b3 = (byte)(b3 + 1))
			{
				gReverseBytes((byte*)pStruct + 128 + b2 * 20 + b3 * 2, 2);
			}
		}
		for (byte b4 = 0; b4 < 8; b4 = (byte)(b4 + 1))
		{
			gReverse_tWiWorking((tWiWorking*)((byte*)pStruct + 288 + b4 * 24));
		}
		for (byte b5 = 0; b5 < 8; b5 = (byte)(b5 + 1))
		{
			for (byte b6 = 0; b6 < 3; b6 = (byte)(b6 + 1))
			{
				gReverseBytes((byte*)pStruct + 480 + b5 * 6 + b6 * 2, 2);
			}
		}
		for (byte b7 = 0; b7 < 8; b7 = (byte)(b7 + 1))
		{
			gReverseBytes((byte*)pStruct + 528 + b7 * 4, 4);
		}
		for (byte b8 = 0; b8 < 8; b8 = (byte)(b8 + 1))
		{
			for (byte b9 = 0; b9 < 3; b9 = (byte)(b9 + 1))
			{
				gReverseBytes((byte*)pStruct + 560 + b8 * 6 + b9 * 2, 2);
			}
		}
		for (byte b10 = 0; b10 < 8; b10 = (byte)(b10 + 1))
		{
			gReverseTWarmItog((TWarmItog*)((byte*)pStruct + 608 + b10 * 60));
		}
		for (byte b11 = 0; b11 < 8; b11 = (byte)(b11 + 1))
		{
			gReverseBytes((byte*)pStruct + 1088 + b11 * 8, 8);
		}
	}

	internal unsafe static void gReverse_tPipeWarmWorking(tPipeWarmWorking* pStruct)
	{
		gReverseBytes((byte*)pStruct, 4);
		gReverseBytes((byte*)pStruct + 4, 4);
		gReverseBytes((byte*)pStruct + 8, 4);
		gReverseBytes((byte*)pStruct + 12, 4);
	}

	internal unsafe static void gReverse_tWiWorking(tWiWorking* pStruct)
	{
		gReverseBytes((byte*)pStruct, 4);
		gReverseBytes((byte*)pStruct + 4, 4);
		gReverseBytes((byte*)pStruct + 8, 4);
		gReverseBytes((byte*)pStruct + 12, 4);
		gReverseBytes((byte*)pStruct + 16, 4);
		gReverseBytes((byte*)pStruct + 20, 4);
	}

	/// <summary>
	/// Two 8-byte values, one 4-byte value at 16, then five 8-byte values at 20..59, which matches
	/// the 60-byte stride used for this record.
	/// </summary>
	internal unsafe static void gReverseTWarmItog(TWarmItog* pStruct)
	{
		gReverseBytes((byte*)pStruct, 8);
		gReverseBytes((byte*)pStruct + 8, 8);
		gReverseBytes((byte*)pStruct + 16, 4);
		gReverseBytes((byte*)pStruct + 20, 8);
		gReverseBytes((byte*)pStruct + 28, 8);
		gReverseBytes((byte*)pStruct + 36, 8);
		gReverseBytes((byte*)pStruct + 44, 8);
		gReverseBytes((byte*)pStruct + 52, 8);
	}

	/// <summary>
	/// Same header as the warm record, followed by four 536-byte gas records starting at 36.
	/// </summary>
	internal unsafe static void gReverseTModbusDataRecord_Gas(TModbusDataRecord_Gas* pStruct)
	{
		gReverseTModbusDataRecordCommon2((TModbusDataRecordCommon2*)pStruct);
		for (byte b = 0; b < 4; b = (byte)(b + 1))
		{
			gReverseTModbusDataRecordOne_Gas((TModbusDataRecordOne_Gas*)((byte*)pStruct + 36 + b * 536));
		}
	}

	/// <summary>
	/// The sections add up to the 536-byte stride: 4×48 to 192, 4×9 words to 264, 8×4 to 296, 8×3
	/// words to 344, 4×32 to 472, and 8×8 to 536.
	/// </summary>
	internal unsafe static void gReverseTModbusDataRecordOne_Gas(TModbusDataRecordOne_Gas* pStruct)
	{
		for (byte b = 0; b < 4; b = (byte)(b + 1))
		{
			gReverse_tPipeGasWorking((tPipeGasWorking*)((byte*)pStruct + b * 48));
		}
		for (byte b2 = 0; b2 < 4; b2 = (byte)(b2 + 1))
		{
			for (byte b3 = 0; b3 < 9; b3 = (byte)(b3 + 1))
			{
				gReverseBytes((byte*)pStruct + 192 + b2 * 18 + b3 * 2, 2);
			}
		}
		for (byte b4 = 0; b4 < 8; b4 = (byte)(b4 + 1))
		{
			gReverseBytes((byte*)pStruct + 264 + b4 * 4, 4);
		}
		for (byte b5 = 0; b5 < 8; b5 = (byte)(b5 + 1))
		{
			for (byte b6 = 0; b6 < 3; b6 = (byte)(b6 + 1))
			{
				gReverseBytes((byte*)pStruct + 296 + b5 * 6 + b6 * 2, 2);
			}
		}
		for (byte b7 = 0; b7 < 4; b7 = (byte)(b7 + 1))
		{
			gReverse_tPipeGasItog((tPipeGasItog*)((byte*)pStruct + 344 + b7 * 32));
		}
		for (byte b8 = 0; b8 < 8; b8 = (byte)(b8 + 1))
		{
			gReverseBytes((byte*)pStruct + 472 + b8 * 8, 8);
		}
	}

	internal unsafe static void gReverse_tPipeGasWorking(tPipeGasWorking* pStruct)
	{
		gReverseBytes((byte*)pStruct, 4);
		gReverseBytes((byte*)pStruct + 4, 4);
		gReverseBytes((byte*)pStruct + 8, 4);
		gReverseBytes((byte*)pStruct + 12, 4);
		gReverseBytes((byte*)pStruct + 16, 4);
		gReverseBytes((byte*)pStruct + 20, 4);
		gReverseBytes((byte*)pStruct + 24, 4);
		gReverseBytes((byte*)pStruct + 28, 4);
		gReverseBytes((byte*)pStruct + 32, 4);
		gReverseBytes((byte*)pStruct + 36, 4);
		gReverseBytes((byte*)pStruct + 40, 4);
		gReverseBytes((byte*)pStruct + 44, 4);
	}

	internal unsafe static void gReverse_tPipeGasItog(tPipeGasItog* pStruct)
	{
		gReverseBytes((byte*)pStruct, 8);
		gReverseBytes((byte*)pStruct + 8, 8);
		gReverseBytes((byte*)pStruct + 16, 8);
		gReverseBytes((byte*)pStruct + 24, 8);
	}

	internal unsafe static void gReverseTBarPressurInfo(TBarPressurInfo* pStruct)
	{
		gReverseBytes((byte*)pStruct, 4);
		gReverseBytes((byte*)pStruct + 4, 4);
	}

	/// <summary>
	/// Any non-zero SkipHead leaves the device list, internal config, gas params and registrator
	/// (offsets 12 to 657) unconverted. The blocks from 658 onward are converted in every call.
	/// </summary>
	internal unsafe static void gReverseTCompatibleData(TCompatibleData* pStruct, byte SkipHead)
	{
		if (SkipHead == 0)
		{
			gReverseTExtDevicesList((TExtDevicesList*)((byte*)pStruct + 12));
			gReverseTInternalConfig((TInternalConfig*)((byte*)pStruct + 268));
			gReverseTGasParams((TGasParams*)((byte*)pStruct + 640));
			gReverseTRegistrator((TRegistrator*)((byte*)pStruct + 656));
		}
		gReverseTGasParamsAccess((TGasParamsAccess*)((byte*)pStruct + 658));
		gReverseTConstParams((TConstParams*)((byte*)pStruct + 704));
		gReverseTNoProtect((TNoProtect*)((byte*)pStruct + 716));
		gReverseTBarPressurInfo((TBarPressurInfo*)((byte*)pStruct + 728));
	}

	internal unsafe static void gReversefCONFIG(fCONFIG* pStruct)
	{
		gReverseBytes((byte*)pStruct + 36, 2);
		gReverseBytes((byte*)pStruct + 38, 2);
		gReverseBytes((byte*)pStruct + 40, 2);
		gReverseBytes((byte*)pStruct + 42, 2);
	}

	internal unsafe static void gReverseTWatchDogCtrl(TWatchDogCtrl* pStruct)
	{
		gReverseBytes((byte*)pStruct, 2);
		gReverseBytes((byte*)pStruct + 2, 2);
		gReverseBytes((byte*)pStruct + 4, 2);
		gReverseBytes((byte*)pStruct + 6, 2);
	}

	internal unsafe static void gReverseTSecondValuesMeasModule(TSecondValues* pStruct)
	{
		for (int i = 0; i < 32; i++)
		{
			gReverseBytes((byte*)((byte*)pStruct + i * 4), 4);
		}
		for (int j = 0; j < 32; j = unchecked(j + 1))
		{
			gReverseBytes((byte*)((byte*)pStruct + 128 + j * 2), 2);
		}
		for (int k = 0; k < 32; k = unchecked(k + 1))
		{
			gReverseBytes((byte*)((byte*)pStruct + 192 + k * 8), 8);
		}
	}

	/// <summary>
	/// Eight arrays of 32 four-byte values sit back to back, 128 bytes apart, from 1084. Each pass
	/// of the loop converts element i of all eight, and the registrator follows at 1980 + 128 =
	/// 2108.
	/// </summary>
	internal unsafe static void gReverseTShortConfig(TShortConfig* pStruct)
	{
		gReverseTConstParams((TConstParams*)((byte*)pStruct + 1024));
		for (int i = 0; i < 32; i++)
		{
			gReverseBytes((byte*)pStruct + 1084 + i * 4, 4);
			gReverseBytes((byte*)pStruct + 1212 + i * 4, 4);
			gReverseBytes((byte*)pStruct + 1340 + i * 4, 4);
			gReverseBytes((byte*)pStruct + 1468 + i * 4, 4);
			gReverseBytes((byte*)pStruct + 1596 + i * 4, 4);
			gReverseBytes((byte*)pStruct + 1724 + i * 4, 4);
			gReverseBytes((byte*)pStruct + 1852 + i * 4, 4);
			gReverseBytes((byte*)pStruct + 1980 + i * 4, 4);
		}
		gReverseTRegistrator((TRegistrator*)((byte*)pStruct + 2108));
	}

	/// <summary>
	/// Two 8-byte entries, each with three 2-byte values; bytes 6..7 of each entry are not touched.
	/// </summary>
	internal unsafe static void gReverseTArchAllInfoModbus(TArchAllInfoModbus* pStruct)
	{
		for (byte b = 0; b < 2; b = (byte)(b + 1))
		{
			gReverseBytes((byte*)pStruct + b * 8, 2);
			gReverseBytes((byte*)pStruct + b * 8 + 2, 2);
			gReverseBytes((byte*)pStruct + b * 8 + 4, 2);
		}
	}

	internal unsafe static void gReverseTFlashFilePreHeader(TFlashFilePreHeader* pStruct)
	{
		gReverseBytes((byte*)pStruct + 56, 2);
		gReverseBytes((byte*)pStruct + 58, 2);
		gReverseBytes((byte*)pStruct + 60, 2);
		gReverseBytes((byte*)pStruct + 62, 2);
		gReverseBytes((byte*)pStruct + 64, 2);
		gReverseBytes((byte*)pStruct + 66, 2);
		gReverseBytes((byte*)pStruct + 68, 2);
		gReverseBytes((byte*)pStruct + 70, 2);
		gReverseBytes((byte*)pStruct + 80, 2);
	}

	internal unsafe static void gReverseTComplexArchive(TComplexArchive* pStruct)
	{
		gReverseBytes((byte*)pStruct + 26, 2);
		gReverseBytes((byte*)pStruct + 28, 2);
		gReverseBytes((byte*)pStruct + 32, 2);
	}

	/// <summary>
	/// The four regions do not overlap, so the order of these calls, with 212 after 222, does not
	/// change the result.
	/// </summary>
	internal unsafe static void gReverseTModemServerInfo(TModemServerInfo* pStruct)
	{
		gReverseBytes((byte*)pStruct + 168, 4);
		gReverseBytes((byte*)pStruct + 216, 2);
		gReverseBytes((byte*)pStruct + 222, 2);
		gReverseBytes((byte*)pStruct + 212, 4);
	}

	internal unsafe static void gReverseTCommPortStatistic(TCommPortStatistic* pStruct)
	{
		gReverseBytes((byte*)pStruct, 4);
		gReverseBytes((byte*)pStruct + 4, 4);
		gReverseBytes((byte*)pStruct + 8, 4);
		gReverseBytes((byte*)pStruct + 12, 4);
		gReverseBytes((byte*)pStruct + 16, 4);
		gReverseBytes((byte*)pStruct + 20, 4);
		gReverseBytes((byte*)pStruct + 24, 4);
		gReverseBytes((byte*)pStruct + 28, 4);
	}

	/// <summary>
	/// The first word is read before it is reversed, so the test uses its value as it was on entry.
	/// Example: an entry value of 65 converts the 4-byte value at +4, while 66 leaves it alone.
	/// </summary>
	internal unsafe static void gReverseTWriteParam(TWriteParam* pStruct)
	{
		ushort num = *(ushort*)pStruct;
		gReverseBytes((byte*)pStruct, 2);
		gReverseBytes((byte*)pStruct + 2, 2);
		if (num <= 65)
		{
			gReverseBytes((byte*)pStruct + 4, 4);
		}
	}

	/// <summary>
	/// cnt counts 16-bit words, not bytes; the order of the words is reversed while the bytes
	/// inside each word are kept. Example: cnt 4 turns words w0 w1 w2 w3 into w3 w2 w1 w0. Combined
	/// with a byte swap inside each word, this gives the full reverse that gReverseBytes produces.
	/// </summary>
	internal unsafe static void SwapWords(void* pStruct, byte cnt)
	{
		for (byte b = 0; b < cnt / 2; b = (byte)(b + 1))
		{
			ushort num = *(ushort*)((byte*)pStruct + (cnt - b - 1) * 2);
			*(ushort*)((byte*)pStruct + (cnt - b - 1) * 2) = *(ushort*)((byte*)pStruct + b * 2);
			*(ushort*)((byte*)pStruct + b * 2) = num;
		}
	}

	/// <summary>
	/// Four 4-byte values at 0, 4, 8 and 12 make up the 16-byte block that
	/// SwapWordsTFirstValsMeasModule steps through at offset 64.
	/// </summary>
	internal unsafe static void SwapWordsTFreqFirstValMeasModule(TFreqFirstValMeasModule* pStruct)
	{
		SwapWords(pStruct, 2);
		SwapWords((byte*)pStruct + 4, 2);
		SwapWords((byte*)pStruct + 8, 2);
		SwapWords((byte*)pStruct + 12, 2);
	}

	internal unsafe static void SwapWordsTNoProtect(TNoProtect* pStruct)
	{
		SwapWords(pStruct, 2);
		SwapWords((byte*)pStruct + 4, 2);
		SwapWords((byte*)pStruct + 8, 2);
	}

	/// <summary>
	/// Word-level counterpart of gReverseTFirstValsMeasModule, over the same three regions at 0, 64
	/// and 192.
	/// </summary>
	internal unsafe static void SwapWordsTFirstValsMeasModule(TFirstValsMeasModule* pStruct)
	{
		for (ushort num = 0; num < 16; num = (ushort)(num + 1))
		{
			SwapWords((byte*)pStruct + num * 4, 2);
		}
		for (ushort num3 = 0; num3 < 8; num3 = (ushort)(num3 + 1))
		{
			SwapWordsTFreqFirstValMeasModule((TFreqFirstValMeasModule*)((byte*)pStruct + 64 + num3 * 16));
		}
		for (ushort num2 = 0; num2 < 8; num2 = (ushort)(num2 + 1))
		{
			SwapWords((byte*)pStruct + 192 + num2 * 4, 2);
		}
	}

	internal unsafe static void SwapWordsHourDateReset(HourDateReset* pStruct)
	{
		SwapWords(pStruct, 2);
	}

	internal unsafe static void SwapWordsTHourDateReset(THourDateReset* pStruct)
	{
		for (ushort num = 0; num < 32; num = (ushort)(num + 1))
		{
			SwapWordsHourDateReset((HourDateReset*)((byte*)pStruct + num * 4));
		}
		for (ushort num2 = 0; num2 < 16; num2 = (ushort)(num2 + 1))
		{
			SwapWordsHourDateReset((HourDateReset*)((byte*)pStruct + 128 + num2 * 4));
		}
		for (ushort num3 = 0; num3 < 32; num3 = (ushort)(num3 + 1))
		{
			SwapWordsHourDateReset((HourDateReset*)((byte*)pStruct + 192 + num3 * 4));
		}
	}

	/// <summary>
	/// Only fields of four bytes or more need a word swap, so the 2-byte line fields and the value
	/// at 364, which gReverseTInternalConfig reverses, are left out.
	/// </summary>
	internal unsafe static void SwapWordsTInternalConfig(TInternalConfig* pStruct)
	{
		SwapWordsTHourDateReset((THourDateReset*)((byte*)pStruct + 36));
		SwapWords((byte*)pStruct + 360, 2);
	}

	internal unsafe static void SwapWordsTGasParams(TGasParams* pStruct)
	{
		SwapWords(pStruct, 2);
		SwapWords((byte*)pStruct + 4, 2);
		SwapWords((byte*)pStruct + 8, 2);
		SwapWords((byte*)pStruct + 12, 2);
	}

	internal unsafe static void SwapWordsTGasParamsAccess(TGasParamsAccess* pStruct)
	{
	}

	internal unsafe static void SwapWordsTRegistrator(TRegistrator* pStruct)
	{
		pStruct = null;
	}

	internal unsafe static void SwapWordsTConfigWi(TConfigWi* pStruct)
	{
		SwapWords((byte*)pStruct + 4, 2);
		SwapWords((byte*)pStruct + 8, 2);
		SwapWords((byte*)pStruct + 12, 2);
		SwapWords((byte*)pStruct + 16, 2);
		SwapWords((byte*)pStruct + 20, 2);
		SwapWords((byte*)pStruct + 24, 2);
	}

	internal unsafe static void SwapWordsTCfg(TCfg* pStruct)
	{
		SwapWords(pStruct, 2);
	}

	internal unsafe static void SwapWordsTPMeasChanel(TPMeasChanel* pStruct, byte TorP, byte StructNotReversed, byte IsMustReverseByteOrder)
	{
		SwapWordsTTPMeasChanel((TTPMeasChanel*)pStruct, TorP, StructNotReversed, IsMustReverseByteOrder);
		SwapWords((byte*)pStruct + 8, 2);
	}

	/// <summary>
	/// Uses the same offsets as gReverseTPipeConfig. The two byte flags are passed unchanged to
	/// each channel routine.
	/// </summary>
	internal unsafe static void SwapWordsTPipeConfig(TPipeConfig* pStruct, byte StructNotReversed, byte IsMustReverseByteOrder)
	{
		SwapWordsTCfg((TCfg*)pStruct);
		SwapWordsTTPMeasChanel((TTPMeasChanel*)((byte*)pStruct + 4), 1, StructNotReversed, IsMustReverseByteOrder);
		SwapWordsTPMeasChanel((TPMeasChanel*)((byte*)pStruct + 12), 0, StructNotReversed, IsMustReverseByteOrder);
		SwapWordsTGMeasChanel((TGMeasChanel*)((byte*)pStruct + 24), StructNotReversed, IsMustReverseByteOrder);
		SwapWords((byte*)pStruct + 44, 2);
		SwapWords((byte*)pStruct + 48, 2);
		SwapWords((byte*)pStruct + 52, 2);
	}

	/// <summary>
	/// Two 4-byte values per 8-byte entry, matching the 96 pairs at 4096 in the full config.
	/// </summary>
	internal unsafe static void SwapWordsTIRChanel(TIRChanel* pStruct)
	{
		SwapWords(pStruct, 2);
		SwapWords((byte*)pStruct + 4, 2);
	}

	/// <summary>
	/// Swaps the six values at 4..27. Unlike gReverseTYesProtect, no kind byte is checked here, so
	/// every channel is treated the same way.
	/// </summary>
	internal unsafe static void SwapWordsTGChanel(TGChanel* pStruct)
	{
		SwapWords((byte*)pStruct + 4, 2);
		SwapWords((byte*)pStruct + 8, 2);
		SwapWords((byte*)pStruct + 12, 2);
		SwapWords((byte*)pStruct + 16, 2);
		SwapWords((byte*)pStruct + 20, 2);
		SwapWords((byte*)pStruct + 24, 2);
	}

	internal unsafe static void SwapWordsTSUProperties(TSUProperties* pStruct)
	{
		SwapWords(pStruct, 2);
		SwapWords((byte*)pStruct + 4, 2);
		SwapWords((byte*)pStruct + 8, 2);
		SwapWords((byte*)pStruct + 12, 2);
		SwapWords((byte*)pStruct + 16, 2);
	}

	/// <summary>
	/// Covers the first 2944 bytes of the full config: the Wi configs and the pipe configs.
	/// </summary>
	internal unsafe static void SwapWordsTYesProtectPart1(TYesProtectPart1* pStruct, byte StructNotReversed, byte IsMustReverseByteOrder)
	{
		for (ushort num = 0; num < 32; num = (ushort)(num + 1))
		{
			SwapWordsTConfigWi((TConfigWi*)((byte*)pStruct + num * 36));
		}
		for (ushort num2 = 0; num2 < 32; num2 = (ushort)(num2 + 1))
		{
			SwapWordsTPipeConfig((TPipeConfig*)((byte*)pStruct + 1152 + num2 * 56), StructNotReversed, IsMustReverseByteOrder);
		}
	}

	/// <summary>
	/// Each offset here is the full config's offset minus 2944: 4096 → 1152, 4864 → 1920, 5856 →
	/// 2912 and 6176 → 3232. Running Part1 on the start of the config and Part2 at its offset 2944
	/// therefore covers the same fields as SwapWordsTYesProtect.
	/// </summary>
	internal unsafe static void SwapWordsTYesProtectPart2(TYesProtectPart2* pStruct, byte StructNotReversed, byte IsMustReverseByteOrder)
	{
		for (ushort num = 0; num < 32; num = (ushort)(num + 1))
		{
			SwapWordsTConfigExtParam((TConfigExtParam*)((byte*)pStruct + num * 36), StructNotReversed, IsMustReverseByteOrder);
		}
		for (ushort num2 = 0; num2 < 96; num2 = (ushort)(num2 + 1))
		{
			SwapWordsTIRChanel((TIRChanel*)((byte*)pStruct + 1152 + num2 * 8));
		}
		for (ushort num3 = 0; num3 < 32; num3 = (ushort)(num3 + 1))
		{
			SwapWordsTGChanel((TGChanel*)((byte*)pStruct + 1920 + num3 * 28));
		}
		for (ushort num4 = 0; num4 < 16; num4 = (ushort)(num4 + 1))
		{
			SwapWordsTSUProperties((TSUProperties*)((byte*)pStruct + 2912 + num4 * 20));
		}
		for (ushort num5 = 0; num5 < 64; num5 = (ushort)(num5 + 1))
		{
			SwapWords((byte*)pStruct + 3232 + num5 * 4, 2);
		}
	}

	internal unsafe static void SwapWordsTYesProtect(TYesProtect* pStruct, byte StructNotReversed, byte IsMustReverseByteOrder)
	{
		for (ushort num = 0; num < 32; num = (ushort)(num + 1))
		{
			SwapWordsTConfigWi((TConfigWi*)((byte*)pStruct + num * 36));
		}
		for (ushort num2 = 0; num2 < 32; num2 = (ushort)(num2 + 1))
		{
			SwapWordsTPipeConfig((TPipeConfig*)((byte*)pStruct + 1152 + num2 * 56), StructNotReversed, IsMustReverseByteOrder);
		}
		for (ushort num3 = 0; num3 < 32; num3 = (ushort)(num3 + 1))
		{
			SwapWordsTConfigExtParam((TConfigExtParam*)((byte*)pStruct + 2944 + num3 * 36), StructNotReversed, IsMustReverseByteOrder);
		}
		for (ushort num4 = 0; num4 < 96; num4 = (ushort)(num4 + 1))
		{
			SwapWordsTIRChanel((TIRChanel*)((byte*)pStruct + 4096 + num4 * 8));
		}
		for (ushort num5 = 0; num5 < 32; num5 = (ushort)(num5 + 1))
		{
			SwapWordsTGChanel((TGChanel*)((byte*)pStruct + 4864 + num5 * 28));
		}
		for (ushort num6 = 0; num6 < 16; num6 = (ushort)(num6 + 1))
		{
			SwapWordsTSUProperties((TSUProperties*)((byte*)pStruct + 5856 + num6 * 20));
		}
		// Only the 64 four-byte values of the compare block at 6176 need swapping; its 2-byte
		// values at 6432..6559 are unaffected by a word swap.
		for (ushort num7 = 0; num7 < 64; num7 = (ushort)(num7 + 1))
		{
			SwapWords((byte*)pStruct + 6176 + num7 * 4, 2);
		}
	}

	internal unsafe static void SwapWordsTAllSystemConfig(TAllSystemConfig* pStruct, byte StructNotReversed, byte IsMustReverseByteOrder)
	{
		SwapWordsTYesProtect((TYesProtect*)pStruct, StructNotReversed, IsMustReverseByteOrder);
	}

	internal unsafe static void SwapWordsTModbusDataRecord_Warm(TModbusDataRecord_Warm* pStruct)
	{
		SwapWordsTModbusDataRecordCommon2((TModbusDataRecordCommon2*)pStruct);
		for (byte b = 0; b < 4; b = (byte)(b + 1))
		{
			SwapWordsTModbusDataRecordOne_Warm((TModbusDataRecordOne_Warm*)((byte*)pStruct + 36 + b * 1152));
		}
	}

	internal unsafe static void SwapWordsTModbusDataRecord_Gas(TModbusDataRecord_Gas* pStruct)
	{
		SwapWordsTModbusDataRecordCommon2((TModbusDataRecordCommon2*)pStruct);
		for (byte b = 0; b < 4; b = (byte)(b + 1))
		{
			SwapWordsTModbusDataRecordOne_Gas((TModbusDataRecordOne_Gas*)((byte*)pStruct + 36 + b * 536));
		}
	}

	/// <summary>
	/// The 8-byte value at 12 is its only field longer than two bytes, so cnt 4 reverses its four
	/// words.
	/// </summary>
	internal unsafe static void SwapWordsTModbusDataRecordCommon2(TModbusDataRecordCommon2* pStruct)
	{
		SwapWords((byte*)pStruct + 12, 4);
	}

	/// <summary>
	/// Skips the 2-byte arrays at 128, 480 and 560, which a word swap would not change, and the
	/// 8-byte values at 1088.
	/// </summary>
	internal unsafe static void SwapWordsTModbusDataRecordOne_Warm(TModbusDataRecordOne_Warm* pStruct)
	{
		for (byte b = 0; b < 8; b = (byte)(b + 1))
		{
			SwapWordstPipeWarmWorking((tPipeWarmWorking*)((byte*)pStruct + b * 16));
		}
		for (byte b2 = 0; b2 < 8; b2 = (byte)(b2 + 1))
		{
			SwapWordstWiWorking((tWiWorking*)((byte*)pStruct + 288 + b2 * 24));
		}
		for (byte b3 = 0; b3 < 8; b3 = (byte)(b3 + 1))
		{
			// This swaps 2 words, that is 4 bytes, at each 4-byte step.
			SwapWords((byte*)pStruct + 528 + b3 * 4, 2);
		}
		for (byte b4 = 0; b4 < 8; b4 = (byte)(b4 + 1))
		{
			SwapWordsTWarmItog((TWarmItog*)((byte*)pStruct + 608 + b4 * 60));
		}
	}

	internal unsafe static void SwapWordstPipeWarmWorking(tPipeWarmWorking* pStruct)
	{
		SwapWords(pStruct, 2);
		SwapWords((byte*)pStruct + 4, 2);
		SwapWords((byte*)pStruct + 8, 2);
		SwapWords((byte*)pStruct + 12, 2);
	}

	internal unsafe static void SwapWordstWiWorking(tWiWorking* pStruct)
	{
		SwapWords(pStruct, 2);
		SwapWords((byte*)pStruct + 4, 2);
		SwapWords((byte*)pStruct + 8, 2);
		SwapWords((byte*)pStruct + 12, 2);
		SwapWords((byte*)pStruct + 16, 2);
		SwapWords((byte*)pStruct + 20, 2);
	}

	/// <summary>
	/// 8-byte values use cnt 4 and the 4-byte value at 16 uses cnt 2, following the field sizes in
	/// gReverseTWarmItog.
	/// </summary>
	internal unsafe static void SwapWordsTWarmItog(TWarmItog* pStruct)
	{
		SwapWords(pStruct, 4);
		SwapWords((byte*)pStruct + 8, 4);
		SwapWords((byte*)pStruct + 16, 2);
		SwapWords((byte*)pStruct + 20, 4);
		SwapWords((byte*)pStruct + 28, 4);
		SwapWords((byte*)pStruct + 36, 4);
		SwapWords((byte*)pStruct + 44, 4);
		SwapWords((byte*)pStruct + 52, 4);
	}

	/// <summary>
	/// As with the warm record, only sections holding 4- or 8-byte values are visited; the 2-byte
	/// runs at 192 and 296 are skipped.
	/// </summary>
	internal unsafe static void SwapWordsTModbusDataRecordOne_Gas(TModbusDataRecordOne_Gas* pStruct)
	{
		for (byte b = 0; b < 4; b = (byte)(b + 1))
		{
			SwapWordstPipeGasWorking((tPipeGasWorking*)((byte*)pStruct + b * 48));
		}
		for (byte b2 = 0; b2 < 8; b2 = (byte)(b2 + 1))
		{
			SwapWords((byte*)pStruct + 264 + b2 * 4, 2);
		}
		for (byte b3 = 0; b3 < 4; b3 = (byte)(b3 + 1))
		{
			SwapWordstPipeGasItog((tPipeGasItog*)((byte*)pStruct + 344 + b3 * 32));
		}
	}

	internal unsafe static void SwapWordstPipeGasWorking(tPipeGasWorking* pStruct)
	{
		SwapWords(pStruct, 2);
		SwapWords((byte*)pStruct + 4, 2);
		SwapWords((byte*)pStruct + 8, 2);
		SwapWords((byte*)pStruct + 12, 2);
		SwapWords((byte*)pStruct + 16, 2);
		SwapWords((byte*)pStruct + 20, 2);
		SwapWords((byte*)pStruct + 24, 2);
		SwapWords((byte*)pStruct + 28, 2);
		SwapWords((byte*)pStruct + 32, 2);
		SwapWords((byte*)pStruct + 36, 2);
		SwapWords((byte*)pStruct + 40, 2);
		SwapWords((byte*)pStruct + 44, 2);
	}

	/// <summary>
	/// Four 8-byte values, each with its four words reversed.
	/// </summary>
	internal unsafe static void SwapWordstPipeGasItog(tPipeGasItog* pStruct)
	{
		SwapWords(pStruct, 4);
		SwapWords((byte*)pStruct + 8, 4);
		SwapWords((byte*)pStruct + 16, 4);
		SwapWords((byte*)pStruct + 24, 4);
	}

	internal unsafe static void SwapWordsTBarPressurInfo(TBarPressurInfo* pStruct)
	{
		SwapWords(pStruct, 2);
		SwapWords((byte*)pStruct + 4, 2);
	}

	/// <summary>
	/// The device list and the const params hold only 2-byte values, so word swapping has nothing
	/// to change in them and they are not visited.
	/// </summary>
	internal unsafe static void SwapWordsTCompatibleData(TCompatibleData* pStruct, byte SkipHead)
	{
		SwapWordsTInternalConfig((TInternalConfig*)((byte*)pStruct + 268));
		SwapWordsTGasParams((TGasParams*)((byte*)pStruct + 640));
		SwapWordsTGasParamsAccess((TGasParamsAccess*)((byte*)pStruct + 658));
		SwapWordsTRegistrator((TRegistrator*)((byte*)pStruct + 656));
		SwapWordsTNoProtect((TNoProtect*)((byte*)pStruct + 716));
		SwapWordsTBarPressurInfo((TBarPressurInfo*)((byte*)pStruct + 728));
	}

	/// <summary>
	/// Only the 4-byte fields at 168 and 212 are swapped; the 2-byte values at 216 and 222 are left
	/// alone.
	/// </summary>
	internal unsafe static void SwapWordsModemServerInfo(TModemServerInfo* pStruct)
	{
		SwapWords((byte*)pStruct + 168, 2);
		SwapWords((byte*)pStruct + 212, 2);
	}

	internal unsafe static void SwapWordsTCommPortStatistic(TCommPortStatistic* pStruct)
	{
		SwapWords(pStruct, 2);
		SwapWords((byte*)pStruct + 4, 2);
		SwapWords((byte*)pStruct + 8, 2);
		SwapWords((byte*)pStruct + 12, 2);
		SwapWords((byte*)pStruct + 16, 2);
		SwapWords((byte*)pStruct + 20, 2);
		SwapWords((byte*)pStruct + 24, 2);
		SwapWords((byte*)pStruct + 28, 2);
	}
}
