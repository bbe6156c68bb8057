// Stand-in for AngleSharp 0.9's Configuration, event loop and service types: the loop is handed to the served AngleSharp.
extern alias Served;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using AngleSharp.Dom;
using AngleSharp.Services;
using SB = Served::AngleSharp.Browser;
using SC = Served::AngleSharp.Common;

namespace AngleSharp
{
	public class Configuration
	{
		/// <summary>With CSS, so that elements have their inline style.</summary>
		public static readonly Configuration Default = new Configuration(Served::AngleSharp.CssConfigurationExtensions.WithCss(Served::AngleSharp.Configuration.Default));

		internal readonly Served::AngleSharp.IConfiguration Served;

		Configuration(Served::AngleSharp.IConfiguration served)
		{
			Served = served;
		}

		/// <summary>The served browsing context runs its tasks on the loop that the service creates.</summary>
		public Configuration With(IEventService service)
		{
			return new Configuration(Served::AngleSharp.ConfigurationExtensions.With<SB.IEventLoop>(Served,
				context => new EventLoopAdapter(service.Create((IDocument)Node.Wrap(context.Active)))));
		}
	}

	public enum TaskPriority
	{
		None,
		Normal,
		Microtask,
		Critical
	}

	public interface IEventLoop
	{
		IEventLoopEntry Enqueue(Action<CancellationToken> action, TaskPriority priority);
		void Spin();
		void Shutdown();
	}

	public interface IEventLoopEntry
	{
		bool IsRunning { get; }
		DateTime? Started { get; }
		void Cancel();
	}

	sealed class EventLoopAdapter : SB.IEventLoop
	{
		readonly IEventLoop loop;

		public EventLoopAdapter(IEventLoop loop)
		{
			this.loop = loop;
		}

		public SC.ICancellable Enqueue(Action<CancellationToken> action, SB.TaskPriority priority)
		{
			return new EntryAdapter(loop.Enqueue(action, (TaskPriority)Enum.Parse(typeof(TaskPriority), priority.ToString())));
		}

		public void Spin()
		{
			loop.Spin();
		}

		public void CancelAll()
		{
			loop.Shutdown();
		}

		sealed class EntryAdapter : SC.ICancellable
		{
			readonly IEventLoopEntry entry;

			public EntryAdapter(IEventLoopEntry entry)
			{
				this.entry = entry;
			}

			public bool IsRunning { get { return entry.IsRunning; } }

			public bool IsCompleted { get { return entry.Started != null && !entry.IsRunning; } }

			public void Cancel()
			{
				entry.Cancel();
			}
		}
	}
}

namespace AngleSharp.Services
{
	public interface IService
	{
	}

	public interface IEventService : IService
	{
		IEventLoop Create(IDocument document);
	}
}

namespace AngleSharp.Extensions
{
	public static class PlatformExtensions
	{
		/// <summary>Kept for callers that supply it; the served AngleSharp resolves encodings through .NET itself.</summary>
		public static Lazy<IEnumerable<Tuple<string, Encoding>>> AvailableEncodings { get; set; }
	}
}
