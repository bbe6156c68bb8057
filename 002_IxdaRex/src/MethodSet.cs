/*
 * Bridges a LiteHtmlSharp renderer and an AngleSharp DOM so that DOM elements become
 * ControlHtmlElement objects driven by script. The constructor hooks the container's
 * element-creation and anchor callbacks and builds a parser whose event loop runs work
 * synchronously. Controls are created from DOM elements, stored under their integer ident and
 * watched by per-element mutation observers, whose records attach, detach or forward attribute
 * changes. When LiteHtml renders an element carrying a registered ident, that ident is handed back
 * and ControlRendered fires; exa later copies layout rectangles onto the controls. Clicks, changes
 * and anchor URLs with a certain prefix set the script engine's name and pass expression text to
 * it.
 */
namespace IxdaRex
{
    using System;
    using System.Collections.Generic;
    using Seldevel.ScriptedDOMPage;
    using System.Linq;
    using NLog;
    using AngleSharp;
    using AngleSharp.Dom.Html;
    using AngleSharp.Dom;
    using AngleSharp.Parser.Html;
    using LiteHtmlSharp;
    
    public sealed class MethodSet : PathStack
    {
        public static string addressHandle;
        
        private LiteHtmlSharp.Container liteHtmlContainer;
        
        private ComponentLoader jsEngine;
        
        /// <summary>
        /// Registered controls keyed by their LiteHtmlTagIdent; the same number is read back from
        /// the ident attribute on DOM elements and from LiteHtml's attribute text, so every lookup
        /// depends on these keys matching.
        /// </summary>
        private Dictionary<int, ControlHtmlElement> controls = new Dictionary<int, ControlHtmlElement>();
        
        private HtmlParser htmlParser;

        private IHtmlDocument document;
        
        private DialogOptions scriptSource;

        private ImageEditor invoker;

        /// <summary>
        /// Type-string-to-kind table shared by every instance and built on first use in
        /// CreateControl; codes 0 to 4 pick a control class and 5 throws.
        /// </summary>
        private static Dictionary<string, int> inputTypes;
        
        public MethodSet(LiteHtmlSharp.Container container, ImageEditor invoker)
        {
            LiteHtmlContainer = container;
            this.invoker = invoker;
            // The container calls back into this object while rendering: ShouldCreateElement
            // filters tags and CreateElement maps them to control idents.
            LiteHtmlContainer.ShouldCreateElementCallback = new ShouldCreateElementDelegate(this.ShouldCreateElement);
            LiteHtmlContainer.CreateElementCallback = new CreateElementDelegate(this.CreateElement);
            LiteHtmlContainer.AnchorClicked += new Action<string>(this.OnAnchorClicked);
            // Parser configured with the synchronous event loop below, so any work AngleSharp
            // enqueues runs at once on the calling thread.
            this.htmlParser = new HtmlParser(AngleSharp.Configuration.Default.With<IEventLoop>(CreateEventLoop));
        }
        
        public LiteHtmlSharp.Container LiteHtmlContainer {
            get {
                return this.liteHtmlContainer;
            }
            private set {
                this.liteHtmlContainer = value;
            }
        }
        
        public ComponentLoader JSEngine {
            get {
                return this.jsEngine;
            }
            set {
                this.jsEngine = value;
            }
        }
        
        public event Action<ControlHtmlElement> ControlAdded;
        
        public event Action<ControlHtmlElement> ControlRendered;
        
        public event Action<string> ScriptMessage;
        
        public event Action ScriptSignaled;
        
        public DialogOptions GetScriptSource {
            get {
                return this.scriptSource;
            }
            set {
                this.scriptSource = value;
            }
        }

        /// <summary>
        /// Lazily yields each encoding the runtime reports, paired with its name; each Encoding
        /// object is fetched only as the sequence is enumerated.
        /// </summary>
        private static IEnumerable<Tuple<string, System.Text.Encoding>> GetEncodings()
        {
            foreach (var info in System.Text.Encoding.GetEncodings())
            {
                yield return Tuple.Create(info.Name, info.GetEncoding());
            }
        }
        
