/*
 * Loads a second assembly that ships as a manifest resource inside the running assembly. The
 * static constructor subscribes the resolve handlers and then asks for that assembly by name. When
 * the runtime cannot find it, OnAssemblyResolve reads the matching embedded stream, turns it into
 * bytes and loads them. OnResourceResolve then sends resource lookups to the loaded assembly.
 * Calling EnsureInitialized is enough to set all of this up.
 */
using System;
using System.Reflection;

using NLog;

namespace IxdaRex
{
	internal sealed class ConditionOptions
	{
		private static readonly System.Reflection.Assembly resourceAssembly;
		static ConditionOptions ()
		{
			// The handlers must be subscribed before the Load call below, because that load is
			// expected to succeed only through OnAssemblyResolve.
			AppDomain.CurrentDomain.ResourceResolve 	+= OnResourceResolve;
			AppDomain.CurrentDomain.AssemblyResolve 	+= OnAssemblyResolve;

			var currentAssembly = System.Reflection.Assembly.GetExecutingAssembly ();
			var resourceAssemblyName = GetResourceAssemblyName (currentAssembly);
			resourceAssembly = System.Reflection.Assembly.Load (resourceAssemblyName);
		}

		/// <summary>
		/// Empty on purpose: any call to a static member runs the static constructor once, and that
		/// is all callers need.
		/// </summary>
		internal static void EnsureInitialized ()
		{
		}

		private static System.Reflection.Assembly OnAssemblyResolve (object sender, ResolveEventArgs args)
		{
			var currentAssembly = System.Reflection.Assembly.GetExecutingAssembly ();
			var assemblyName = GetResourceAssemblyName (currentAssembly);

			// This is a prefix match, because args.Name carries the full display name with version
			// and culture. Requests for any other assembly get null, which leaves them to other
			// handlers or the default failure.
			if (args.Name.StartsWith (assemblyName))
			{
				var assemblyStream = currentAssembly.GetManifestResourceStream (assemblyName);
				var assemblyBytes = OptionsType.ReplaceRegistry (97L, assemblyStream);

				return System.Reflection.Assembly.Load (assemblyBytes);
			}

			return null;
		}

		private static string GetResourceAssemblyName (System.Reflection.Assembly assembly)
		{
			// For example, "Foo, Culture=neutral" is cut at the first comma to "Foo".
			var fullName = assembly.FullName;
			var commaIndex = fullName.IndexOf (',');

			if (commaIndex >= 0)
			{
				fullName = fullName.Substring (0, commaIndex);
			}

			return PageQueue.ReplaceRegistry (fullName, '&');
		}

		private static System.Reflection.Assembly OnResourceResolve (object sender, ResolveEventArgs args)
		{
			// During the static constructor this field is still null, so resource requests made
			// then resolve to null.
			if (resourceAssembly != null)
			{
				var resourceNames = resourceAssembly.GetManifestResourceNames ();
				foreach (var resourceName in resourceNames)
				{
					if (LineDesigner.ReplaceRegistry (resourceName, args.Name))
						return resourceAssembly;
				}

				return null;
			}

			return resourceAssembly;
		}
	};
}
