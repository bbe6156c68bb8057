/*
 * Holds small data types for hosts and latency samples, a static checksum helper, a license
 * service client that forwards its calls to a remote endpoint, and extension helpers that classify
 * and name a license by its mode. DockingPaneContext passes each call through the Remotable base,
 * naming the target by a value from BuilderResolver, and keeps the last known license in a cached
 * task. The initial fetch or the remote license-applied event fills that cache, and the event then
 * raises LicenseApplied locally. GetCurrent reads the cache and fetches again when it is empty.
 * CommandSettings works on any ILicense, including those the client returns.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Remoting;
using Seldevel.Licensing;

namespace IxdaRex
{
	public sealed class ResourceDesigner
	{
		public int HopCount
		{
			get;
			set;
		}

		/// <summary>
		/// HostIndexes is not set here and stays null until assigned.
		/// </summary>
		public ResourceDesigner()
		{
			HopCount = 0;
			SampleStart = 0;
			SampleEnd = 0;
		}

		public int SampleStart
		{
			get;
			set;
		}

		public int SampleEnd
		{
			get;
			set;
		}

		public int[] HostIndexes
		{
			get;
			set;
		}
	}

	public sealed class ServerAttribute
	{
		public string IPAddress
		{
			get;
			set;
		}

		public string HostName
		{
			get;
			set;
		}

		public string UniqueID
		{
			get;
			set;
		}

		public int HostID
		{
			get;
			set;
		}

		public int SampleCount
		{
			get;
			set;
		}

		public int StartOffset
		{
			get;
			set;
		}

		public List<short> Latencies
		{
			get;
			set;
		}

		public ServerAttribute()
		{
			IPAddress = string.Empty;
			HostName = string.Empty;
		}

		/// <summary>
		/// Pads Latencies with copies of offset until Latencies.Count plus StartOffset reaches
		/// change, adding one to SampleCount for each entry added. For example, StartOffset 2,
		/// three entries and change 7 add two entries. Nothing is added when the sum already meets
		/// change. Latencies must be assigned first, since the constructor leaves it null.
		/// </summary>
		public void IncreaseConfig(int change, short offset)
		{
			while(Latencies.Count + StartOffset < change)
			{
				Latencies.Add(offset);
				SampleCount++;
			}
		}
	}

	public sealed class ToolbarTree
	{
		public string Comment
		{
			get;
			set;
		}

		public int SampleNum
		{
			get;
			set;
		}

		public int HostNum
		{
			get;
			set;
		}

		public ToolbarTree()
		{
			Comment = string.Empty;
			SampleNum = 0;
			HostNum = -1;
		}
	}

	public static partial class ControlSerializer
	{
		private static uint crcValue;

		private static readonly uint[] crcTable;

		/// <summary>
		/// Starts from an all-ones register, folds in only the low eight bits of value through one
		/// table lookup and a shift right by eight, then inverts the result, so higher bits of
		/// value have no effect. It neither reads nor changes crcValue.
		/// </summary>
		public static uint IncreaseConfig(ulong value)
		{
			uint num = 0u;
			num ^= 4294967295u;
			num = crcTable[(num ^ value) & 255ul] ^ num >> 8;
			return num ^ 4294967295u;
		}

		/// <summary>
		/// Covers the buffer from offset 0, with the length taken from
		/// ComponentTree.IncreaseConfig(buffer) and cast to int. It differs from RebuildControl
		/// only in passing true as the last argument to the four-argument overload.
		/// </summary>
		public static uint IncreaseConfig(byte[] buffer)
		{
			byte[] buffer2 = buffer;
			return ControlSerializer.IncreaseConfig(buffer2, 0, (int)ComponentTree.IncreaseConfig(buffer), true);
		}

		public static uint RebuildControl(byte[] buffer)
		{
			byte[] buffer2 = buffer;
			int offset = 0;
			int length = (int)ComponentTree.IncreaseConfig(buffer);
			byte[] buffer3 = buffer2;
			return ControlSerializer.IncreaseConfig(buffer3, offset, length, false);
		}
	}

	/// <summary>
	/// Each member sends its arguments to the remote side through the Remotable base, naming the
	/// target by a member name built from BuilderResolver.
	/// </summary>
	public sealed class DockingPaneContext : Remotable, ILicenseService
	{
		public string[] GetDebugInfo(bool incBundleValues, bool includeKey)
		{
			return base.DoRemoteFunction<string[]>(base.GetMemberName(BuilderResolver.IncreaseConfig(101407)), incBundleValues, includeKey);
		}

		/// <summary>
		/// Handles RemoteLicenseApplied. It replaces the cached license with a completed task
		/// wrapping Aspect.IncreaseConfig(lic), so later GetCurrent calls return it without a
		/// remote call, then raises LicenseApplied with the original license. The local copy of the
		/// delegate keeps an unsubscribe on another thread from making it null between the check
		/// and the call.
		/// </summary>
		private void IncreaseConfig(ILicense lic)
		{
			this.remoteLicenseTask = Task.FromResult<RemoteLicense>(Aspect.IncreaseConfig(lic));
			MemoryLoader licenseApplied = this.LicenseApplied;
			if (licenseApplied != null)
			{
				licenseApplied(lic);
			}
		}

		/// <summary>
		/// Stores the pending task before awaiting it, so a GetCurrent call made meanwhile waits on
		/// this same request instead of starting another.
		/// </summary>
		public async Task<RemoteLicense> IncreaseConfig()
		{
			this.remoteLicenseTask = base.DoRemoteFunctionAsync<RemoteLicense>(BuilderResolver.IncreaseConfig(101775), new object[0]);
			return await this.remoteLicenseTask;
		}

		public bool CanApplyLicenseKey(string licenseKey, out PcitureToken parsedKey, out string error)
		{
			return PaneConverter.IncreaseConfig(licenseKey, out parsedKey, out error);
		}

		public ILicense ValidateLicense()
		{
			RemoteLicense remoteLicense = base.DoRemoteFunction<RemoteLicense>(base.GetMemberName(BuilderResolver.IncreaseConfig(101473)), new object[0]);
			// Hands this context to the returned license before giving it to the caller. The same
			// step follows each call here that returns a RemoteLicense, and these calls leave the
			// license cached for GetCurrent unchanged.
			remoteLicense.IncreaseConfig(this);
			return remoteLicense;
		}

		public async Task<ILicense> ValidateLicenseKey(string licenseKey, string username, string email, string overuseOverride)
		{
			RemoteLicense remoteLicense = await base.DoRemoteFunctionAsync<RemoteLicense>(base.GetMemberName(BuilderResolver.IncreaseConfig(101796)), new object[]
			{
				licenseKey,
				username,
				email,
				overuseOverride
			});
			remoteLicense.IncreaseConfig(this);
			return remoteLicense;
		}

		public async Task<ILicense> HandlePowerUpUrl(Uri uri)
		{
			RemoteLicense remoteLicense = await base.DoRemoteFunctionAsync<RemoteLicense>(base.GetMemberName(BuilderResolver.IncreaseConfig(101833)), new object[]
			{
				uri
			});
			remoteLicense.IncreaseConfig(this);
			return remoteLicense;
		}

		public void SetMaintenanceReminder(MaintenanceReminderMode mode, DateTime? date = null)
		{
			base.DoRemoteFunction(base.GetMemberName(BuilderResolver.IncreaseConfig(101504)), new object[]
			{
				mode,
				date
			});
		}

		public MaintenanceReminderInfo GetMaintenanceReminderMode()
		{
			return base.DoRemoteFunction<MaintenanceReminderInfo>(base.GetMemberName(BuilderResolver.IncreaseConfig(101549)), new object[0]);
		}

		/// <summary>
		/// Returns the cached license, blocking on the cached task if it is still running. When
		/// nothing is cached or the task produced null, it starts a fresh fetch and blocks the
		/// calling thread until that fetch finishes.
		/// </summary>
		public ILicense GetCurrent()
		{
			RemoteLicense result;
			if (this.remoteLicenseTask == null)
			{
				result = null;
			}
			else
			{
				result = this.remoteLicenseTask.GetAwaiter().GetResult();
			}
			return result ?? this.IncreaseConfig().GetAwaiter().GetResult();
		}

		public void ApplyLicense(string licenseID, LicenseStatusMode effectiveMode)
		{
			base.DoRemoteFunction(base.GetMemberName(BuilderResolver.IncreaseConfig(101602)), new object[]
			{
				licenseID,
				effectiveMode
			});
		}

		public ILicense ChangeEffectiveMode(LicenseStatusMode mode)
		{
			RemoteLicense remoteLicense = base.DoRemoteFunction<RemoteLicense>(base.GetMemberName(BuilderResolver.IncreaseConfig(101627)), new object[]
			{
				mode
			});
			remoteLicense.IncreaseConfig(this);
			return remoteLicense;
		}

		public void ApplyLicenseOnRestart(string licenseID, LicenseStatusMode mode)
		{
			base.DoRemoteFunction(base.GetMemberName(BuilderResolver.IncreaseConfig(101666)), new object[]
			{
				licenseID,
				mode
			});
		}

		public void ContinueOveruse(string licenseID)
		{
			base.DoRemoteFunction(base.GetMemberName(BuilderResolver.IncreaseConfig(101709)), new object[]
			{
				licenseID
			});
		}

		public void RefreshFromServer(string licenseID)
		{
			base.DoRemoteFunction(base.GetMemberName(BuilderResolver.IncreaseConfig(101740)), new object[]
			{
				licenseID
			});
		}

		/// <summary>
		/// Subscribing here registers the private handler with the remote event, so from
		/// construction on the cache follows license changes pushed from the remote side.
		/// </summary>
		public DockingPaneContext(string connectionString, IClientTransport transport) : base(connectionString, transport)
		{
			this.RemoteLicenseApplied += this.IncreaseConfig;
		}

		public event MemoryLoader LicenseApplied;

		public event MemoryLoader RemoteLicenseApplied
		{
			// Both accessors pass the same event key, so a handler removed here matches the one
			// added. LicenseApplied, by contrast, is a plain local event.
			add
			{
				base.SubscribeEvent(value, BuilderResolver.IncreaseConfig(101432));
			}
			remove
			{
				base.UnsubscribeEvent(value, BuilderResolver.IncreaseConfig(101432));
			}
		}

		/// <summary>
		/// Null until the first fetch or remote event. It holds a task so a request still in flight
		/// can be shared.
		/// </summary>
		private Task<RemoteLicense> remoteLicenseTask;
	}

	public sealed class DirectoryScope
	{
		public bool Frozen
		{
			get;
			set;
		}
	}

	public static class CommandSettings
	{
		/// <summary>
		/// Each of the three predicates compares only EffectiveMode, not EntitledMode, so a license
		/// can be entitled to one mode while these report another.
		/// </summary>
		public static bool IncreaseConfig(ILicense license)
		{
			return license.EffectiveMode == LicenseStatusMode.Free;
		}

		public static bool RebuildControl(ILicense license)
		{
			return license.EffectiveMode == LicenseStatusMode.Professional;
		}

		public static bool CopyResource(ILicense license)
		{
			return license.EffectiveMode == LicenseStatusMode.Standard;
		}

		/// <summary>
		/// The short form differs only for Standard, which becomes "Std". Any mode other than the
		/// three listed, including values outside the enum, yields "Unlicensed".
		/// </summary>
		private static string IncreaseConfig(LicenseStatusMode mode, bool shortMode = false)
		{
			switch (mode)
			{
			case LicenseStatusMode.Free:
				return "Free";
			case LicenseStatusMode.Professional:
				return "Professional";
			case LicenseStatusMode.Standard:
				return shortMode ? "Std" : "Standard";
			}
			return "Unlicensed";
		}

		public static string Name(this ILicense license)
		{
			return IncreaseConfig(license.EffectiveMode, false);
		}

		public static string ShortName(this ILicense license)
		{
			return IncreaseConfig(license.EffectiveMode, true);
		}

		public static string EntitledName(this ILicense license)
		{
			return IncreaseConfig(license.EntitledMode, false);
		}

		public static string EntitledShortName(this ILicense license)
		{
			return IncreaseConfig(license.EntitledMode, true);
		}

		/// <summary>
		/// Starts from ResourceFactory.categoryInstance. Only when LicenseKeyCode is neither null
		/// nor empty does it pass that text through TextFileFactory.IncreaseConfig with a key label
		/// and the key code; otherwise it returns the starting text unchanged.
		/// </summary>
		public static string Summary(this ILicense license)
		{
			string text = ResourceFactory.categoryInstance;
			if (!string.IsNullOrEmpty(license.LicenseKeyCode))
			{
				text = TextFileFactory.IncreaseConfig(text, "  License  Key:", license.LicenseKeyCode);
			}
			return text;
		}
	}
}
