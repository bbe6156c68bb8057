/*
 * Event-argument classes for session persistence mode changes, collector status changes, comment
 * changes and host alert changes. Each one has a public parameterless constructor and only
 * settable auto-properties with no checks, and all carry the ConstructClass(ConstructType.All)
 * attribute. The data is supplied entirely by whoever raises the event.
 */
using Remoting;
using System;
using Seldevel.Model;

namespace Seldevel.Controller
{
	[ConstructClass(ConstructType.All)]
	public class SessionPersistenceModeChangedEventArgs : ISessionPersistenceModeChangedEventArgs
	{
		
		public SessionPersistenceModeChangedEventArgs()
		{
		}
		
		/// <summary>
		/// Nothing here requires OldMode and NewMode to differ.
		/// </summary>
		public Persistence.SessionPersistenceMode OldMode { get; set; }
		
		public Persistence.SessionPersistenceMode NewMode { get; set; }
	}
	
	[ConstructClass(ConstructType.All)]
	public class CollectorStatusEventArgs : ICollectorStatusEventArgs
	{
		public CollectorStatusEventArgs()
		{
		}
		
		public string CollectorID { get; set; }
		
		public CollectorAction Action { get; set; }

		public CollectorStatus NewStatus { get; set; }
	}
	
	[ConstructClass(ConstructType.All)]
	public class CommentChangedArgs : ICommentChangeArgs
	{
		public CommentChangedArgs()
		{
		}
		
		public Model.IComment Comment { get; set; }
		
		public CommentAction Action { get; set; }
	}
	
	[ConstructClass(ConstructType.All)]
	public class HostHasAlertChangedArgs : IHostHasAlertChangedArgs
	{
		public HostHasAlertChangedArgs()
		{
		}
		
		public int HostID { get; set; }
		
		public bool HasAlert { get; set; }
	}
}