        /// <summary>
        /// Anchors whose URL begins with the prefix key are treated as script: the engine name is
        /// set from the full URL before the text after the prefix is passed to the engine.
        /// </summary>
        private void OnAnchorClicked(string url)
        {
            if (url.StartsWith(ContextTree.ReplaceRegistry(54591)))
            {
                // Splitting into at most two pieces with empty entries removed drops the empty
                // piece in front of the prefix, so element 0 is the remainder; for a URL of the
                // prefix followed by abc, that is abc.
                var script = url.Split(new[] { ContextTree.ReplaceRegistry(54591) }, 2, StringSplitOptions.RemoveEmptyEntries)[0];
                
                this.JSEngine.EngineName = MenuProvider.ReplaceRegistry(ContextTree.ReplaceRegistry(54614), url);
                JSEngine.ReplaceRegistry(script);
            }
        }

        /// <summary>
        /// Copies the layout box LiteHtml computed for each registered control onto it; controls
        /// for which the rendered document returns no info keep their old rectangle. Call after
        /// rendering so positions are current.
        /// </summary>
        public void exa()
        {
            foreach (var control in this.controls.Values)
            {
                ElementInfo info = LiteHtmlContainer.Document.GetElementInfo(control.LiteHtmlTagIdent);

                if (info != null)
                {
                    control.SetRect(info.PosX, info.PosY, info.Width, info.Height);
                }
            }
        }

        /// <summary>
        /// Creates a new script engine from four type handles and names it; the handlers below read
        /// JSEngine at call time, so they use whichever engine was assigned last.
        /// </summary>
        public void ReplaceRegistry()
        {
            Type[] types = new Type[4];

            types[0] = Type.GetTypeFromHandle(AspectLoader.ReplaceRegistry());
            types[1] = Type.GetTypeFromHandle(DockingPaneConverter.ReplaceRegistry());
            types[2] = Type.GetTypeFromHandle(DatabaseDictionary.ReplaceRegistry());
            types[3] = Type.GetTypeFromHandle(PcitureLoader.ReplaceRegistry());

            Type[] scriptTypes = types;

            JSEngine = new ComponentLoader(null, scriptTypes, false);
            JSEngine.EngineName = ContextTree.ReplaceRegistry(54645);
        }

        /// <summary>
        /// Serializes the whole AngleSharp document and renders it through LiteHtml, which in turn
        /// calls ShouldCreateElement and CreateElement; document must be set first.
        /// </summary>
        public void OrderXmlFile()
        {
            LiteHtmlContainer.Render(document.DocumentElement.OuterHtml);
        }

        /// <summary>
        /// Signals removal to each registered control and then empties the table; while no document
        /// is loaded nothing happens and the table is kept as is.
        /// </summary>
        private void ResetControls()
        {
            if (this.document != null)
            {
                foreach (var control in this.controls.Values)
                {
                    control.TriggerRemovedFromDom();
                }

                this.controls.Clear();
            }
        }
        
        /// <summary>
        /// Parses html in the context of parent and appends the resulting nodes in order; they are
        /// copied to an array first so the returned set stays fixed while appending reparents them.
        /// </summary>
        private INode[] AppendHtml(IElement parent, string html)
        {
            var fragment = this.htmlParser.ParseFragment(html, parent);
            var nodes = fragment.ToArray();
            foreach (var node in nodes)
            {
                parent.AppendChild(node);
            }

            return nodes;
        }
        
        /// <summary>
        /// Depth-first, preorder search for the first registered control: the node's own ident
        /// attribute is checked before its children in document order. A node whose ident is not in
        /// the table is passed over, but its children are still searched.
        /// </summary>
        private ControlHtmlElement FindControl(INode node)
        {
            if ((VectorType.ReplaceRegistry(node) != null) && VectorType.ReplaceRegistry(node).HasAttribute(ContextTree.ReplaceRegistry(55117)))
            {
                ControlHtmlElement elem;
                // int.Parse with the invariant culture; a non-numeric ident throws FormatException
                // instead of being skipped.
                if (this.controls.TryGetValue(int.Parse(VectorType.ReplaceRegistry(node).GetAttribute(ContextTree.ReplaceRegistry(55117)), System.Globalization.CultureInfo.InvariantCulture), out elem))
                {
                    return elem;
                }
            }
            foreach (var child in node.ChildNodes)
            {
                var toreturn = FindControl(child);
                if (toreturn != null)
                    return toreturn;
            }

            return null;
        }
        
