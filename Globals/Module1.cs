using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

/// <summary>
/// The C runtime and Win32 calls the code makes through Module1 (whose original, Vkt8/Module1.cs,
/// is the native start-up part of a mixed-mode assembly and stays out of the build).
/// Memory and events are managed, so they work on every system; the serial-port and file-mapping
/// calls go to kernel32 and run on Windows only.
/// </summary>
internal static unsafe partial class Module1
{
    public static void* @new(uint size)
    {
        return (void*)Marshal.AllocHGlobal((IntPtr)Math.Max(size, 1u));
    }

    public static void delete(void* p)
    {
        if (p != null)
        {
            Marshal.FreeHGlobal((IntPtr)p);
        }
    }

    public static void* memset(void* dest, int value, uint count)
    {
        for (uint i = 0; i < count; i++)
        {
            ((byte*)dest)[i] = (byte)value;
        }
        return dest;
    }

    public static int memcmp(void* a, void* b, uint count)
    {
        for (uint i = 0; i < count; i++)
        {
            int d = ((byte*)a)[i] - ((byte*)b)[i];
            if (d != 0)
            {
                return d;
            }
        }
        return 0;
    }

    public static void* memcpy(void* dest, void* src, uint count)
    {
        Buffer.MemoryCopy(src, dest, count, count);
        return dest;
    }

    public static uint strlen(sbyte* s)
    {
        uint n = 0;
        while (s[n] != 0)
        {
            n++;
        }
        return n;
    }

    public static void Sleep(uint milliseconds)
    {
        Thread.Sleep(milliseconds == uint.MaxValue ? Timeout.Infinite : (int)milliseconds);
    }

    // Events live in the managed heap; a handle is the address of a GCHandle to the event.
    private static readonly HashSet<IntPtr> s_Events = new HashSet<IntPtr>();

    public static void* CreateEventA(void* attributes, int manualReset, int initialState, sbyte* name)
    {
        EventWaitHandle ev = new EventWaitHandle(initialState != 0, manualReset != 0 ? EventResetMode.ManualReset : EventResetMode.AutoReset);
        IntPtr handle = GCHandle.ToIntPtr(GCHandle.Alloc(ev));
        lock (s_Events)
        {
            s_Events.Add(handle);
        }
        return (void*)handle;
    }

    private static EventWaitHandle Event(void* handle)
    {
        return (EventWaitHandle)GCHandle.FromIntPtr((IntPtr)handle).Target;
    }

    public static int SetEvent(void* handle)
    {
        return Event(handle).Set() ? 1 : 0;
    }

    public static int ResetEvent(void* handle)
    {
        return Event(handle).Reset() ? 1 : 0;
    }

    /// <summary>WAIT_OBJECT_0 (0) when signalled, WAIT_TIMEOUT (0x102) otherwise.</summary>
    public static uint WaitForSingleObject(void* handle, uint milliseconds)
    {
        int timeout = milliseconds == uint.MaxValue ? Timeout.Infinite : (int)milliseconds;
        return Event(handle).WaitOne(timeout) ? 0u : 0x102u;
    }

    public static int CloseHandle(void* handle)
    {
        lock (s_Events)
        {
            if (!s_Events.Remove((IntPtr)handle))
            {
                return CloseHandle((int)(IntPtr)handle);
            }
        }
        GCHandle gc = GCHandle.FromIntPtr((IntPtr)handle);
        ((EventWaitHandle)gc.Target).Close();
        gc.Free();
        return 1;
    }

    [DllImport("kernel32.dll", EntryPoint = "CloseHandle", SetLastError = true)]
    public static extern int CloseHandle(int handle);

    [DllImport("kernel32.dll", SetLastError = true)]
    public static extern int CancelIo(int handle);

    [DllImport("kernel32.dll", SetLastError = true)]
    public static extern int EscapeCommFunction(int handle, uint function);

    [DllImport("kernel32.dll", SetLastError = true)]
    public static extern int UnmapViewOfFile(void* address);

    public static uint GetLastError()
    {
        return (uint)Marshal.GetLastWin32Error();
    }
}
