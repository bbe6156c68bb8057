/*
 * Client-side IScreenService built on Remotable. Each of its four methods passes its own name,
 * resolved through GetMemberName, and its single argument to DoRemoteFunction, then returns the
 * result typed as the interface requires. Renaming a method changes the name that is sent.
 */
using Remoting;

namespace IxdaRex {
    public sealed class GroupEventArgs: Remotable,ScreenService.IScreenService
	{
		public GroupEventArgs(string serviceName,IClientTransport clientTransport)
			: base(serviceName, clientTransport)
		{ }

		public ScreenService.IScreenResponse GetPage(ScreenService.IScreenRequest request)
		{
			return base.DoRemoteFunction<ScreenService.IScreenResponse>(base.GetMemberName(nameof(GetPage)), request);
		}

		public ScreenService.IScreenResponse DoAction(ScreenService.IScreenRequest request)
		{
			return base.DoRemoteFunction<ScreenService.IScreenResponse>(base.GetMemberName(nameof(DoAction)), request);
		}

		public byte[] GetBinaryResource(string resourceName)
		{
			return base.DoRemoteFunction<byte[]>(base.GetMemberName(nameof(GetBinaryResource)), resourceName);
		}

		public string GetStringResource(string resourceName)
		{
			return base.DoRemoteFunction<string>(base.GetMemberName(nameof(GetStringResource)), resourceName);
		}
	}
}