        /// <summary>
        /// Returns the first registered control found among the newly appended nodes and their
        /// descendants, in append order, or null if none of them is in the table.
        /// </summary>
        private ControlHtmlElement AppendHtmlAndFindControl(IElement parent, string html)
        {
            var added = AppendHtml(parent, html);
            
            foreach (var node in added)
            {
                var control = this.FindControl(node);
                if (control != null)
                    return control;
            }
            return null;
        }
        
        /// <summary>
        /// Mutation callback; when an invoker was supplied, handling is routed through its Invoke,
        /// otherwise the records are handled on the calling thread.
        /// </summary>
        private void OnMutation(IMutationRecord[] records, MutationObserver observer)
        {
            if (this.invoker == null)
            {
                this.HandleMutations(records, observer);
            }
            else
            {
                this.invoker.Invoke(new Action(delegate
                            {
                                this.HandleMutations(records, observer);
                            }));
            }
        }
        
        /// <summary>
        /// Tries to attach a control for this node and then recurses through every descendant, so a
        /// whole inserted subtree is considered.
        /// </summary>
        private void AttachControls(INode node)
        {
            if (VectorType.ReplaceRegistry(node) != null)
            {
                this.AttachControl(VectorType.ReplaceRegistry(node));
            }
            foreach (var child in node.ChildNodes)
            {
                this.AttachControls(child);
            }
        }

        /// <summary>
        /// Mirror of AttachControls: each element with a registered ident has removal signalled and
        /// its entry dropped, then recursion removes nested controls too.
        /// </summary>
        private void DetachControls(INode node)
        {
            if (VectorType.ReplaceRegistry(node) != null)
            {
                var element = VectorType.ReplaceRegistry(node);
                if (element.HasAttribute(ContextTree.ReplaceRegistry(55117)))
                {
                    ControlHtmlElement control;
                    if (this.controls.TryGetValue(int.Parse(element.GetAttribute(ContextTree.ReplaceRegistry(55117)), System.Globalization.CultureInfo.InvariantCulture), out control))
                    {
                        control.TriggerRemovedFromDom();
                        this.controls.Remove(control.LiteHtmlTagIdent);
                    }
                }
            }

            foreach (var child in node.ChildNodes)
            {
                this.DetachControls(child);
            }
        }
        
