using System;
using matrix32mem;

// A program that protects itself with a dongle: the caller's part, against the stand-in in stubs/.
internal static class Program
{
  // The stand-in's user code, named in the README.
  private const int UserCode = 24680;

  private static void Main(string[] args)
  {
    API api = new API();
    Console.WriteLine("Init: " + api.Init());
    Console.WriteLine("VersionAPI: " + api.VersionAPI());
    short count = api.Count();
    Console.WriteLine("Count: " + count);
    for (short dngNr = 1; dngNr <= count; ++dngNr)
      Console.WriteLine("Dongle " + dngNr + ": serial " + api.ReadSerNr(UserCode, dngNr) + ", model " + api.Model(dngNr) + ", version " + api.Version(dngNr) + ", memory " + api.MemSize(dngNr));
    int[] data = Array.ConvertAll(args, int.Parse);
    Console.WriteLine("WriteData: " + api.WriteData(UserCode, data, (short) data.Length, 1));
    int[] read = new int[data.Length];
    Console.WriteLine("ReadData: " + api.ReadData(UserCode, read, (short) read.Length, 1) + ", values " + string.Join(" ", read));
    Console.WriteLine("Release: " + api.Release());
  }
}
