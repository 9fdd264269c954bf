namespace matrix32mem
{
  public class API
  {
    public short Init()
    {
      return NativeMethods.Init_MatrixAPI(true);
    }

    public short Release()
    {
      return NativeMethods.Release_MatrixAPI();
    }

    public short Count()
    {
      return NativeMethods.Dongle_Count((short) 85);
    }

    public unsafe short ReadData(int UserCode, int[] data, short count, short dngNr)
    {
      // Clamp count to the array length so the copy loop never indexes past the end of data.
      int length = data.Length;
      if (count > length)
        count = (short) length;
      uint elements = (uint) count;
      // Four bytes per int. Above 1073741823 elements, shifting would overflow uint, so the size
      // saturates at uint.MaxValue. For example, a count of 10 gives 40 bytes.
      uint nBytes = elements > 1073741823U ? uint.MaxValue : elements << 2;
      int* buffer = (int*) NativeMethods.@new(nBytes);
      // The driver fills the native buffer. Its status is returned to the caller after the copy
      // back and the free.
      short status = NativeMethods.Dongle_ReadData(UserCode, buffer, count, dngNr, (short) 85);
      int index = 0;
      // A zero or negative count skips the copy, so data keeps its old contents.
      if (0 < count)
      {
        do
        {
          data[index] = buffer[index];
          ++index;
        }
        while (index < count);
      }
      // Runs after the copy, because buffer is unusable once freed.
      NativeMethods.delete(buffer, 4U);
      return status;
    }

    public unsafe short ReadDataEx(
      int UserCode,
      int[] data,
      short pos,
      short count,
      short dngNr)
    {
      int length = data.Length;
      if (count > length)
        count = (short) length;
      uint elements = (uint) count;
      // Same saturating byte size as in ReadData: count times four, capped at uint.MaxValue.
      uint nBytes = elements > 1073741823U ? uint.MaxValue : elements << 2;
      int* buffer = (int*) NativeMethods.@new(nBytes);
      // Like Dongle_ReadData, but reads count ints starting at pos.
      short status = NativeMethods.Dongle_ReadDataEx(UserCode, buffer, pos, count, dngNr, (short) 85);
      int index = 0;
      if (0 < count)
      {
        do
        {
          data[index] = buffer[index];
          ++index;
        }
        while (index < count);
      }
      NativeMethods.delete(buffer, 4U);
      return status;
    }

    public unsafe short WriteData(int UserCode, int[] data, short count, short dngNr)
    {
      int length = data.Length;
      // Clamp count to the array length so the copy below stays inside data.
      if (count > length)
        count = (short) length;
      uint elements = (uint) count;
      uint nBytes = elements > 1073741823U ? uint.MaxValue : elements << 2;
      int* buffer = (int*) NativeMethods.@new(nBytes);
      int index = 0;
      // The native buffer must be filled before Dongle_WriteData runs, because the dongle receives
      // only what is copied here.
      if (0 < count)
      {
        do
        {
          buffer[index] = data[index];
          ++index;
        }
        while (index < count);
      }
      short status = NativeMethods.Dongle_WriteData(UserCode, buffer, count, dngNr, (short) 85);
      NativeMethods.delete(buffer, 4U);
      return status;
    }

    public unsafe short WriteDataEx(
      int UserCode,
      int[] data,
      short pos,
      short count,
      short dngNr)
    {
      int length = data.Length;
      if (count > length)
        count = (short) length;
      uint elements = (uint) count;
      uint nBytes = elements > 1073741823U ? uint.MaxValue : elements << 2;
      int* buffer = (int*) NativeMethods.@new(nBytes);
      int index = 0;
      if (0 < count)
      {
        do
        {
          buffer[index] = data[index];
          ++index;
        }
        while (index < count);
      }
      // Writes count ints starting at pos, taken from the buffer just filled.
      short status = NativeMethods.Dongle_WriteDataEx(UserCode, buffer, pos, count, dngNr, (short) 85);
      NativeMethods.delete(buffer, 4U);
      return status;
    }

    public int VersionAPI()
    {
      return NativeMethods.GetVersionAPI();
    }

    public short MemSize(short dngNr)
    {
      return NativeMethods.Dongle_MemSize(dngNr, (short) 85);
    }

    public int Model(short dngNr)
    {
      return NativeMethods.Dongle_Model(dngNr, (short) 85);
    }

    public int Version(short dngNr)
    {
      return NativeMethods.Dongle_Version(dngNr, (short) 85);
    }

    public int ReadSerNr(int UserCode, int dngNr)
    {
      return NativeMethods.Dongle_ReadSerNr(UserCode, (short) dngNr, (short) 85);
    }

    public short GetKeyFlag(int UserCode, short dngNr)
    {
      return NativeMethods.Dongle_GetKeyFlag(UserCode, dngNr, (short) 85);
    }
  }
}
