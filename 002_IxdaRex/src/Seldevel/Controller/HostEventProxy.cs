/*
 * Client-side counterpart of HostEvents for one host. Its TraceHop and HostNameChanged accessors
 * register handlers with the base Remotable under resolved event names rather than holding
 * delegates locally. Converting a HostEvents to this proxy copies its ContractID and HostID, while
 * converting a proxy back yields null.
 */
using Remoting;
using IxdaRex;
using Seldevel.Common;
using Seldevel.Controller;
using Seldevel.Model;

namespace Seldevel.Controller {
  [ConstructClass (ConstructType.Client)]
  public class HostEventProxy : Remotable, IHostEvents {
    public HostEventProxy () : base ()
    {

    }

    public event StubResolver TraceHop {
      add {
        base.SubscribeEvent (value, BuilderResolver.IncreaseConfig(88017));
      }
      remove {
        base.UnsubscribeEvent (value, BuilderResolver.IncreaseConfig(88017));
      }
    }

    public event ConditionInvoker HostNameChanged {
      add {
        base.SubscribeEvent (value, BuilderResolver.IncreaseConfig(86804));
      }
      remove {
        base.UnsubscribeEvent (value, BuilderResolver.IncreaseConfig(86804));
      }
    }

    public int HostID { get; set; }

    public static implicit operator HostEventProxy (HostEvents hostEvents)
    {
      return new HostEventProxy () {
        ContractID = ((RemotableBase)hostEvents).ContractID,
        HostID = hostEvents.HostID,
      };
    }

    public static implicit operator HostEvents (HostEventProxy proxy)
    {
      return null;
    }

    /// <summary>
    /// Routes the interface's ContractID to the inherited ContractID.
    /// </summary>
    string IHostEvents.ContractID {
      get { return this.ContractID; }
      set { this.ContractID = value; }
    }
  }
}
