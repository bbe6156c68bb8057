/*
 * Server-side source of per-host events for the host given by HostID, registered with a server
 * transport through RemotableService and paired with HostEventProxy as its surrogate type.
 * Handlers attach to TraceHop and HostNameChanged through lock-free accessors. RaiseTraceHop and
 * RaiseHostNameChanged invoke the handlers that are attached when they are called.
 */
using Remoting;
using IxdaRex;
using Seldevel.Common;
using Seldevel.Controller;
using Seldevel.Model;
using System.Threading;

namespace IxdaRex {
  [HasSurrogateType (typeof (HostEventProxy))]
  public sealed class HostEvents : RemotableService, IHostEvents {
    public HostEvents (int hostId, IServerTransport transport) :
      base (transport, BuilderResolver.IncreaseConfig(87994), false) 
    {
      HostID = hostId;
    }

    StubResolver _traceEvent;
    public event StubResolver TraceHop {
      add {
        StubResolver oldHandler, priorHandler;
        oldHandler = _traceEvent;
        // This is a compare-and-swap retry. Delegate addition builds a new combined delegate, and
        // CompareExchange stores it only if the field still holds the delegate read on this pass.
        // If another thread changed the field in between, the loop retries with the newer value,
        // so concurrent subscriptions are not lost.
        do {
          priorHandler = oldHandler;
          oldHandler = Interlocked.CompareExchange <StubResolver>(ref _traceEvent, priorHandler + value, priorHandler);
        } while (!ReferenceEquals (oldHandler, priorHandler));
      }
      remove {
        StubResolver oldHandler, priorHandler;
        oldHandler = _traceEvent;
        // Same retry loop as add, but it stores the delegate with value removed; removing a
        // handler that isn't attached leaves the field unchanged.
        do {
          priorHandler = oldHandler;
          oldHandler = Interlocked.CompareExchange <StubResolver>(ref _traceEvent, priorHandler - value, priorHandler);
        } while (!ReferenceEquals (oldHandler, priorHandler));
      }
    }

    ConditionInvoker _hostNameEvent;
    public event ConditionInvoker HostNameChanged {
      add {
        ConditionInvoker oldHandler, priorHandler;
        oldHandler = _hostNameEvent;
        // Same compare-and-swap pattern as TraceHop, applied to the host-name handler field.
        do {
          priorHandler = oldHandler;
          oldHandler = Interlocked.CompareExchange <ConditionInvoker>(ref _hostNameEvent, priorHandler + value, priorHandler);
        } while (!ReferenceEquals (oldHandler, priorHandler));
      }
      remove {
        ConditionInvoker oldHandler, priorHandler;
        oldHandler = _hostNameEvent;
        do {
          priorHandler = oldHandler;
          oldHandler = Interlocked.CompareExchange <ConditionInvoker>(ref _hostNameEvent, priorHandler - value, priorHandler);
        } while (!ReferenceEquals (oldHandler, priorHandler));
      }
    }

    public int HostID { get; set; }

    public void RaiseTraceHop (ITraceEventArgs a)
    {
      // With no handlers attached the field is null, and raising the event does nothing.
      if (_traceEvent != null) {
        _traceEvent (a);
      }
    }

    public void RaiseHostNameChanged (IHostNameResolutionArgs a)
    {
      if (_hostNameEvent != null) {
        _hostNameEvent (a);
      }
    }

    /// <summary>
    /// Explicit implementation that routes the interface's ContractID to the inherited ContractID.
    /// </summary>
    string IHostEvents.ContractID {
      get { return this.ContractID; }
      set { this.ContractID = value; }
    }
  }
}
