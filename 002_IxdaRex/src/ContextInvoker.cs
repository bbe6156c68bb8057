/*
 * Satisfies ConnectionInfo with fixed answers and empty members: ad hoc persistence, dynamic DNS
 * off, no network processing and no stored data. Only the settable properties keep state. Most
 * methods do nothing, and the query methods return empty or null results.
 */
using System;
using System.Collections.Generic;
using Seldevel.Controller;
using Seldevel.Persistence;
using Seldevel.Model;

namespace IxdaRex
{
    public sealed class ContextInvoker : ConnectionInfo
    {
        /// <summary>
        /// Starts at -1, and nothing shown here changes it.
        /// </summary>
        public int DbID { get; private set; } = -1;

        public SessionPersistenceMode PersistenceMode
        {
            get { return SessionPersistenceMode.AdHoc; }
        }

        public DynamicDnsMode DynamicDnsMode
        {
            get { return DynamicDnsMode.Off; }
        }

        public void LoadPciture(DynamicDnsMode dynamicDnsMode)
        {
   
        }
	/// <summary>
	/// Nothing in this class raises this event.
	/// </summary>
	public event Action OnModification;
	/// <summary>
	/// Zero load cycles and ProcessNetwork false tell callers there is nothing to load or process.
	/// </summary>
	public int AdHocLoadCycles { get { return 0; } }
	public bool ProcessNetwork { get { return false; } }
	public void DisconnectNetwork(TemplateDesigner tracerouteSession, Hosts targetHostName, Seldevel.Model.ProgressInfo progressCallback) { }
	public void DisconnectXmlFile(ClientDictionary tracerouteAttempt, TemplateDesigner tracerouteSession, Hosts traceTargetHostName) { }
	/// <summary>
	/// Both outputs get the current UTC time, which gives an empty search window. They are read
	/// separately, so the two values can differ by a tick.
	/// </summary>
	public void SearchDatabase(TemplateDesigner tracerouteSession, Hosts targetHostName, out DateTime searchStart, out DateTime searchEnd) { searchStart = DateTime.UtcNow; searchEnd = DateTime.UtcNow; }
	public void GenerateActivity(TemplateDesigner tracerouteSession, Hosts targetHostName, DateTime searchStart, DateTime searchEnd, int widthInPixels, int limit) { }
	public void EnableDialog() { }
	public System.Guid SessionID { get; set; }
	public string OriginalTarget { get; set; }
	public System.DateTime StartDateTime { get; set; }
	public System.DateTime EndTimeAtLoaded { get; set; }
	public VectorList TargetHost { get; set; }

	
	public void RegisterPartition () 
	{ 
		
	} 
	 	
		public void TestResource (StoreQueue packetInfo) 
	{ 
		
	} 
	 	
		public void SelectAddin (int index) 
	{ 
		
	} 
	 	
		public void ExitXmlFile (VectorList persistenceProvider) 
	{ 
		
	} 
	 	
		public void RemoveOptions (SessionPersistenceMode sessionPersistenceMode) 
	{ 
		
	} 
	 	
		public void ListForm (TemplateDesigner tracerouteSession, Hosts ip, DateTime searchStart, DateTime searchEnd) 
	{ 
		
	} 
	 	
		public void ReduceNetwork (TemplateDesigner tracerouteSession, DateTime searchStart, int widthInPixels) 
	{ 
		
	} 
	 	
		public void ListXmlFile () 
	{ 
		
	} 
	 	
		public ResourceLayout FormatIcon (TemplateDesigner tracerouteSession, Hosts targetHostName, System.DateTime searchStart) 
	{ 
		
		// Callers must handle a null layout.
		return null; 
	} 
	 	
		public ArraySegment<ClientDictionary> CloneCondition (TemplateDesigner tracerouteSession, Hosts ip, DateTime searchStart, DateTime searchEnd) 
	{ 
		// Starts as a default segment whose Array is null. It is passed by ref so
		// TemplateResolver.OrderAssistant can replace it, and whatever it leaves is returned.
		ArraySegment<ClientDictionary> arraySegment = default(ArraySegment<ClientDictionary>); 
		TemplateResolver.OrderAssistant (ref arraySegment); 
		return arraySegment; 
	} 
	 	
		public System.Collections.Generic.List<ResourceLayout> UpdateSelection (TemplateDesigner tracerouteSession, Hosts ip, int count) 
	{ 
		
		// Each call returns a new empty list, so callers may change it freely.
		return new List<ResourceLayout> (); 
	} 
	 	
		public void CheckBuilder (Hosts ip) 
	{ 
		
	} 
	 	
		public void CloseToolbar (VectorList persistenceProvider) 
	{ 
		
	} 
    }
}
