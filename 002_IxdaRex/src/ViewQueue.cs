/*
 * Implements IAlertSystem as a client over a Remotable base. Each call resolves a member name from
 * ContextTree.ReplaceRegistry with a fixed numeric key, packs its arguments into an array from
 * DiskToken.ReplaceRegistry, and sends both through DoRemoteFunction. The transport passed to the
 * constructor goes to the base class. The two events add and remove handlers through the base
 * class under names resolved the same way. EmailSettings and ConditionStateTriggers always throw
 * InvalidOperationException, and GetAlertActionName returns the same resolved string for any
 * argument without calling DoRemoteFunction.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using Remoting;
using Seldevel.Alerts;
using Seldevel.Settings.Server;

namespace IxdaRex
{
	public sealed class ViewQueue : Remotable,IAlertSystem
	{
		public ViewQueue(string name,IClientTransport transport)
			: base(name,transport)
		{
		}

		/// <summary>
		/// Add and remove use the same key, so a handler is unsubscribed under the name it was
		/// subscribed with.
		/// </summary>
		public event ActivityContext ClientAlertActionFired
		{
			add
			{
				SubscribeEvent(value,ContextTree.ReplaceRegistry(53223));
			}
			remove
			{
				UnsubscribeEvent(value,ContextTree.ReplaceRegistry(53223));
			}
		}

		public event SolutionInvoker ClientAlertActionTested
		{
			add
			{
				SubscribeEvent(value,ContextTree.ReplaceRegistry(53268));
			}
			remove
			{
				UnsubscribeEvent(value,ContextTree.ReplaceRegistry(53268));
			}
		}

		public EmailSettings EmailSettings
		{
			get
			{
				throw new InvalidOperationException();
			}
		}

		public ConditionStateTrigger[] ConditionStateTriggers
		{
			get
			{
				throw new InvalidOperationException();
			}
		}

		public string GetAlertActionName(string alertActionTypeID)
		{
			return ContextTree.ReplaceRegistry(53315);
		}

		public IEnumerable<AlertLogEntry> GetAlertLogEntries()
		{
			return DoRemoteFunction<IEnumerable<AlertLogEntry>>(GetMemberName(ContextTree.ReplaceRegistry(53386)));
		}

		public IEnumerable<ISessionAlertConfig> GetAllAlertConfigsForSession(string sessionId)
		{
			string memberName = GetMemberName(ContextTree.ReplaceRegistry(53423));
			// The array size must match the number of slots filled below, and the slots follow the
			// method's parameter order.
			object[] parameters = DiskToken.ReplaceRegistry(1);
			parameters[0] = sessionId;
			return DoRemoteFunction<IEnumerable<ISessionAlertConfig>>(memberName,parameters);
		}

		public void AddHostToAlert(int alertID,string sessionID,int hostID)
		{
			string memberName = GetMemberName(ContextTree.ReplaceRegistry(53480));
			object[] parameters = DiskToken.ReplaceRegistry(3);
			parameters[0] = alertID;
			parameters[1] = sessionID;
			parameters[2] = hostID;
			// The untyped DoRemoteFunction overload is used where no result is returned.
			DoRemoteFunction(memberName,parameters);
		}

		public string AddMaskToAlert(int alertID,int maskID,string mask)
		{
			string memberName = GetMemberName(ContextTree.ReplaceRegistry(53509));
			object[] parameters = DiskToken.ReplaceRegistry(3);
			parameters[0] = alertID;
			parameters[1] = maskID;
			parameters[2] = mask;
			return DoRemoteFunction<string>(memberName,parameters);
		}

		public void SaveAlertConfigs(IEnumerable<AlertComponentConfigBundle> configBundles)
		{
			string memberName = GetMemberName(ContextTree.ReplaceRegistry(53538));
			object[] parameters = DiskToken.ReplaceRegistry(1);
			parameters[0] = configBundles;
			DoRemoteFunction(memberName,parameters);
		}

		public int GetAlertConfigCount()
		{
			// With no arguments, only the resolved member name is sent, and the result comes back
			// as an int.
			return DoRemoteFunction<int>(GetMemberName(ContextTree.ReplaceRegistry(53571)));
		}
	}
}