        /// <summary>
        /// Processes records in order. Records of the first kind attach controls for every added
        /// node and detach those of every removed node; records of the second kind forward the
        /// changed attribute name to the control registered under the target's ident. Targets
        /// without the ident attribute, or with an unregistered one, are ignored.
        /// </summary>
        private void HandleMutations(IMutationRecord[] records, MutationObserver observer)
        {
            for (var index = 0; index < records.Length; index++)
            {
                var record = records[index];
                
                if (LineDesigner.ReplaceRegistry(record.Type, ContextTree.ReplaceRegistry(53825)))
                {
                    if (record.Added != null)
                    {
                        foreach (var node in record.Added)
                        {
                            AttachControls(node);
                        }
                    }
                    
                    if (record.Removed != null)
                    {
                        foreach (var node in record.Removed)
                        {
                            this.DetachControls(node);
                        }
                    }
                }
                else if (LineDesigner.ReplaceRegistry(record.Type, ContextTree.ReplaceRegistry(53715)))
                {
                    var target = VectorType.ReplaceRegistry(record.Target);
                    if ((target != null) && target.HasAttribute(ContextTree.ReplaceRegistry(55117)))
                    {
                        ControlHtmlElement control;
                        var ident = target.GetAttribute(ContextTree.ReplaceRegistry(55117));
                        if (this.controls.TryGetValue(int.Parse(ident, System.Globalization.CultureInfo.InvariantCulture), out control))
                        {
                            control.DoAttributeChanged(control, target, record.AttributeName);
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Builds a control for the element and, if one is made, wires click and change handlers,
        /// registers it, raises ControlAdded and starts a dedicated observer. Dictionary.Add throws
        /// if the ident is already present, so an element must be detached before it is attached
        /// again.
        /// </summary>
        private void AttachControl(IHtmlElement element)
        {
            var control = this.CreateControl(element);
            if ((control != null))
            {
                control.LiteHtmlContainer = LiteHtmlContainer;
                control.Clicked += new Action<ControlHtmlElement>(this.OnControlClicked);
                control.Changed += new Action<ControlHtmlElement>(this.OnControlChanged);
                this.controls.Add(control.LiteHtmlTagIdent, control);
                // ControlAdded is invoked directly, so a subscriber must exist before any control
                // is attached.
                this.ControlAdded(control);
                MutationObserver observer;
                observer = new MutationObserver(new MutationCallback(this.OnMutation));
                bool? noValue = null;
                // With AngleSharp's Connect argument order, this asks for attribute changes only,
                // on the element itself and not its children or subtree, limited by the filter in
                // the last argument.
                observer.Connect(element, false, false, true, noValue, noValue, noValue, IconEditor.addressHandle);
            }
        }
        
        /// <summary>
        /// Runs the control's change expression only when it is non-empty, first setting the engine
        /// name from the control ID and the change key.
        /// </summary>
        private void OnControlChanged(ControlHtmlElement control)
        {
            if (!string.IsNullOrEmpty(control.OnChangeExpression))
            {
                this.JSEngine.EngineName = MenuProvider.ReplaceRegistry(control.ID, ContextTree.ReplaceRegistry(55154));
                JSEngine.ReplaceRegistry(control.OnChangeExpression);
            }
        }
        
        /// <summary>
        /// Same pattern for clicks: the engine name comes from the control ID and the click key,
        /// then the click expression runs.
        /// </summary>
        private void OnControlClicked(ControlHtmlElement control)
        {
            if (!string.IsNullOrEmpty(control.OnClickExpression))
            {
                this.JSEngine.EngineName = MenuProvider.ReplaceRegistry(control.ID, ContextTree.ReplaceRegistry(55183));
                JSEngine.ReplaceRegistry(control.OnClickExpression);
            }
        }
        
        /// <summary>
        /// Chooses a control class for an element. If the first lookup yields a typed element, its
        /// Type string decides via inputTypes: codes 0 to 4 create a control and 5 throws
        /// ArgumentException, while a null or unlisted type returns null without trying the other
        /// branches. Otherwise the three further lookups are tried in order, and the first non-null
        /// one picks the class.
        /// </summary>
        private ControlHtmlElement CreateControl(IHtmlElement a)
        {
            ControlHtmlElement toreturn;
            var input = Plugin.ReplaceRegistry(a);
            if (input != null)
            {
                var type = input.Type;
                if (type != null)
                {
                    if (inputTypes == null)
                    {
                        // Built once with room for its nine entries; four type strings share code
                        // 0 and so all become the same control class.
                        inputTypes = new Dictionary<string, int>(9);
                        inputTypes.Add(ContextTree.ReplaceRegistry(54433), 0);
                        inputTypes.Add(ContextTree.ReplaceRegistry(54455), 0);
                        inputTypes.Add(ContextTree.ReplaceRegistry(54442), 0);
                        inputTypes.Add(ContextTree.ReplaceRegistry(9198), 0);
                        inputTypes.Add(ContextTree.ReplaceRegistry(53950), 1);
                        inputTypes.Add(ContextTree.ReplaceRegistry(53967), 2);
                        inputTypes.Add(ContextTree.ReplaceRegistry(54192), 3);
                        inputTypes.Add(ContextTree.ReplaceRegistry(54399), 4);
                        inputTypes.Add(ContextTree.ReplaceRegistry(37), 5);
                    }
                    int value;
                    // The dictionary's default string comparer is ordinal and case-sensitive, so a
                    // type differing only in case gives null.
                    if (inputTypes.TryGetValue(type, out value))
                    {
                        switch (value)
                        {
                            case 0:
                                return new TextBoxControlHtmlElement(input, this.invoker);
                            case 1:
                                return new CheckableControlHtmlElement(input, this.invoker);
                            case 2:
                                return new RadioControlHtmlElement(input, this.invoker);
                            case 3:
                                return new ButtonControlHtmlElement(input, this.invoker);
                            case 4:
                                return new RangeControlHtmlElement(input, this.invoker);
                            case 5:
                                throw new ArgumentException(ContextTree.ReplaceRegistry(55212));
                        }
                    }
                }
                return null;
            }
            else if (PcitureService.ReplaceRegistry(a) != null)
            {
                toreturn = new TextBoxControlHtmlElement(a, this.invoker);
            }
            else if (CommandDictionary.ReplaceRegistry(a) != null)
            {
                toreturn = new SelectControlHtmlElement(a, this.invoker);
            }
            else if (AssemblyAttribute.ReplaceRegistry(a) != null)
            {
                toreturn = new ButtonControlHtmlElement(a, this.invoker);
            }
            else
            {
                toreturn = null;
            }

            return toreturn;
        }
        
        /// <summary>
        /// Tells LiteHtml to hand four tag names, compared after invariant lowercasing, to
        /// CreateElement; all other tags return false.
        /// </summary>
        private bool ShouldCreateElement(string tag)
        {
            var name = tag.ToLowerInvariant();
            if (LineDesigner.ReplaceRegistry(name, ContextTree.ReplaceRegistry(54965))
                || LineDesigner.ReplaceRegistry(name, ContextTree.ReplaceRegistry(54192))
                || LineDesigner.ReplaceRegistry(name, ContextTree.ReplaceRegistry(54976))
                || LineDesigner.ReplaceRegistry(name, ContextTree.ReplaceRegistry(53812)))
            {
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Reads LiteHtml's attribute text as one name=value pair per line and stops at the first
        /// line whose lowercased name matches the ident key. It returns that ident and raises
        /// ControlRendered if the control is registered, or 0 otherwise; lines without '=' are
        /// skipped. For example, an ident line with value 7 while control 7 is registered yields 7.
        /// </summary>
        private int CreateElement(string tag, string attributes, ElementInfo elementInfo)
        {
            if (string.IsNullOrEmpty(attributes))
                return 0;
            foreach (string line in attributes.Split('\n'))
            {
                // Only pair[1] is read, so any text after a second '=' in the value is ignored.
                var pair = line.Split('=');
                if (1 < pair.Length)
                {
                    string name = pair[0].ToLower();
                    if (LineDesigner.ReplaceRegistry(name, ContextTree.ReplaceRegistry(55117)))
                    {
                        int ident = int.Parse(pair[1], System.Globalization.CultureInfo.InvariantCulture);
                        ControlHtmlElement control;
                        if (this.controls.TryGetValue(ident, out control))
                        {
                            if (ControlRendered != null)
                            {
                                this.ControlRendered(control);
                            }
                            return ident;
                        }
                        else
                        {
                            return 0;
                        }
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Factory handed to AngleSharp's configuration; each browsing context gets its own
        /// synchronous loop.
        /// </summary>
        private static IEventLoop CreateEventLoop(IBrowsingContext context)
        {
            return new SynchronousEventLoop();
        }

        /// <summary>
        /// Event loop without a queue: work runs inside Enqueue itself, so nothing is ever pending
        /// to cancel, shut down or spin.
        /// </summary>
        private sealed class SynchronousEventLoop : IEventLoop
        {
            
            public SynchronousEventLoop()
            {
            }

            //----- METHODS -----
            
            public void CancelAll()
            {
                // No async, so we don't have to cancel anything
            }
            
            public void Shutdown()
            {
                // No async, so we don't have to shutdown anything
            }
            
            /// <summary>
            /// Runs the action immediately with a token that can never be cancelled and reports it
            /// as finished; exceptions from the action reach the caller of Enqueue.
            /// </summary>
            ICancellable IEventLoop.Enqueue(Action<System.Threading.CancellationToken> action, AngleSharp.TaskPriority priority)
            {
                action(System.Threading.CancellationToken.None);
                return new FinishedCancellable();
            }
            
            public void Spin()
            {
                // No async, so we don't have to spin
            }

            /// <summary>
            /// Handle for work that has already run: it always reports completed and not running,
            /// and cancelling it has no effect.
            /// </summary>
            private sealed class FinishedCancellable : ICancellable
            {
                //----- PROPERTIES -----
                
                public bool IsCompleted
                {
                    get { return true; }
                }
                
                public bool IsRunning
                {
                    get { return false; }
                }
                
                //----- METHODS -----
                
                public void Cancel()
                {
                    // We are already completed, so no need to do anything
                }
            }
        }

        /// <summary>
        /// Pairs a script element with a line number; the insert helpers compare that number with
        /// the engine's current line.
        /// </summary>
        private sealed class ScriptBlock
        {
            public int LineNumber;
            
            public IElement Element;
        }

        /// <summary>
        /// Helper acting on its Owner's document, controls and engine; Owner, and ScriptBlocks for
        /// the insert helpers, must be set before any member is called.
        /// </summary>
        private sealed class ScriptFunctions
        {
            internal List<ScriptBlock> ScriptBlocks;

            internal MethodSet Owner;

            internal void RaiseScriptSignaled()
            {
                if ((this.Owner.ScriptSignaled != null))
                {
                    this.Owner.ScriptSignaled();
                }
            }

            internal IElement[] QuerySelectorAll(string selector)
            {
                // Copies the matches into an array, so later DOM changes do not alter what was
                // returned.
                return Owner.document.QuerySelectorAll(selector).ToArray();
            }

            /// <summary>
            /// Returns the first registered control whose ID matches by the comparison helper, or
            /// null; with duplicate IDs the table's enumeration order decides.
            /// </summary>
            internal ControlHtmlElement GetControlById(string id)
            {
                return Owner.controls.Values.FirstOrDefault(delegate (ControlHtmlElement element)
                {
                    return LineDesigner.ReplaceRegistry(element.ID, id);
                });
            }

            /// <summary>
            /// Finds the first element matching the selector and returns the control wrapping that
            /// exact object, or null when nothing matches or no control wraps it.
            /// </summary>
            internal ControlHtmlElement QuerySelectorControl(string selector)
            {
                var elm = Owner.document.QuerySelector(selector);
                var toreturn = Owner.controls.Values.FirstOrDefault(delegate (ControlHtmlElement element)
                {
                    return ((object)element.HtmlElement == (object)elm);
                });
                return toreturn;
            }

            /// <summary>
            /// Maps every matching element to its control by reference and drops results equal to
            /// the filter value before returning an array.
            /// </summary>
            internal ControlHtmlElement[] QuerySelectorAllControls(string selector)
            {
                return Owner.document.QuerySelectorAll(selector)
                    .Select(element => FindControl(element))
                    .Where(control => (object)control != (object)StoreSerializer.addressHandle)
                    .ToArray();
            }

            internal void WriteAfterCurrentScript(string html)
            {
                // Picks the first block in list order whose line number exceeds the engine's
                // current line, so the list must be sorted by line for this to be the next script;
                // with no such block the call does nothing.
                var current = ScriptBlocks.Where(block => block.LineNumber > Owner.JSEngine.CurrentLineNum).FirstOrDefault();
                if (current == null)
                {
                    return;
                }
                // Insert with AfterEnd places the parsed html as siblings directly after the
                // script element.
                current.Element.Insert(AdjacentPosition.AfterEnd, html);
            }

            internal void InsertAfterCurrentScript(string html)
            {
                var current = ScriptBlocks.Where(block => block.LineNumber > Owner.JSEngine.CurrentLineNum).FirstOrDefault();
                if (current == null)
                {
                    return;
                }
                // Parses with the body as context, then places the nodes directly after the script
                // element.
                current.Element.After(Owner.htmlParser.ParseFragment(html, Owner.document.Body).ToArray());
            }

            /// <summary>
            /// Reference-equality lookup of the control wrapping element; null when none wraps it.
            /// </summary>
            internal ControlHtmlElement FindControl(IElement element)
            {
                return this.Owner.controls.Values.FirstOrDefault(delegate (ControlHtmlElement control)
                {
                    return ((object)control.HtmlElement == (object)element);
                });
            }
        }
    }
}
