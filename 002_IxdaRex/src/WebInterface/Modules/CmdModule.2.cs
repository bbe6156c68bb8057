using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Microsoft.CSharp.RuntimeBinder;
using Nancy;
using IxdaRex;
using Seldevel.Model;

namespace WebInterface.Modules
{
	public partial class CmdModule : NancyModule
	{
		private object SelectHostCommand(dynamic parameters)
		{
			IHost host = null;
			ToolbarQueue pane = null;
			// Host and pane stay null when this check is true, so selection is skipped and only
			// the workspace is rendered.
			if (!InvokeStatic(Type.GetTypeFromHandle(ViewInfo.IncreaseConfig()), BuilderResolver.IncreaseConfig(43828), (object)Request.Query[BuilderResolver.IncreaseConfig(43962)]))
			{
				Type handlerType = typeof(WebServer);
				pane = InvokeStatic(handlerType, BuilderResolver.IncreaseConfig(43870), (object)Request.Query[BuilderResolver.IncreaseConfig(43962)]);
				host = InvokeStatic(handlerType, BuilderResolver.IncreaseConfig(43905), pane, (object)Request.Query[BuilderResolver.IncreaseConfig(43962)]);
			}
			PartitionInvoker workspace = InvokeStatic(typeof(WebServer), BuilderResolver.IncreaseConfig(43971), (object)Request.Query[BuilderResolver.IncreaseConfig(28481)]);
			// A non-null host means the branch above ran, so pane is set too.
			if (host != null)
			{
				DeviceLayout server = workspace.BatchBuildMenuItem(pane.CollectorId, host.HostID);
				// When no matching server is found, the workspace is returned unchanged.
				if (server != null)
				{
					workspace.DeployCommand(server);
				}
			}
			return WebServer.GetResponse(null, workspace, Request, true);
		}

		private object SetValueCommand(dynamic parameters)
		{
			object value = Request.Query[BuilderResolver.IncreaseConfig(14209)];
			Type handlerType = typeof(WebServer);
			object target = InvokeStatic(handlerType, BuilderResolver.IncreaseConfig(43971), (object)Request.Query[BuilderResolver.IncreaseConfig(28481)]);
			SetMember(target, BuilderResolver.IncreaseConfig(3572), value);
			return InvokeStatic(handlerType, BuilderResolver.IncreaseConfig(43992), null, target, Request);
		}

		/// <summary>
		/// The first argument is flagged as a static type, so the binder resolves a static method
		/// on that type rather than a call on a Type instance.
		/// </summary>
		private static dynamic InvokeStatic(Type type, string methodName, params object[] arguments)
		{
			List<CSharpArgumentInfo> argumentInfo = new List<CSharpArgumentInfo>
			{
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.IsStaticType, null)
			};
			List<Expression> argumentExpressions = new List<Expression>
			{
				Expression.Constant(type, typeof(Type))
			};
			// Arguments carry no compile-time type flag, so overloads are chosen from their
			// runtime types.
			foreach (object argument in arguments)
			{
				argumentInfo.Add(CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null));
				argumentExpressions.Add(Expression.Constant(argument, typeof(object)));
			}
			CallSiteBinder binder = Binder.InvokeMember(CSharpBinderFlags.None, methodName, null, typeof(CmdModule), argumentInfo);
			// Each call builds and compiles a new lambda; nothing is cached. A missing method or a
			// result that cannot convert to the caller's variable type throws a
			// RuntimeBinderException.
			return Expression.Lambda<Func<object>>(Expression.Dynamic(binder, typeof(object), argumentExpressions)).Compile()();
		}

		private static void SetMember(object target, string memberName, object value)
		{
			CSharpArgumentInfo[] argumentInfo = new CSharpArgumentInfo[]
			{
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
			};
			// A new call site is created for every assignment.
			CallSite<Action<CallSite, object, object>> site = CallSite<Action<CallSite, object, object>>.Create(Binder.SetMember(CSharpBinderFlags.None, memberName, typeof(CmdModule), argumentInfo));
			site.Target(site, target, value);
		}
	}
}
