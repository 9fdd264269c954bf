using System;
using System.Reflection;
using matrix32mem;
using Xunit;

// The driver stand-in keeps one state per process, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace matrix32mem.Tests
{
  public class APITests
  {
    // The stand-in's user code, named in the README.
    private const int UserCode = 24680;
    /// <summary>
    /// xUnit builds a new instance for each test, so the constructor runs Init before every test.
    /// </summary>
    private readonly API api = new API();

    public APITests()
    {
      this.api.Init();
    }

    [Fact]
    public void InitAndRelease()
    {
      // Init on a driver the constructor already initialised still reports 0.
      Assert.Equal((short) 0, this.api.Init());
      Assert.Equal((short) 0, this.api.Release());
      // A second Release has nothing left to release and returns a negative status.
      Assert.True(this.api.Release() < 0);
    }

    [Fact]
    public void UnloadHandlerReleasesTheDriver()
    {
      Type type = typeof(API).Assembly.GetType("CrtImplementationDetails.ModuleUninitializer");
      object uninitializer = type.GetField("_ModuleUninitializer", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
      // Firing the domain-unload event runs the handler NativeMethods registered, so the Release
      // below fails.
      type.GetMethod("SingletonDomainUnload", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(uninitializer, new object[] { null, EventArgs.Empty });
      Assert.True(this.api.Release() < 0);
    }

    [Fact]
    public void Count()
    {
      Assert.Equal((short) 2, this.api.Count());
    }

    [Fact]
    public void WriteThenReadBack()
    {
      Assert.Equal((short) 3, this.api.WriteData(UserCode, new int[] { 1, 2, 3 }, 3, 1));
      int[] data = new int[3];
      Assert.Equal((short) 3, this.api.ReadData(UserCode, data, 3, 1));
      Assert.Equal(new int[] { 1, 2, 3 }, data);
    }

    [Fact]
    public void WriteThenReadBackFromPosition()
    {
      Assert.Equal((short) 2, this.api.WriteDataEx(UserCode, new int[] { 7, 8 }, 10, 2, 2));
      int[] data = new int[2];
      Assert.Equal((short) 2, this.api.ReadDataEx(UserCode, data, 10, 2, 2));
      Assert.Equal(new int[] { 7, 8 }, data);
      int[] whole = new int[12];
      this.api.ReadData(UserCode, whole, 12, 2);
      // Position counts words from the start of memory, so the words written at 10 appear at
      // whole[10] and whole[11].
      Assert.Equal(new int[] { 7, 8 }, whole[10..]);
    }

    [Fact]
    public void VersionAPI()
    {
      Assert.Equal(301, this.api.VersionAPI());
    }

    [Fact]
    public void MemSizeModelAndVersion()
    {
      Assert.Equal((short) 64, this.api.MemSize(2));
      Assert.Equal(4, this.api.Model(2));
      Assert.Equal(220, this.api.Version(2));
    }

    [Fact]
    public void ReadSerNr()
    {
      Assert.Equal(100002, this.api.ReadSerNr(UserCode, 2));
    }

    [Fact]
    public void GetKeyFlag()
    {
      Assert.Equal((short) 0, this.api.GetKeyFlag(UserCode, 1));
    }

    [Fact]
    public void DetectRelease()
    {
      Detect detect = new Detect();
      Assert.Equal((short) 0, detect.Release());
      Assert.True(detect.Release() < 0);
    }

    [Fact]
    public void CountLargerThanArrayIsCutToItsLength()
    {
      // The count of 10 is cut to the array length, so only 3 words are written.
      Assert.Equal((short) 3, this.api.WriteData(UserCode, new int[] { 4, 5, 6 }, 10, 1));
      int[] data = new int[2];
      // Reading from word 1 into two slots gives words 1 and 2, which are 5 and 6.
      Assert.Equal((short) 2, this.api.ReadDataEx(UserCode, data, 1, 10, 1));
      Assert.Equal(new int[] { 5, 6 }, data);
    }

    [Fact]
    public void NegativeCountLeavesArrayAndReturnsDriverStatus()
    {
      int[] data = new int[] { 9, 9 };
      Assert.True(this.api.ReadData(UserCode, data, -1, 1) < 0);
      Assert.Equal(new int[] { 9, 9 }, data);
    }

    [Fact]
    public void WrongUserCodeReachesCaller()
    {
      // A wrong user code comes back as a negative status, not an exception.
      Assert.True(this.api.ReadData(UserCode + 1, new int[1], 1, 1) < 0);
    }
  }
}
