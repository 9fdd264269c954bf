using System;
using System.Runtime.InteropServices;
using CrtImplementationDetails;

namespace matrix32mem
{
  internal static unsafe class NativeMethods
  {
    static NativeMethods()
    {
      // Registered with the module's uninitializer, so the driver is released when the process
      // exits or the domain unloads.
      ModuleUninitializer._ModuleUninitializer.AddHandler(new EventHandler(NativeMethods.ReleaseOnUnload));
    }

    /// <summary>
    /// The status from Release_MatrixAPI is dropped, since an unload handler has no caller to
    /// report to.
    /// </summary>
    private static void ReleaseOnUnload(object source, EventArgs arguments)
    {
      NativeMethods.Release_MatrixAPI();
    }

    /// <summary>
    /// Allocates unmanaged memory with AllocHGlobal. The block is not zeroed and must be returned
    /// through delete.
    /// </summary>
    internal static void* @new(uint nBytes)
    {
      return (void*) Marshal.AllocHGlobal((IntPtr) nBytes);
    }

    internal static void delete(void* p, uint size)
    {
      Marshal.FreeHGlobal((IntPtr) p);
    }

    [DllImport("matrix32")]
    internal static extern short Init_MatrixAPI(bool flag);

    [DllImport("matrix32")]
    internal static extern short Release_MatrixAPI();

    [DllImport("matrix32")]
    internal static extern int GetVersionAPI();

    [DllImport("matrix32")]
    internal static extern short Dongle_Count(short port);

    /// <summary>
    /// The driver accesses memory through data, so it must point to at least count ints. That
    /// memory must stay fixed until the call returns.
    /// </summary>
    [DllImport("matrix32")]
    internal static extern short Dongle_ReadData(int userCode, int* data, short count, short dngNr, short port);

    [DllImport("matrix32")]
    internal static extern short Dongle_ReadDataEx(int userCode, int* data, short pos, short count, short dngNr, short port);

    [DllImport("matrix32")]
    internal static extern short Dongle_WriteData(int userCode, int* data, short count, short dngNr, short port);

    [DllImport("matrix32")]
    internal static extern short Dongle_WriteDataEx(int userCode, int* data, short pos, short count, short dngNr, short port);

    [DllImport("matrix32")]
    internal static extern short Dongle_MemSize(short dngNr, short port);

    [DllImport("matrix32")]
    internal static extern int Dongle_Model(short dngNr, short port);

    [DllImport("matrix32")]
    internal static extern int Dongle_Version(short dngNr, short port);

    [DllImport("matrix32")]
    internal static extern int Dongle_ReadSerNr(int userCode, short dngNr, short port);

    [DllImport("matrix32")]
    internal static extern short Dongle_GetKeyFlag(int userCode, short dngNr, short port);

    [DllImport("matrix32")]
    internal static extern short Release_UsbMemDetect();
  }
}
