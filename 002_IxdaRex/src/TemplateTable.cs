/*
 * Manages a set of trace collectors keyed by collector ID, their stored sessions, summaries that
 * group hosts across collectors, and the squad that groups sessions and summaries in the store. A
 * collector is created through one factory method that subscribes the service to the collector's
 * events, and the service passes those events on to the delegate chains held in its private
 * fields. A background thread started by the constructor wakes every 30 seconds, or when
 * signalled, and works through each running collector: it moves a cutoff over the sample sets and
 * drops routes that nothing references. Most session, summary and squad calls use the persistence
 * object attached through EnableFunction(PartitionType), and several of them throw when it is not
 * attached. Opening a squad first closes the current one through DeployCommand, then rebuilds its
 * summaries, collectors and summary entries. Dispose wakes and cancels the thread, closes the
 * squad and then disposes the persistence object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading.Tasks;
using System.Threading;
using Seldevel.Settings;
using Remoting;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.PacketGenerator;
using System.Net;
using Seldevel.Licensing;
using Seldevel.Persistence;
namespace IxdaRex
{
    public sealed partial class TemplateTable : RemotableService, IDisposable, IPingServer
    {
		/// <summary>
		/// Backing field for the default configuration ID. The constructor and SaveMetaSettings set
		/// it from the stored server configuration, and the collector factory uses it when no
		/// configuration ID is given.
		/// </summary>
		private string WKEditor = default;
        public string DefaultConfigurationID
        {
            get
            {
                return WKEditor;
            }

            private set
            {
                WKEditor = value;
            }
        }
		/// <summary>
		/// Backing field for the default trace interval. The collector factory uses it whenever the
		/// requested interval is zero or negative.
		/// </summary>
		private TimeSpan SliceHost = default ;
        public TimeSpan DefaultTraceInterval
        {
            get
            {
                return SliceHost;
            }

            private set
            {
                SliceHost = value;
            }
        }
        /// <summary>
        /// Persistence object. It stays null until EnableFunction(PartitionType) attaches one, and
        /// IsPersistenceInitialized just tests this field.
        /// </summary>
        PartitionType drawer;
        public bool IsPersistenceInitialized()
        {
            return drawer != null;
        }

        /// <summary>
        /// Created in the constructor from the Action argument. Each new collector gets it, and its
        /// ThreadSafeException event is routed to the exception subscribers.
        /// </summary>
        SymbolSettings Subsection;
        /// <summary>
        /// Summaries of the open squad, apart from the all-targets one, which lives in subDock.
        /// Most readers and writers lock the list itself.
        /// </summary>
        List<ConfigFactory> Paths;
        /// <summary>
        /// The all-targets summary. It is set when a squad is opened or by the first call to
        /// GetAllTargetsSummary, and DeployCommand disposes it.
        /// </summary>
        ConfigFactory subDock;
        /// <summary>
        /// The squad that is open now. DeployCommand sets it to null, and eag sets it. Summary and
        /// squad-session records take their SquadDbId from it.
        /// </summary>
        ISquad eventset;
        /// <summary>
        /// A new semaphore with no count is created whenever a squad opens. DeployCommand releases
        /// it once and then drops it, so a thread waiting on it is let through when the squad
        /// closes.
        /// </summary>
        public Semaphore czr = new Semaphore ( 0, int.MaxValue );
        /// <summary>
        /// Cancelling this token ends the trimming loop. The loop checks it before it waits and
        /// again after it wakes.
        /// </summary>
        private CancellationTokenSource RootModel = new CancellationTokenSource ( );
        /// <summary>
        /// Setting this event wakes the trimming loop before its 30-second timeout. Dispose sets it
        /// so the loop can exit promptly.
        /// </summary>
        private AutoResetEvent text = new AutoResetEvent ( false );
        public ISettingStorage dai;
        /// <summary>
        /// Progress objects keyed by their LoaderID. CreateProgressInfo adds them, and ead finds
        /// them, so a client can pass an ID back to LoadPP2.
        /// </summary>
        private Dictionary<string, ProgressInfo> progressInfos;
        /// <summary>
        /// Tracks background aggregation progress across collectors. Access is serialized by
        /// locking this object.
        /// </summary>
        private ContextCollection Editor;

        /// <summary>
        /// Returns the license mode. It reports Unknown until it is replaced, and the trimming loop
        /// calls it once per running collector on every pass.
        /// </summary>
        private Func<LicenseStatusMode> MethodAttribute = () => LicenseStatusMode.Unknown;
        public Func<LicenseStatusMode> EffectiveMode
        {
            get
            {
                return MethodAttribute;
            }

            set
            {
                MethodAttribute = value;
            }
        }

        /// <summary>
        /// Receives every trace-hop event raised by any collector.
        /// </summary>
        private StubResolver TemplateProperty;
        /// <summary>
        /// Lock-free subscribe: read the current chain, build the combined chain, and store it only
        /// if the field still holds what was read. If another thread changed the field in between,
        /// CompareExchange returns that newer chain, the loop condition fails, and the combine is
        /// retried on it, so two concurrent adds both survive. The other add and remove methods and
        /// event accessors below follow the same pattern.
        /// </summary>
        public void add_EnableFunction ( StubResolver value )
        {
            var oldHandler = TemplateProperty;
            StubResolver newHandler;
            do
            {
                newHandler = oldHandler;
                oldHandler = System.Threading.Interlocked.CompareExchange ( ref TemplateProperty, ToolboxInvoker.IncreaseConfig ( Delegate.Combine ( newHandler, value ) ), oldHandler );
            } while ( oldHandler != newHandler );
        }

        /// <summary>
        /// Unsubscribes with the same compare-exchange retry, using Delegate.Remove, which leaves
        /// the chain unchanged when value is not in it.
        /// </summary>
        public void remove_EnableFunction ( StubResolver value )
        {
            var oldHandler = TemplateProperty;
            StubResolver newHandler;
            do
            {
                newHandler = oldHandler;
                oldHandler = System.Threading.Interlocked.CompareExchange ( ref TemplateProperty, ToolboxInvoker.IncreaseConfig ( Delegate.Remove ( newHandler, value ) ), oldHandler );
            } while ( oldHandler != newHandler );
        }

        /// <summary>
        /// Receives completed traces: hop events flagged TraceComplete and each collector's
        /// TraceCompleted event.
        /// </summary>
        private MenuItemToken ServerAction;
        public void add_EnableFunction ( MenuItemToken value )
        {
            var oldHandler = ServerAction;
            MenuItemToken newHandler;
            do
            {
                newHandler = oldHandler;
                oldHandler = System.Threading.Interlocked.CompareExchange ( ref ServerAction, DomainLoader.IncreaseConfig ( Delegate.Combine ( newHandler, value ) ), oldHandler );
            } while ( oldHandler != newHandler );
        }

        public void remove_EnableFunction ( MenuItemToken value )
        {
            var oldHandler = ServerAction;
            MenuItemToken newHandler;
            do
            {
                newHandler = oldHandler;
                oldHandler = System.Threading.Interlocked.CompareExchange ( ref ServerAction, DomainLoader.IncreaseConfig ( Delegate.Remove ( newHandler, value ) ), oldHandler );
            } while ( oldHandler != newHandler );
        }

        /// <summary>
        /// Receives each collector's NextTraceStarted event.
        /// </summary>
        private ComponentToken StreamInformation;
        public void add_EnableFunction ( ComponentToken value )
        {
            var oldHandler = StreamInformation;
            ComponentToken newHandler;
            do
            {
                newHandler = oldHandler;
                oldHandler = System.Threading.Interlocked.CompareExchange ( ref StreamInformation, SymbolCollection.IncreaseConfig ( Delegate.Combine ( newHandler, value ) ), oldHandler );
            } while ( oldHandler != newHandler );
        }

        public void remove_EnableFunction ( ComponentToken value )
        {
            var oldHandler = StreamInformation;
            ComponentToken newHandler;
            do
            {
                newHandler = oldHandler;
                oldHandler = System.Threading.Interlocked.CompareExchange ( ref StreamInformation, SymbolCollection.IncreaseConfig ( Delegate.Remove ( newHandler, value ) ), oldHandler );
            } while ( oldHandler != newHandler );
        }

        /// <summary>
        /// Collector status subscribers. They are called after the service has handled the status
        /// change itself.
        /// </summary>
        private ProcessDesigner CSSlot;

        public event ProcessDesigner CollectionStatusEvent
        {
            add
            {
                var a = CSSlot;
                ProcessDesigner b;
                do
                {
                    b = a;
                    a = System.Threading.Interlocked.CompareExchange ( ref CSSlot, NodeResolver.IncreaseConfig ( Delegate.Combine ( b, value ) ), a );
                } while ( a != b );
            }
            remove
            {
                var a = CSSlot;
                ProcessDesigner EffectPainter;
                do
                {
                    EffectPainter = a;
                    a = System.Threading.Interlocked.CompareExchange ( ref CSSlot, NodeResolver.IncreaseConfig ( Delegate.Remove ( EffectPainter, value ) ), a );
                } while ( a != EffectPainter );
            }
        }

        /// <summary>
        /// Raised by SaveMetaSettings after the new defaults have been applied to every collector.
        /// </summary>
        private ViewContext InternalAPIInterface;
        public event ViewContext SettingsChangedEvent
        {
            add
            {
                var indexerWidth = InternalAPIInterface;
                ViewContext panItemMax;
                do
                {
                    panItemMax = indexerWidth;
                    indexerWidth = System.Threading.Interlocked.CompareExchange ( ref InternalAPIInterface, IconProvider.IncreaseConfig ( Delegate.Combine ( panItemMax, value ) ), indexerWidth );
                } while ( indexerWidth != panItemMax );
            }

            remove
            {
                var indexerWidth = InternalAPIInterface;
                ViewContext panItemMax;
                do
                {
                    panItemMax = indexerWidth;
                    indexerWidth = System.Threading.Interlocked.CompareExchange ( ref InternalAPIInterface, IconProvider.IncreaseConfig ( Delegate.Remove ( panItemMax, value ) ), indexerWidth );
                } while ( indexerWidth != panItemMax );
            }
        }
        /// <summary>
        /// Exception sink. It is fed by Subsection, the trimming loop, background aggregation and
        /// the error paths of squad-session saving.
        /// </summary>
        private TemplateDesigner ActionAttribute;
        public void add_EnableFunction ( TemplateDesigner value )
        {
            var a = ActionAttribute;
            TemplateDesigner b;
            do
            {
                b = a;
                a = System.Threading.Interlocked.CompareExchange ( ref ActionAttribute, IconEditor.IncreaseConfig ( Delegate.Combine ( b, value ) ), a );
            } while ( a != b );
        }

        public void remove_EnableFunction ( TemplateDesigner value )
        {
            var a = ActionAttribute;
            TemplateDesigner b;
            do
            {
                b = a;
                a = System.Threading.Interlocked.CompareExchange ( ref ActionAttribute, IconEditor.IncreaseConfig ( Delegate.Remove ( b, value ) ), a );
            } while ( a != b );
        }
        private SelectionManager WizardSettings;
        public event SelectionManager RouteChangedEvent
        {
            add
            {
                var a = WizardSettings;
                SelectionManager KeyActionUI;
                do
                {
                    KeyActionUI = a;
                    a = System.Threading.Interlocked.CompareExchange ( ref WizardSettings, PluginSettings.IncreaseConfig ( Delegate.Combine ( KeyActionUI, value ) ), a );
                } while ( a != KeyActionUI );
            }

            remove
            {
                var a = WizardSettings;
                SelectionManager KeyActionUI;
                do
                {
                    KeyActionUI = a;
                    a = System.Threading.Interlocked.CompareExchange ( ref WizardSettings, PluginSettings.IncreaseConfig ( Delegate.Remove ( KeyActionUI, value ) ), a );
                } while ( a != KeyActionUI );
            }
        }

        private TextFileCollection ImageElement;

        public void add_EnableFunction ( TextFileCollection value )
        {
            var CommandArgs = ImageElement;
            TextFileCollection snippetCode;
            do
            {
                snippetCode = CommandArgs;
                CommandArgs = System.Threading.Interlocked.CompareExchange ( ref ImageElement, PartitionConverter.IncreaseConfig ( Delegate.Combine ( snippetCode, value ) ), CommandArgs );
            } while ( CommandArgs != snippetCode );
        }

        public void remove_EnableFunction ( TextFileCollection value )
        {
            var a = ImageElement;
            TextFileCollection Columns2;
            do
            {
                Columns2 = a;
                a = System.Threading.Interlocked.CompareExchange ( ref ImageElement, PartitionConverter.IncreaseConfig ( Delegate.Remove ( Columns2, value ) ), a );
            } while ( a != Columns2 );
        }
        /// <summary>
        /// Called with each collector that the factory creates, after it has been added to
        /// Collectors.
        /// </summary>
        private Action<ToolboxStream> GlyphDictionary;
        public void add_EnableFunction ( Action<ToolboxStream> value )
        {
            var a = GlyphDictionary;
            Action<ToolboxStream> FooterCode;
            do
            {
                FooterCode = a;
                a = System.Threading.Interlocked.CompareExchange ( ref GlyphDictionary, IconDictionary.IncreaseConfig ( Delegate.Combine ( FooterCode, value ) ), a );
            } while ( a != FooterCode );
        }

        public void remove_EnableFunction ( Action<ToolboxStream> value )
        {
            var a = GlyphDictionary;
            Action<ToolboxStream> highlightImage;
            do
            {
                highlightImage = a;
                a = System.Threading.Interlocked.CompareExchange ( ref GlyphDictionary, IconDictionary.IncreaseConfig ( Delegate.Remove ( highlightImage, value ) ), a );
            } while ( a != highlightImage );
        }
        /// <summary>
        /// Receives a notice when the persistence object reports a session as stored or deleted.
        /// </summary>
        private DialogSerializer TableColumn;
        public event DialogSerializer SessionPersistenceUpdated
        {
            add
            {
                var a = TableColumn;
                DialogSerializer b;
                do
                {
                    b = a;
                    a = System.Threading.Interlocked.CompareExchange ( ref TableColumn, ImageLayout.IncreaseConfig ( Delegate.Combine ( b, value ) ), a );
                } while ( a != b );
            }
            remove
            {
                var a = TableColumn;
                DialogSerializer b;
                do
                {
                    b = a;
                    a = System.Threading.Interlocked.CompareExchange ( ref TableColumn, ImageLayout.IncreaseConfig ( Delegate.Remove ( b, value ) ), a );
                } while ( a != b );
            }
        }
        /// <summary>
        /// Raised after a new squad is started and after a squad is deleted.
        /// </summary>
        private TemplateConverter SNodeParams;
        public event TemplateConverter SquadListUpdated
        {
            add
            {
                var attribute = SNodeParams;
                TemplateConverter zoomHost;
                do
                {
                    zoomHost = attribute;
                    attribute = System.Threading.Interlocked.CompareExchange ( ref SNodeParams, CommandDesigner.IncreaseConfig ( Delegate.Combine ( zoomHost, value ) ), attribute );
                } while ( attribute != zoomHost );
            }
            remove
            {
                var attribute = SNodeParams;
                TemplateConverter Fields;
                do
                {
                    Fields = attribute;
                    attribute = System.Threading.Interlocked.CompareExchange ( ref SNodeParams, CommandDesigner.IncreaseConfig ( Delegate.Remove ( Fields, value ) ), attribute );
                } while ( attribute != Fields );
            }
        }
        /// <summary>
        /// Raised with the squad at the end of a successful open.
        /// </summary>
        private XmlFileFactory AttributeService;
        public event XmlFileFactory SquadStartedRunning
        {
            add
            {
                var child = AttributeService;
                XmlFileFactory _VectorPane;
                do
                {
                    _VectorPane = child;
                    child = System.Threading.Interlocked.CompareExchange ( ref AttributeService, NodeList.IncreaseConfig ( Delegate.Combine ( _VectorPane, value ) ), child );
                } while ( child != _VectorPane );
            }

            remove
            {
                var child = AttributeService;
                XmlFileFactory _VectorPane;
                do
                {
                    _VectorPane = child;
                    child = System.Threading.Interlocked.CompareExchange ( ref AttributeService, NodeList.IncreaseConfig ( Delegate.Remove ( _VectorPane, value ) ), child );
                } while ( child != _VectorPane );
            }
        }
        /// <summary>
        /// Raised after a summary is created, after one is deleted, and after all are deleted.
        /// </summary>
        private WindowSettings propagationTable;

        public event WindowSettings SummaryListUpdated
        {
            add
            {
                var a = propagationTable;
                WindowSettings b;
                do
                {
                    b = a;
                    a = System.Threading.Interlocked.CompareExchange ( ref propagationTable, ConditionStack.IncreaseConfig ( Delegate.Combine ( b, value ) ), a );
                } while ( a != b );
            }
            remove
            {
                var a = propagationTable;
                WindowSettings b;
                do
                {
                    b = a;
                    a = System.Threading.Interlocked.CompareExchange ( ref propagationTable, ConditionStack.IncreaseConfig ( Delegate.Remove ( b, value ) ), a );
                } while ( a != b );
            }
        }

        /// <summary>
        /// Forwards an exception to the exception subscribers. When there are none, it does
        /// nothing.
        /// </summary>
        void EnableFunction ( Exception a )
        {
            if ( ActionAttribute != null )
            {
                ActionAttribute ( a );
            }
        }

        /// <summary>
        /// Hop events go to TemplateProperty. A hop that ends a trace (TraceComplete) also goes to
        /// the completed-trace chain, so those subscribers see it without waiting for
        /// TraceCompleted.
        /// </summary>
        protected void IncreaseConfig ( ITraceEventArgs a )
        {
            if ( TemplateProperty != null )
            {
                TemplateProperty ( a );
            }

            if ( a.TraceComplete && ServerAction != null )
            {
                ServerAction ( a );
            }
        }

        protected void RebuildControl ( INextTraceStartedEventArgs a )
        {
            if ( StreamInformation != null )
            {
                StreamInformation ( a );
            }
        }

        protected void CopyResource ( ITraceEventArgs a )
        {
            if ( ServerAction != null )
            {
                ServerAction ( a );
            }
        }

        /// <summary>
        /// Backing field for Collectors. The collection is keyed by collector ID, created once in
        /// the constructor, and cleared by CloseCollectors.
        /// </summary>
        CollectorList RootGroup;
        protected CollectorList Collectors
        {
            get
            {
                return RootGroup;
            }

            private set
            {
                RootGroup = value;
            }
        }
        /// <summary>
        /// Created in the constructor with true. get_EnableFunction exposes it, and
        /// GetAllHostStatDefs reads its host statistic definitions from it.
        /// </summary>
        private ActionLoader Imagevm;

        public ActionLoader get_EnableFunction()
        {
            return Imagevm;
        }

        /// <summary>
        /// The defaults for new traces come from the stored server configuration. The send loops
        /// get the thread priority setter, and the trimming loop runs on a background thread until
        /// Dispose.
        /// </summary>
        public TemplateTable ( IServerTransport a, ISettingStorage b, Action c ) : base ( a, BuilderResolver.IncreaseConfig ( 1955 ), true )
        {
            // dai has to be assigned before GetServerConfiguration is called on it below.
            dai = b;
            Collectors = new CollectorList ( );
            Paths = new List<ConfigFactory> ( );
            progressInfos = new Dictionary<string, ProgressInfo> ( );
            Editor = new ContextCollection ( );
            Imagevm = new ActionLoader ( true );
            Subsection = new SymbolSettings ( c );
            // Exceptions raised inside Subsection flow into the same sink as the service's own
            // errors.
            Subsection.ThreadSafeException += EnableFunction;
            // Passing null asks storage for the default configuration, the same call that
            // GetConfiguration makes for an empty ID.
            ServerConfiguration d = dai.GetServerConfiguration ( null );
            DefaultConfigurationID = d.ID;
            DefaultTraceInterval = d.Engine.TraceInterval;
            // Marked as background so the loop does not keep the process alive. Dispose stops it
            // through RootModel and text.
            new Thread ( EnableFunction ) { IsBackground = true }.Start ( );
        }

        /// <summary>
        /// Trimming loop. For each running collector it picks a cutoff time, passes
        /// SampleSets.PrintOptions a range ending at the last stored, complete set at or before
        /// that time, and then drops routes that neither a sample set nor a popular route uses. It
        /// holds the collector's Entities lock while it does this.
        /// </summary>
        void EnableFunction()
        {
            Thread.CurrentThread.Name = BuilderResolver.IncreaseConfig ( 111979 );

            ActivityTree EffectPainter = null;

            while ( !RootModel.IsCancellationRequested )
            {
                // The wait returns after 30 seconds or as soon as text is set. Cancellation is
                // checked again after waking, so Dispose does not cause one more pass.
                text.WaitOne ( TimeSpan.FromSeconds ( 30 ) );
                try
                {
                    if ( RootModel.IsCancellationRequested )
                    {
                        break;
                    }

                    // Iterates over a snapshot, so collectors added or closed during the pass do
                    // not break the enumeration.
                    foreach ( ToolboxStream collector in Collectors.Values.ToList ( ) )
                    {
                        if ( collector.Status != CollectorStatus.Running )
                        {
                            continue;
                        }

                        // Default cutoff, computed from the current UTC time and 600 seconds. The
                        // branches below may replace it.
                        DateTime SController = DomainQueue.IncreaseConfig ( DateTime.UtcNow, TimeSpan.FromSeconds ( 600 ) );
                        // In Free mode only the newest 1000 sample sets count. With 1500 sets,
                        // index 500 becomes the start trace and its time becomes the cutoff, and
                        // the session's ProcessTextFile is given the range from DateTime(0) to a
                        // time derived from that cutoff and one second. With 1 to 1000 sets, the
                        // cutoff is the first set's time.
                        if ( EffectiveMode ( ) == LicenseStatusMode.Free )
                        {
                            lock ( collector.Entities )
                            {
                                if ( collector.Entities.SampleSets.Count ( ) > 1000 )
                                {
                                    var a = collector.Entities.SampleSets.Values [ collector.Entities.SampleSets.Count ( ) - 1000 ];
                                    if ( !a.IsStartTrace )
                                    {
                                        a.IsStartTrace = true;
                                    }
                                    SController = collector.Entities.SampleSets.Values [ collector.Entities.SampleSets.Count ( ) - 1000 ].TraceDatime;
                                    collector.Session.ProcessTextFile ( collector.Entities, collector.Hosts, new DateTime ( 0 ), DomainQueue.IncreaseConfig ( SController, TimeSpan.FromSeconds ( 1 ) ) );
                                }
                                else if ( collector.Entities.SampleSets.Count ( ) > 0 )
                                {
                                    SController = collector.Entities.SampleSets.Values [ 0 ].TraceDatime;
                                }
                            }

                            // In Free mode every pending request in btu is dropped.
                            lock ( collector.btu )
                            {
                                collector.btu.Clear ( );
                            }
                        }
                        else
                        {
                            lock ( collector.btu )
                            {
                                // Outside Free mode, requests are dropped when
                                // RegistryService.IncreaseConfig of now and DateRequested is over
                                // 120 seconds. The earliest LoadedTo among the requests left holds
                                // the cutoff back so that their data stays in range.
                                collector.btu.RemoveAll ( request => RegistryService.IncreaseConfig ( DateTime.UtcNow, request.DateRequested ) > TimeSpan.FromSeconds ( 120 ) );
                                if ( collector.btu.Count > 0 )
                                {
                                    SController = collector.btu.Min ( z => z.LoadedTo );
                                }
                                else
                                {
                                    SController = DomainQueue.IncreaseConfig ( DateTime.UtcNow, TimeSpan.FromSeconds ( 600 ) );
                                }
                            }
                        }

                        lock ( collector.Entities )
                        {
                            // PrintOptions(SController) returns an index, or a negative value
                            // handled as a binary-search complement.
                            int i = collector.Entities.SampleSets.PrintOptions ( SController );
                            if ( i < 0 )
                            {
                                // ~i - 1 is the last set before the insertion point. For example,
                                // a cutoff between indexes 3 and 4 gives ~4, and the computation
                                // gives 3. A cutoff before every set gives -1, and then no range
                                // is passed.
                                i = ~i - 1;
                                // When this equals Count, the rest of the work for this collector
                                // is skipped for this pass, route pruning included.
                                if ( i == collector.Entities.SampleSets.Count)
                                {
                                    continue;
                                }
                            }

                            if ( i > -1 )
                            {
                                // Steps back past sets that are not stored yet (DbId 0) or not
                                // complete, so the range never ends on one of them. It stops at
                                // index 0.
                                while ( i > 0 && ( ( EffectPainter = collector.Entities.SampleSets.Values [ i ] ).DbId == 0 || !EffectPainter.IsComplete ) )
                                {
                                    i--;
                                }

                                // Passes the range from 0 to i, as computed above, to
                                // SampleSets.PrintOptions.
                                collector.Entities.SampleSets.PrintOptions ( 0, i );
                            }

                            // The PopularRoutes lock keeps the popular list from changing while
                            // routes are checked against it. Routes are compared with ==.
                            lock ( collector.RouteBuilder.PopularRoutes )
                            {
                                foreach ( var route in LineEventArgs.IncreaseConfig ( collector.Entities.Routes.Values ) )
                                {
                                    var a = false;
                                    foreach ( var b in collector.Entities.SampleSets.Values )
                                    {
                                        if ( route == b.Route )
                                        {
                                            a = true;
                                            break;
                                        }
                                    }

                                    if ( !a )
                                    {
                                        foreach ( var popularRoute in collector.RouteBuilder.PopularRoutes )
                                        {
                                            if ( route == popularRoute )
                                            {
                                                a = true;
                                                break;
                                            }
                                        }
                                    }

                                    if ( !a )
                                    {
                                        collector.Entities.Routes.Values.Remove ( route );
                                    }
                                }
                            }
                        }
                    }
                }
                catch ( Exception ex )
                {
                    // A failed pass is reported, and the loop carries on at its next wake.
                    EnableFunction ( ex );
                }
            }
        }
        /// <summary>
        /// Attaches or replaces the persistence object: it unsubscribes from the old one and
        /// subscribes to the new one. Passing null detaches it. A stored session becomes
        /// NewSessionPersisted, and a deleted session becomes SessionDeleted.
        /// </summary>
        public void EnableFunction ( PartitionType permissions )
        {
            if ( drawer != null )
            {
                drawer.RebuildControl -= EnableFunction;
                drawer.CopyResource -= CheckPlugin;
            }

            drawer = permissions;
            if ( drawer != null )
            {
                drawer.RebuildControl += EnableFunction;
                drawer.CopyResource += CheckPlugin;
            }
        }

        void EnableFunction ( Guid a )
        {
            EnableFunction ( a, SessionPersistenceUpdateType.NewSessionPersisted );
        }

        void CheckPlugin ( Guid a )
        {
            EnableFunction ( a, SessionPersistenceUpdateType.SessionDeleted );
        }

        /// <summary>
        /// Turns a storage notice into SessionPersistenceUpdateArgs with the session GUID as a
        /// string. Nothing is built if no one subscribes.
        /// </summary>
        void EnableFunction ( Guid a, SessionPersistenceUpdateType b )
        {
            if ( TableColumn != null )
            {
                TableColumn ( new SessionPersistenceUpdateArgs ( )
                {
                    UpdateType = b,
                    SessionID = a.ToString ( )
                } );
            }
        }

        /// <summary>
        /// An empty ID is turned into null, so "" and null both return the default configuration.
        /// </summary>
        public IBaseConfiguration GetConfiguration(string configID)
        {
            if (string.IsNullOrEmpty (configID))
            {
                configID = null;
            }
            var grandchild = dai.GetServerConfiguration (configID);
            if (grandchild != null)
            {
                return grandchild;
            }
            return null;
        }

        public string GetDefaultConfigID()
        {
            return DefaultConfigurationID;
        }

        public TimeSpan GetDefaultTraceInterval()
        {
            return DefaultTraceInterval;
        }
        /// <summary>
        /// Collector factory. A positive interval is used as given, and anything else falls back to
        /// the default, so TimeSpan.Zero gives DefaultTraceInterval. A null configuration ID gives
        /// DefaultConfigurationID, and c becomes the session ID. The collector's events are
        /// subscribed, the collector is added to Collectors, and then the new-collector subscribers
        /// are told.
        /// </summary>
        ToolboxStream EnableFunction ( string a = null, TimeSpan b = default ( TimeSpan ), string c = null )
        {
            ToolboxStream d = new ToolboxStream ( this, Subsection, Transport, c );
            d.TraceInterval = b > default ( TimeSpan ) ? b : DefaultTraceInterval;
            d.SetConfiguration ( a ?? DefaultConfigurationID );

            // Status changes go to the public handler below. It removes closed collectors and
            // saves the squad record of the others.
            d.StatusChanged += EnableFunction;
            d.TraceHopEvent += IncreaseConfig;
            d.NextTraceStarted += RebuildControl;
            d.TraceCompleted += CopyResource;
            d.EngineException += EnableFunction;
            // Configuration and interval changes both save the collector's squad session record
            // again, so a reopened squad restores the new values.
            d.ConfigurationChanged += EnableFunction;
            d.TraceIntervalChanged += EnableFunction;
            Collectors.AddCollector ( d );
            GlyphDictionary?.Invoke ( d );

            return d;
        }

        void EnableFunction ( IConfigurationChangedArgs a )
        {
            EnableFunction ( CheckPlugin ( a.CollectorID ) );
        }

        void EnableFunction ( ITraceIntervalChangedArgs a )
        {
            EnableFunction ( CheckPlugin ( a.CollectorID ) );
        }

        /// <summary>
        /// Reports false when Collectors is null and when it is empty.
        /// </summary>
        public bool HasAnyCollectors()
        {
            int? count = Collectors?.Count;
            return count.HasValue && count.GetValueOrDefault() > 0;
        }

        /// <summary>
        /// The exception is thrown and caught, rather than just created, so that it carries a stack
        /// trace when it reaches the exception subscribers.
        /// </summary>
        public void ThrowTextException()
        {
            try
            {
                throw new Exception ( BuilderResolver.IncreaseConfig ( 112018 ) );
            }
            catch ( Exception ex )
            {
                ActionAttribute ( ex );
            }
        }

        public int CollectorCount ( )
        {
            return Collectors != null ?Collectors.Count:0;
        }

        /// <summary>
        /// Counts collectors whose IsRunning is true. Null entries are not counted.
        /// </summary>
        public int RunningCollectorCount()
        {
            return (Collectors?.Count(c => c.Value?.IsRunning == true)) ?? 0;
        }

        /// <summary>
        /// Saves a collector's row for the open squad. With no squad open, an error goes to the
        /// exception sink and nothing is stored. A missing configuration ID is stored as the empty
        /// GUID, and the interval is stored in whole milliseconds, so 1.5 s is stored as 1500.
        /// </summary>
        void EnableFunction ( ToolboxStream a )
        {
            if ( eventset == null )
            {
                ActionAttribute ( new Exception ( BuilderResolver.IncreaseConfig ( 112075 ) ) );
                return;
            }

            SquadSession b = new SquadSession
            {
                ConfigID = a.ConfigurationID ?? Guid.Empty.ToString ( ),
                TraceInterval = ( int ) a.GetTraceInterval ( ).TotalMilliseconds,
                SquadDbId = eventset.DbId,
                SessionID = a.SessionID,
                RunningState = a.Status == CollectorStatus.Running ? ( int ) SquadSessionRunningState.IsRunning : ( int ) SquadSessionRunningState.IsNotRunning
            };
            drawer.SquadStorage.CheckPlugin ( b );
        }

        /// <summary>
        /// A null ID returns null without searching the collection.
        /// </summary>
        public ICollector GetCollectorByID ( string collectorID )
        {
            return collectorID == null ? null : CheckPlugin ( collectorID );
        }

        /// <summary>
        /// Guid.Parse throws FormatException for a string that is not a GUID. When no collector
        /// matches, the result is null.
        /// </summary>
        public string GetCollectorIDBySessionID(string sessionID)
        {
            return eaa ( Guid.Parse ( sessionID ) )?.CollectorId;
        }

        public ToolboxStream EnableFunction ( string a )
        {
            return eaa ( Guid.Parse ( a ) );
        }

        /// <summary>
        /// Opens a new trace. If a session ID is given and persistence is attached, any stored
        /// session with that ID, and any collector holding it, is deleted first. With persistence,
        /// a session record is created, AdHoc mode is chosen when the server settings ask for it,
        /// and the collector gets the shared aggregate-request store.
        /// </summary>
        public string CreateNewTrace(string targetDescription, IPAddress targetIP, string targetHostname, string configID, TimeSpan traceInterval, string newSessionID, bool autoStart)
        {
            if (!string.IsNullOrEmpty(newSessionID) && IsPersistenceInitialized())
            {
                DeleteSession(newSessionID);
            }
            ToolboxStream stream = EnableFunction ( configID, traceInterval, newSessionID );
            stream.Session.OriginalTarget = targetDescription;
            SolutionList _coll = null;
            if ( IsPersistenceInitialized ( ) )
            {
                _coll = drawer.BatchBuildMenuItem ( stream.IncreaseConfig ( ), targetDescription );
                _coll.OriginalTarget = targetDescription;
                SessionPersistenceMode _persitMode = dai.GetServerSettings ( ).AdHocSettings.StartNewSessionsAdHocMode ? SessionPersistenceMode.AdHoc : default ( SessionPersistenceMode );
                _coll.SortWindow ( _persitMode );
                stream.AggregateRequests = drawer.AggregateSampleRequests;
            }

            stream.Session = _coll;

            // Sets the target, saves the squad session record, and adds the target host to the
            // all-targets summary with entry DbId 0. Only after all of that does autoStart start
            // the collector.
            stream.IncreaseConfig(targetDescription, targetIP, targetHostname);
            EnableFunction(stream);
            subDock?.CopyResource(stream, stream.TargetHost, 0);
            if(autoStart)
            {
                stream.Start();
            }
            return stream.CollectorId;
        }

        public string LoadSession(string sessionID)
        {
            return EnableFunction(sessionID, true).CollectorId;
        }

        /// <summary>
        /// Opens a stored session in a collector, and throws without persistence. If a collector
        /// already holds that session ID, it is returned without reloading. A string that is not a
        /// GUID, or an ID that is not stored, gives null. When b is true, the loaded session is
        /// also recorded in the open squad.
        /// </summary>
        ToolboxStream EnableFunction ( string a, bool b = true )
        {
            if ( !IsPersistenceInitialized ( ) )
            {
                throw new Exception ( BuilderResolver.IncreaseConfig ( 112176 ) );
            }

            if ( Guid.TryParse ( a, out Guid sessionId ) )
            {
                foreach ( var x in Collectors )
                {
                    if ( x.Value.SessionID == a )
                    {
                        return x.Value;
                    }
                }

                var _storedSummary = drawer.LoadToolbox ( sessionId );
                if ( _storedSummary != null )
                {
                    var stream = EnableFunction ( null, TimeSpan.Zero, null );
                    stream.AggregateRequests = drawer.AggregateSampleRequests;

                    stream.RebuildControl ( _storedSummary );
                    if ( b )
                    {
                        EnableFunction ( stream );
                    }

                    // Uses cached host statistics for the session if storage has them. Otherwise a
                    // background aggregation over the whole data set is started.
                    var _cachedHostStats = drawer.AggregateSampleRequests.CopyResource ( stream.Session.DbID );
                    if ( _cachedHostStats != null )
                    {
                        stream.IncreaseConfig ( _cachedHostStats );
                    }
                    else
                    {
                        PublishReference ( stream );
                    }

                    subDock?.CopyResource ( stream, stream.TargetHost, 0 );
                    return stream;
                }
            }

            return null;
        }

        /// <summary>
        /// When a collector closes, its entry is looked up before it is removed from Collectors,
        /// because the squad session row is deleted by its session ID afterwards. Any other status
        /// saves the row again. In both cases the status subscribers are told last.
        /// </summary>
        public void EnableFunction ( ICollectorStatusEventArgs a )
        {
            if ( a.NewStatus == CollectorStatus.Closed )
            {
                var openSession = CheckPlugin ( a.CollectorID );
                bool b = Collectors.Remove ( a.CollectorID );
                if ( eventset != null )
                {
                    if ( openSession != null )
                    {
                        drawer.SquadStorage.DeployCommand ( openSession.SessionID, eventset.DbId );
                    }
                }
            }
            else
            {
                var a_collector = CheckPlugin ( a.CollectorID );
                EnableFunction ( a_collector );
            }

            CSSlot?.Invoke ( a );
        }

        /// <summary>
        /// Writes the collector's data into memory and returns the bytes. Any failure while writing
        /// gives an empty array, not an exception.
        /// </summary>
        public async Task<byte[]> SavePP2(string collectorID, string machineInfo, PcitureResolver platform, string os, string build, int numOfSamples, ILicense license)
        {
            using (var fileStream = new System.IO.MemoryStream ( ))
            {
                var collector = CheckPlugin ( collectorID );

                try
                {
                    // numOfSamples counts the newest traces to write; -1 writes them all.
                    await NetworkTree.IncreaseConfig ( collector, fileStream, machineInfo, platform, os, build, numOfSamples );
                    return fileStream.ToArray ( );
                }
                catch ( Exception )
                {
                    return new byte[0];
                }
            }
        }

        public void SaveCsv(string collectorID, System.IO.Stream csvDataStream, bool wideFormat = false, string dateFormat = "u", FunctionHelper focusRange = null)
        {
            var collector = CheckPlugin(collectorID);

            collector.IncreaseConfig(csvDataStream, wideFormat, dateFormat, focusRange);
        }
        /// <summary>
        /// Registers the progress object under its LoaderID so that LoadPP2 can find it.
        /// Dictionary.Add throws if that ID is already registered.
        /// </summary>
        public IProgressInfo CreateProgressInfo()
        {
            var pi = new ProgressInfo ( Transport );
            progressInfos.Add(pi.LoaderID, pi);

            return pi;
        }

        /// <summary>
        /// Returns null for an unknown loader ID.
        /// </summary>
        public ProgressInfo ead(string loaderID)
        {
            ProgressInfo pi = null;
            var success = progressInfos.TryGetValue(loaderID, out pi);
            return pi;
        }

        /// <summary>
        /// Imports file bytes into a new collector. The three actions capture the collector
        /// variable, not its value, so they use the collector assigned further down. With
        /// importToDB, a session ID is generated if none is given, and a stored session record is
        /// created before the decode.
        /// </summary>
        public async Task<string> LoadPP2(byte[] fileBytes, string machineInfo, string loaderID, int numOfSamples, bool importToDB, string newSessionID, string targetDescription)
        {
            string resultLog;
            using ( var fileStream = new System.IO.MemoryStream ( fileBytes ) )
            {
                ProgressInfo info = ead(loaderID);
                ToolboxStream collector = null;

                Action asyncSchedEntitiesAndPacketLoad = () =>
                {
                    collector.IncreaseConfig(info);
                };
               
                Action syncDetectorChange = () =>
                {
                    collector.Session.LoadToolbox(collector.Entities, collector.Hosts, info);
                };

                Action syncRendererChange = () =>
                {
                    collector.IncreaseConfig(info);
                };

                if (importToDB)
                {
                    if(string.IsNullOrEmpty(newSessionID))
                    {
                        newSessionID = Guid.NewGuid ( ).ToString ( );
                    }

                    collector = await Task.Run ( ( ) => EnableFunction ( null, TimeSpan.Zero, newSessionID ) );
                    collector.Session = drawer.BatchBuildMenuItem ( collector.IncreaseConfig ( ), targetDescription );
                    collector.AggregateRequests = drawer.AggregateSampleRequests;
                    try
                    {
                        // The first action runs on the thread pool while the session load and the
                        // decode run on this thread. It is awaited before the renderer step runs.
                        Task importTask = Task.Run ( asyncSchedEntitiesAndPacketLoad );
                        syncDetectorChange();

                        PptImportDecipher.DtDecodeFile ( collector, fileStream, info, machineInfo, numOfSamples );
                        collector.SetConfiguration(collector.ConfigurationID);

                        await importTask;
                        syncRendererChange();
                    }
                    finally
                    {
                        // Runs even when the decode fails. It calls the aggregate-request store
                        // for the session, then applies cached trace info if there is any, or runs
                        // the renderer step if there is none.
                        drawer.AggregateSampleRequests.IncreaseConfig ( collector.Session.DbID );

                        var cachedTraceInfo = drawer.AggregateSampleRequests.CopyResource ( collector.Session.DbID );
                        if ( cachedTraceInfo != null )
                        {
                            collector.IncreaseConfig ( cachedTraceInfo );
                        }
                        else
                        {
                            syncRendererChange ( );
                        }
                    }
                }
                else
                {
                    // Without importToDB, the same load and decode run on the session the
                    // collector was created with.
                    int numSamplesLoaded = 0;

                    collector = await Task.Run ( ( ) => EnableFunction ( null, TimeSpan.Zero, newSessionID ) );
                    Task importTask = Task.Factory.StartNew(asyncSchedEntitiesAndPacketLoad);
                    syncDetectorChange();
                    try
                    {
                        PptImportDecipher.DtDecodeFile(collector, fileStream, info, machineInfo, numOfSamples);
                        numSamplesLoaded = collector.Entities.SampleSets.Count;
                        syncRendererChange();
                        collector.SetConfiguration(collector.ConfigurationID);
                    }
                    finally
                    {
                        drawer.AggregateSampleRequests.IncreaseConfig(collector.Session.DbID);
                        var cachedTraceInfo = drawer.AggregateSampleRequests.CopyResource(collector.Session.DbID);
                        if (cachedTraceInfo != null)
                        {
                            collector.IncreaseConfig(cachedTraceInfo);
                        }
                        else
                        {
                            syncRendererChange();
                        }
                    }
                    resultLog = $"Loaded {numSamplesLoaded} of {numOfSamples} into '"+targetDescription+"'";
                }

                return collector.CollectorId;
            }
        }

        bool EnableFunction ( uint a, bool b )
        {
            bool c = true;
    
            return c;
        }
        /// <summary>
        /// Linear search that returns the first collector whose IncreaseConfig() equals the GUID,
        /// or null.
        /// </summary>
        public ToolboxStream eaa ( Guid a )
        {
            foreach ( var b in Collectors )
            {
                if ( b.Value.IncreaseConfig ( ) == a)
                {
                    return b.Value;
                }
            }

            return null;
        }
        public ToolboxStream CheckPlugin ( string a )
        {
            Collectors.TryGetValue ( a, out var collector );

            return collector;
        }

        public bool ContainsCollectorKey(string collectorID)
        {
            return Collectors.ContainsKey(collectorID);
        }
        /// <summary>
        /// Closes a collector by ID. An unknown ID is ignored unless b is true, in which case it
        /// throws.
        /// </summary>
        protected void eaf ( string a, bool b = false )
        {
            if ( Collectors.ContainsKey ( a ) )
            {
                var collector = Collectors [ a ];
                var disp = collector.Close ( );
            }
            else if ( b )
            {
                throw new Exception ( BuilderResolver.IncreaseConfig ( 112301 ) );
            }
        }

        public ISessionSnapshot[] GetAllStoredSessions()
        {
            return EnableFunction ( false );
        }

        public ISessionSnapshot[] GetAllStoredSessionsSlim()
        {
            return EnableFunction ( true );
        }

        public bool HasStoredSessions()
        {
            return drawer.CheckPlugin();
        }

        /// <summary>
        /// The slim list leaves out sessions without samples. A session open in a collector is
        /// marked active while it runs and paused otherwise.
        /// </summary>
        ISessionSnapshot[] EnableFunction ( bool a )
        {
            // a selects the slim store query, DeployCommand, or the full one, PublishReference.
            ISessionSnapshot[] b = a ? drawer.DeployCommand ( ) : drawer.PublishReference ( );
            foreach ( var c in b )
            {
                var d = Collectors.Values.FirstOrDefault ( x => x.SessionID == c.SessionID );
                if ( d != null )
                {
                    c.State = d.IsRunning ? SessionState.Active : SessionState.Pause;
                }
            }
            return b;
        }

        /// <summary>
        /// Throws when no persistence object is attached. Otherwise the threshold is passed to
        /// ExtractBitmap.
        /// </summary>
        public void IncremementAdHocLoadCycles(int deleteThreshold)
        {
            if (!IsPersistenceInitialized())
            {
                throw new Exception(BuilderResolver.IncreaseConfig(112348));
            }
            drawer.ExtractBitmap(deleteThreshold);
        }

        public void CheckPlugin()
        {
            Subsection.CheckPlugin();
        }

        /// <summary>
        /// Returns every collector except Uninitialized ones.
        /// </summary>
        public ICollector[] dzw()
        {
            List<ICollector> response = new List<ICollector>();
            foreach(var pair in Collectors)
            {
                var collector = pair.Value;
                switch(collector.Status)
                {
                    case CollectorStatus.Uninitialized:
                        continue;
                    default:
                        response.Add(collector);
                        break;
                }
            }
            return response.ToArray();
        }

        /// <summary>
        /// Pauses only Running collectors. The snapshot lets a status change during Pause alter the
        /// collection.
        /// </summary>
        public void PauseAllRunningCollectors()
        {
            foreach (var collector in Collectors.Values.ToList())
            {
                if (collector != null)
                {
                    switch (collector.Status)
                    {
                        case CollectorStatus.Running:
                            collector.Pause();
                            break;
                    }
                }
            }
        }

        public string[] GetRunningCollectorsIDs()
        {
            return Collectors.Values.Where(c => c.Status != CollectorStatus.Uninitialized).Select(c => c.CollectorId).ToArray();
        }
        /// <summary>
        /// Any collector holding the session is closed first, and then the stored session is
        /// deleted. The store's string result is returned.
        /// </summary>
        public string DeleteSession(string sessionID)
        {
            if (!IsPersistenceInitialized())
            {
                throw new Exception(BuilderResolver.IncreaseConfig(112459));
            }
            var stream = Collectors.Values.FirstOrDefault(s => s.SessionID == sessionID);
            if (stream != null)
            {
                eaf(stream.CollectorId);
            }
            return drawer.CloseTextFile ( sessionID );
        }

        public IMetaStuff GetSettingMetaUI(string metaUIType)
        {
            if (dai != null)
            {
                return dai.GetServerMetaStuff(metaUIType);
            }

            return null;
        }

        /// <summary>
        /// Saves the settings and reloads the defaults. Each collector then applies its own
        /// configuration ID again so that changed stored configurations take effect.
        /// </summary>
        public void SaveMetaSettings(MetaUI.MetaSettings settings)
        {
            ServerSettings ss = new ServerSettings();
            settings.Save(ss);
            dai.SaveServerSettings(ss);

            // update the default configurations and settings in this plugin
            ServerConfiguration sc = dai.GetServerConfiguration(null);
            DefaultConfigurationID = sc.ID;
            DefaultTraceInterval = sc.Engine.TraceInterval;

            foreach (var collector in Collectors)
            {
                collector.Value.SetConfiguration(collector.Value.ConfigurationID);
            }

            // fire settings changed event
            if (InternalAPIInterface != null)
            {
                var e = new SettingsChangedEventArgs();
                InternalAPIInterface(e);
            }
        }

        public IBaseConfiguration[] GetConfigurations()
        {
            return dai.GetServerConfigurations();
        }

        public ServerConfiguration eae ( string a )
        {
            return dai.GetServerConfiguration ( a );
        }

        /// <summary>
        /// Adds to SymbolSettings.ctu, which is static, so every instance sees the entries.
        /// GetPacketTypeMeta returns the first entry with a matching ID.
        /// </summary>
        public void EnableFunction(params PacketGenInfo[] bookmarks)
        {
            foreach (PacketGenInfo b in bookmarks)
            {
                SymbolSettings.ctu.Add(b);
            }
        }

        public IMetaStuff GetPacketTypeMeta(string id)
        {
            PacketGenInfo _staticInfo = SymbolSettings.ctu.FirstOrDefault ( bi => bi.ID == id );
            if ( _staticInfo != null ) 
            { 
                return _staticInfo.GetSettingMeta ( ); 
            }
            return null;
        }
        /// <summary>
        /// Single throws when no summary, or more than one, has the ID. The all-targets summary
        /// cannot be deleted. The summary is disposed and removed under the lock, and only then is
        /// its stored record deleted.
        /// </summary>
        public void DeleteSummary(string summaryUniqueID)
        {
            ConfigFactory Digit;
            lock (Paths)
            {
                Digit = Paths.Single(_ => _.UniqueID == summaryUniqueID);
                if (Digit.IsAllTargets)
                {
                    throw new Exception(BuilderResolver.IncreaseConfig(112574));
                }
                Digit.Dispose();
                Paths.Remove(Digit);
            }
            drawer.SquadStorage.LoadToolbox(Digit.DbId);
            if (propagationTable != null)
            {
                propagationTable();
            }
        }

        /// <summary>
        /// The first call with no squad summary creates an all-targets summary with a fresh GUID.
        /// This method does not store it.
        /// </summary>
        public ISummary GetAllTargetsSummary()
        {
            var level = subDock;
            if (level == null)
            {
                level = subDock = new ConfigFactory(this, true, Transport, BuilderResolver.IncreaseConfig(112647), Guid.NewGuid().ToString());
            }
            return level;
        }
        public ISummary CreateNewSummaryAutoNamed()
        {
            var description = NextSummaryName();
            return CreateNewSummary(description);
        }

        /// <summary>
        /// Needs an open squad, because it reads eventset.DbId. The record is stored first, and its
        /// DbId is copied to the new summary after the store call. Rename and change events are
        /// hooked so that later edits are saved too.
        /// </summary>
        public ISummary CreateNewSummary(string description)
        {
            SquadSummary newSummary = new SquadSummary
            {
                Description = description,
                Guid = Guid.NewGuid(),
                SquadDbId = eventset.DbId
            };

            drawer.SquadStorage.CloseTextFile ( newSummary );

            ConfigFactory summaryEntity = new ConfigFactory(this, false, Transport, description, newSummary.Guid.ToString());
            summaryEntity.DbId = newSummary.DbId;
            lock (Paths)
            {
                Paths.Add(summaryEntity);
            }

            summaryEntity.SummaryChanged += EnableFunction;
            summaryEntity.SummaryRenamed += PublishReference;

            if (propagationTable != null)
            {
                propagationTable();
            }

            return summaryEntity;
        }

        /// <summary>
        /// Saves a renamed summary. The all-targets summary is checked first, then the list. First
        /// throws if neither holds the GUID. The stored name is taken from the summary entity.
        /// </summary>
        void PublishReference(string summaryGuid, string newName)
        {
            ConfigFactory summaryEntity;
            if (string.Equals(subDock.UniqueID, summaryGuid))
            {
                summaryEntity = subDock;
            }
            else
            {
                lock (Paths)
                {
                    summaryEntity = Paths.First(_ => string.Equals(_.UniqueID, summaryGuid));
                }
            }
            SquadSummary
                _dto = new SquadSummary
                {
                    DbId = summaryEntity.DbId,
                    Description = summaryEntity.Name,
                    Guid = Guid.Parse(summaryEntity.UniqueID),
                    SquadDbId = eventset.DbId,
                    IsAllTargets = summaryEntity.IsAllTargets
                };

            drawer.SquadStorage.CloseTextFile(_dto);
        }
        /// <summary>
        /// HostAdded stores a summary entry, reusing the DbId of an existing entry for that
        /// collector and host, or 0 when there is none. HostRemoved deletes the entry only if the
        /// summary still exists and the collector has a session ID.
        /// </summary>
        void EnableFunction(ISummaryChangedEventArgs a)
        {
            if (a.ChangeType == SummaryChangeType.HostAdded)
            {
                ICollector collector = GetCollectorByID(a.CollectorID);
                if (collector != null)
                {
                    ConfigFactory summaryInfo;
                    lock (Paths)
                    {
                        summaryInfo = Paths.First(_ => string.Equals(_.UniqueID, a.SummaryGuid));
                    }

                    SquadSummaryEntry sse = new SquadSummaryEntry
                    {
                        HostID = a.HostID,
                        SessionID = collector.SessionID,
                        SquadDbId = eventset.DbId,
                        SummaryDbId = summaryInfo.DbId,
                        DbId = summaryInfo.CopyResource(a.CollectorID, a.HostID)?.DbId ?? 0
                    };

                    drawer.SquadStorage.ExtractBitmap(sse);
                }
            }
            else if (a.ChangeType == SummaryChangeType.HostRemoved)
            {
                ConfigFactory s;
                lock (Paths)
                {
                    // the updated summary itself may have been deleted, so need to check for null
                    s = Paths.FirstOrDefault(_ => string.Equals(_.UniqueID, a.SummaryGuid));
                }

                if (s != null)
                {
                    int summaryDbId = s.DbId;
                    string collectorSessionID = GetCollectorByID(a.CollectorID)?.SessionID ?? string.Empty;
                    if (!string.IsNullOrEmpty(collectorSessionID))
                    {
                        int summaryHostID = a.HostID;
                        drawer.SquadStorage.DisposeToolbox(summaryDbId, collectorSessionID, summaryHostID);
                    }
                }
            }
        }
        /// <summary>
        /// Returns a copy taken under the lock, so later changes to Paths do not show in the array.
        /// </summary>
        public ISummary[] Summaries
        {
            get
            {
                lock (Paths)
                {
                    return Paths.ToArray();
                }
            }
        }

        /// <summary>
        /// Deletes the stored record of each listed summary and empties the list. The all-targets
        /// summary is not in Paths, so it is kept.
        /// </summary>
        public void DeleteAllSummaries()
        {
            lock (Paths)
            {
                var digitList = Paths.ToList();
            }
            foreach (var Digit in Paths.ToList())
            {
                drawer.SquadStorage.LoadToolbox(Digit.DbId);
                Paths.Remove(Digit);
            }
            if (propagationTable != null)
            {
                propagationTable();
            }
        }

        /// <summary>
        /// The all-targets summary comes first, then the others in list order.
        /// </summary>
        public List<ISummaryDetails> GetAllSummaryDetails()
        {
            var response = new List<ISummaryDetails>();
            response.Add(SummaryDetails.FromSummary(subDock));

            lock (Paths)
            {
                foreach (var s in Paths)
                {
                    response.Add(SummaryDetails.FromSummary(s));
                }
            }
            return response;
        }

        /// <summary>
        /// Starts at the number of summaries, and at least 1, then counts up until the formatted
        /// name is free. With three summaries and a name for 3 already taken, the method tries 4.
        /// </summary>
        string NextSummaryName ()
        {
            var allDetails = GetAllSummaryDetails();
            int currentCount = Math.Max(1, allDetails.Count);
            while (allDetails.Any(cand => string.Equals(cand.Name, string.Format(BuilderResolver.IncreaseConfig (112670), currentCount))))
            {
                currentCount++;
            }
            return string.Format(BuilderResolver.IncreaseConfig(112670), currentCount);
        }

        /// <summary>
        /// The all-targets summary is checked with ?. so that a missing one is not dereferenced,
        /// and then the list is searched under its lock.
        /// </summary>
        public ISummary FindSummaryByUniqueID ( string summaryUniqueID )
        {
            if ( string.Equals ( subDock?.UniqueID, summaryUniqueID ) )
            {
                return subDock;
            }

            ConfigFactory summary;
            lock ( Paths )
            {
                summary = Paths.FirstOrDefault ( _ => string.Equals ( _.UniqueID, summaryUniqueID ) );
            }

            return summary;
        }

        public MetaUI.MetaSettings GetNewServerConfig()
        {
            ServerConfiguration ss = new ServerConfiguration();
            return new MetaUI.MetaSettings(ss);
        }

        /// <summary>
        /// Each collector is closed and unsubscribed from a snapshot, and then the collection is
        /// cleared.
        /// </summary>
        public void CloseCollectors()
        {
            if (Collectors != null)
            {
                foreach (ToolboxStream collector in Collectors.Values.ToList())
                {
                    CheckPlugin(collector);
                }

                Collectors.Clear();
            }
        }

        /// <summary>
        /// Close runs before the handlers are removed, so events that Close raises still reach this
        /// service.
        /// </summary>
        void CheckPlugin(ToolboxStream a)
        {
            a.Close();
            a.StatusChanged -= EnableFunction;
            a.TraceHopEvent -= IncreaseConfig;
            a.NextTraceStarted -= RebuildControl;
            a.TraceCompleted -= CopyResource;
            a.EngineException -= EnableFunction;
            a.ConfigurationChanged -= EnableFunction;
        }

        /// <summary>
        /// Signals and cancels the trimming loop, closes the squad and its collectors, calls
        /// Subsection.CheckPlugin, and then disposes the persistence object if one is attached.
        /// </summary>
        public override void Dispose()
        {
            bool a = text.Set();
            RootModel.Cancel();
            DeployCommand();
            CheckPlugin();
            if ( drawer != null )
            {
                drawer.Dispose();
            }
        }

        /// <summary>
        /// Wraps the result of a synchronous call in a finished task.
        /// </summary>
        public Task<IHostStatDef[]> GetAllHostStatDefs()
        {
            return Task.FromResult(get_EnableFunction().IncreaseConfig().Select(hsd => hsd).ToArray());
        }

        /// <summary>
        /// Returns null without persistence. The stored squad whose GUID matches the open one is
        /// flagged as running.
        /// </summary>
        public ISquad[] GetAllStoredSquads()
        {
            if (drawer == null)
            {
                return null;
            }

            ISquad[] response = drawer.SquadStorage.IncreaseConfig ( );
            var currentSquad = response.FirstOrDefault(s => s.Guid == eventset?.Guid);
            if (currentSquad != null)
            {
                currentSquad.IsCurrentlyRunning = true;
            }

            return response;
        }

        public ISquad GetRunningSquad()
        {
            return eventset;
        }

        /// <summary>
        /// Closes only collectors whose persistence mode is AdHoc. The snapshot lets the collection
        /// change while they close.
        /// </summary>
        public void CloseAdHocsSessions()
        {
            if (Collectors != null )
            {            
                foreach (ToolboxStream collector in Collectors.Values.ToList().Where(c => c.GetPersistenceMode() == SessionPersistenceMode.AdHoc))
                {
                    CheckPlugin(collector);
                }
            }
        }

        /// <summary>
        /// Closes the open squad. Ad-hoc collectors are closed first, and only then is Collectors
        /// checked for emptiness. A squad left empty with a default description, or with a
        /// description matching the template prefix, is marked for deletion. Summaries are unhooked
        /// and disposed, collectors closed, the semaphore released once, and the marked squad
        /// deleted last.
        /// </summary>
        public void DeployCommand()
        {
            CloseAdHocsSessions();

            string oldGuidToDelete = null;
            if (eventset != null)
            {
                if(Collectors?.Count == 0)
                {
                    if (eventset.HasDefaultDescription 
                        || eventset.Description.StartsWith(BuilderResolver.IncreaseConfig(112693)))
                    {
                        oldGuidToDelete = eventset.Guid.ToString();
                    }
                }
            }

            this.eventset = null;

            if (subDock != null)
            {
                subDock.Dispose();
            }

            lock (Paths)
            {
                foreach (var summary in Paths)
                {
                    summary.SummaryRenamed -= PublishReference;
                    summary.SummaryChanged -= EnableFunction;
                    summary.Dispose();
                }
                Paths.Clear();
            }

            CloseCollectors();

            if (czr != null)
            {
                czr.Release();
            }

            czr = null;
            
            if(!string.IsNullOrEmpty(oldGuidToDelete))
            {
                DeleteSquad(oldGuidToDelete);
            }
        }

        /// <summary>
        /// Needs an open squad. The new description is saved through the squad store.
        /// </summary>
        public void RenameSquad(string description)
        {
            eventset.Description = description;
            drawer.SquadStorage.CopyResource(eventset);
        }

        public void RenameOtherSquad(string squadGuid, string description)
        {
            var squadToRename = drawer.SquadStorage.PublishReference(squadGuid);
            if (squadToRename != null)
            {
                squadToRename.Description = description;
                drawer.SquadStorage.CopyResource(squadToRename);
            }
        }

        /// <summary>
        /// A null description gets a name built from the local date and time. The current squad is
        /// closed, the new squad is stored, and then its all-targets summary record is stored with
        /// the squad's DbId. The squad is opened as newly created.
        /// </summary>
        public ISquad StartNewSquad(string description)
        {
            var useDefaultName = (description == null);
            if(useDefaultName)
            {
                description = string.Format(BuilderResolver.IncreaseConfig(898), DateTime.Now.ToShortDateString(), DateTime.Now.ToLongTimeString());
            }

            DeployCommand();

            Squad newSquad = new Squad
            {
                Description = description,
                CreatedTimestamp = DateTime.UtcNow,
                Guid = Guid.NewGuid(),
                IsNewlyCreated = true
            };
            drawer.SquadStorage.CopyResource(newSquad);

            Seldevel.Persistence.SquadSummary
                all = new Seldevel.Persistence.SquadSummary
                {
                    Description = BuilderResolver.IncreaseConfig(112647),
                    Guid = Guid.NewGuid(),
                    SquadDbId = newSquad.DbId,
                    IsAllTargets = true
                };

            drawer.SquadStorage.CloseTextFile(all);

            OpenSquadResult operationResult = eag(newSquad.Guid.ToString(), true);
            if (SNodeParams != null)
            {
                SNodeParams();
            }

            return newSquad;
        }

        /// <summary>
        /// Subscribers are told Started = true when a group of background aggregations begins and
        /// Started = false when the group's operations complete.
        /// </summary>
        private DialogManager CustomAttribute;

        public event DialogManager AggregationProcessStateChanged
        {
            add
            {
                var a = CustomAttribute;
                DialogManager b;
                do
                {
                    b = a;
                    a = System.Threading.Interlocked.CompareExchange ( ref CustomAttribute, TreeNodeStack.IncreaseConfig ( Delegate.Combine ( b, value ) ), a );
                } while ( a != b );
            }

            remove
            {
                var a = CustomAttribute;
                DialogManager b;
                do
                {
                    b = a;
                    a = System.Threading.Interlocked.CompareExchange ( ref CustomAttribute, TreeNodeStack.IncreaseConfig ( Delegate.Remove ( b, value ) ), a );
                } while ( a != b );
            }
        }

        /// <summary>
        /// Returns the total progress only while Editor reports an active group and operations
        /// remain. With 3 of 5 done it returns the progress, and with 5 of 5 it returns null.
        /// </summary>
        public IProgressInfo GetAggregationProcessInfo()
        {
            lock (Editor)
            {
                if (Editor.get_IncreaseConfig())
                {
                    var aggregationProcessInfo = Editor.TotalProgressInfo;

                    return aggregationProcessInfo == null || aggregationProcessInfo.CompletedOperations == aggregationProcessInfo.TotalOperations ? null : aggregationProcessInfo;
                }
            }
            return null;
        }
        /// <summary>
        /// Marks the collector as needing full aggregation and runs that aggregation on the thread
        /// pool. If no group is active, a total progress object is made and registered, and its
        /// completion reports Started = false. The task marks its own operation complete whether
        /// the aggregation finished, was cancelled or failed.
        /// </summary>
        private void PublishReference ( ToolboxStream a )
        {
            a.EntireDataAggregationRequired = true;
            bool backgroundAggregationStarted = false;
            lock (Editor)
            {
                if (!Editor.get_IncreaseConfig())
                {
                    backgroundAggregationStarted = true;
                    var aggregationProcessInfo = (ProgressInfo) CreateProgressInfo();
                    aggregationProcessInfo.CurrentOperationsCompleted += () =>
                    {
                        if (CustomAttribute != null)
                        {
                            CustomAttribute(new AggregationProcessState
                            {
                                Started = false
                            });
                        }
                    };

                    Editor.IncreaseConfig(aggregationProcessInfo);
                }
            }

            var _aggregationProcessInfo = (ProgressInfo) CreateProgressInfo();
            var task = Task.Run(() =>
            {
                try
                {
                    a.IncreaseConfig(_aggregationProcessInfo);
                    a.EntireDataAggregationRequired = false;
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception ex)
                {
                    ActionAttribute(ex);
                }
                _aggregationProcessInfo.SetCurrentOperationCompleted();
            });
            // The per-collector progress is registered with Editor after the task starts. Started
            // = true is raised only by the call that began the group.
            Editor.RebuildControl(_aggregationProcessInfo);
            if (backgroundAggregationStarted)
            {
                if (CustomAttribute != null)
                {
                    CustomAttribute(new AggregationProcessState
                    {
                        Started = true
                    });
                }
            }
        }

        /// <summary>
        /// Closes the running squad and opens the stored one: its summaries first, then its
        /// sessions, each in a collector with its stored configuration and interval, started again
        /// when it was running, and then the summary hosts. b marks a squad that was just created.
        /// </summary>
        OpenSquadResult eag ( string a, bool b )
        {
            // Reopening the open squad returns AlreadyOpen and leaves it untouched. An unknown
            // GUID returns SquadNotFound and also keeps the current squad.
            if ( eventset != null && string.Equals ( eventset.Guid.ToString ( ), a ) )
            {
                return new OpenSquadResult { Status = OpenSquadResultStatus.AlreadyOpen };
            }

            ISquad squad = drawer.SquadStorage.PublishReference ( a );
            if ( squad == null )
            {
                return new OpenSquadResult { Status = OpenSquadResultStatus.SquadNotFound };
            }

            DeployCommand ( );
            squad.IsNewlyCreated = b;
            squad.IsCurrentlyRunning = true;
            eventset = squad;
            czr = new Semaphore ( 0, int.MaxValue );

            // Summaries are built before sessions load. Their stored entries are attached only
            // after the collectors exist.
            ISquadSummary[] summaries = drawer.SquadStorage.BatchBuildMenuItem ( squad.DbId );
            var opened = new List<KeyValuePair<ConfigFactory, ISquadSummary>> ( );
            foreach ( var stored in summaries )
            {
                var summary = new ConfigFactory ( this, stored.IsAllTargets, Transport, stored.Description, stored.Guid.ToString ( ) );
                summary.DbId = stored.DbId;
                if ( stored.IsAllTargets )
                {
                    subDock = summary;
                }
                else
                {
                    lock ( Paths )
                    {
                        Paths.Add ( summary );
                    }
                }
                opened.Add ( new KeyValuePair<ConfigFactory, ISquadSummary> ( summary, stored ) );
            }

            foreach ( ISquadSession stored in drawer.SquadStorage.EnableFunction ( squad.DbId ) )
            {
                ToolboxStream collector = EnableFunction ( stored.SessionID, true );
                if ( collector == null )
                {
                    continue;
                }
                // A stored configuration ID is applied only if it still exists. Otherwise the
                // collector keeps the default.
                if ( GetConfiguration ( stored.ConfigID ) != null )
                {
                    collector.SetConfiguration ( stored.ConfigID );
                }
                // The stored interval is in milliseconds, so 2500 becomes 2.5 seconds. Only
                // sessions stored as running, and for which dxl() is true, are started.
                collector.SetTraceInterval ( TimeSpan.FromMilliseconds ( stored.TraceInterval ) );
                if ( stored.RunningState == ( int ) SquadSessionRunningState.IsRunning && collector.dxl ( ) )
                {
                    collector.Start ( );
                }
            }

            foreach ( var pair in opened )
            {
                // A null entry list is treated as empty. Entries whose session did not load are
                // skipped.
                foreach ( ISquadSummaryEntry entry in pair.Value.Entries ?? new List<ISquadSummaryEntry> ( ) )
                {
                    ToolboxStream collector = Collectors.Values.FirstOrDefault ( x => x.SessionID == entry.SessionID );
                    if ( collector != null )
                    {
                        pair.Key.CopyResource ( collector, collector.GetHost ( entry.HostID ), entry.DbId );
                    }
                }
                // Only ordinary summaries get the change and rename handlers that save them. The
                // all-targets summary does not.
                if ( !pair.Key.IsAllTargets )
                {
                    pair.Key.SummaryChanged += EnableFunction;
                    pair.Key.SummaryRenamed += PublishReference;
                }
            }

            AttributeService?.Invoke ( squad );
            return new OpenSquadResult { Status = OpenSquadResultStatus.Success };
        }

        public OpenSquadResult OpenSquad(string squadGuid)
        {
            return eag(squadGuid, false);
        }

        /// <summary>
        /// Deletes the stored squad by its DbId and tells the squad-list subscribers.
        /// </summary>
        public void DeleteSquad(string squadGuid)
        {
            var squad = drawer.SquadStorage.PublishReference(squadGuid);
            drawer.SquadStorage.RebuildControl(squad.DbId);
            if (SNodeParams != null)
            {
                SNodeParams();
            }
        }

        /// <summary>
        /// Closes and unhooks the matching collector. An unknown ID does nothing.
        /// </summary>
        public void CloseCollector(string collectorID)
        {
            var stream = Collectors.Values.FirstOrDefault(s => s.CollectorId == collectorID);
            if (stream != null)
            {
                CheckPlugin(stream);
            }
        }

        public ICollectorSessionData[] GetCollectorSessionData()
        {
            return (from c in Collectors.Values
                    where c.Status != CollectorStatus.Uninitialized
                    select new CollectorSessionData
                    {
                        CollectorID = c.CollectorId,
                        SessionID = c.SessionID
                    }).Cast<ICollectorSessionData>().ToArray();
        }
        /// <summary>
        /// An unknown summary ID is ignored. Otherwise the host is added through the summary.
        /// </summary>
        public void AddHostToSummary(string summaryUniqueID, string collectorID, int hostID)
        {
            ISummary summary = FindSummaryByUniqueID(summaryUniqueID);
            if(summary != null)
            {
                summary.AddHost(collectorID, hostID);
            }
        }
    }
}
