using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Security;
using System.Threading;

namespace CrtImplementationDetails
{
  internal class ModuleUninitializer : Stack
  {
    /// <summary>
    /// A single lock guards the handler stack for both AddHandler and the unload callback.
    /// </summary>
    private static object @lock;
    internal static ModuleUninitializer _ModuleUninitializer;

    [SecuritySafeCritical]
    internal void AddHandler(EventHandler handler)
    {
      bool lockTaken = false;
      // The lock is acquired through the ref flag inside the constrained region, so the finally
      // block releases it only if it was actually taken.
      RuntimeHelpers.PrepareConstrainedRegions();
      try
      {
        Monitor.Enter(ModuleUninitializer.@lock, ref lockTaken);
        // Prepares the handler ahead of time so it can run during unload without needing JIT work.
        RuntimeHelpers.PrepareDelegate(handler);
        // The base class is a Stack, so handlers run in reverse order of registration.
        this.Push(handler);
      }
      finally
      {
        if (lockTaken)
          Monitor.Exit(ModuleUninitializer.@lock);
      }
    }

    [SecurityCritical]
    static ModuleUninitializer()
    {
      // The lock must exist before any instance can call AddHandler.
      ModuleUninitializer.@lock = new object();
      ModuleUninitializer._ModuleUninitializer = new ModuleUninitializer();
    }

    [SecuritySafeCritical]
    private ModuleUninitializer()
    {
      // One handler serves both DomainUnload and ProcessExit, so cleanup runs on either event.
      EventHandler eventHandler = new EventHandler(this.SingletonDomainUnload);
      AppDomain.CurrentDomain.DomainUnload += eventHandler;
      AppDomain.CurrentDomain.ProcessExit += eventHandler;
    }

    [PrePrepareMethod]
    [SecurityCritical]
    private void SingletonDomainUnload(object source, EventArgs arguments)
    {
      bool lockTaken = false;
      RuntimeHelpers.PrepareConstrainedRegions();
      try
      {
        Monitor.Enter(ModuleUninitializer.@lock, ref lockTaken);
        // Enumerating the stack visits the most recently added handler first.
        System.Collections.IEnumerator enumerator = this.GetEnumerator();
        try
        {
          while (enumerator.MoveNext())
          {
            EventHandler current = (EventHandler) enumerator.Current;
            current(source, arguments);
          }
        }
        finally
        {
          IDisposable disposable = enumerator as IDisposable;
          if (disposable != null)
            disposable.Dispose();
        }
      }
      finally
      {
        if (lockTaken)
          Monitor.Exit(ModuleUninitializer.@lock);
      }
    }
  }
}
