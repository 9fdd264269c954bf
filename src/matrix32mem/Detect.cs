using System;

namespace matrix32mem
{
  public class Detect
  {
    public short Release()
    {
      return NativeMethods.Release_UsbMemDetect();
    }

    /// <summary>
    /// Signature of a native callback that receives one pointer argument.
    /// </summary>
    public delegate void UsbMemDetectDelegate(IntPtr arg);
  }
}
