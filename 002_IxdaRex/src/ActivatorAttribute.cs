/*
 * Hosts an HTML page: it parses markup with AngleSharp into a DOM, wraps supported form elements
 * as ControlHtmlElement objects kept in a dictionary keyed by integer ident, renders the
 * serialized DOM in a LiteHtmlSharp container and runs page script through a ProjectInfo engine.
 * IncreaseConfig must create the engine first. RebuildControl then loads a page: it builds
 * controls, runs scripts, renders and raises DocumentLoaded. Mutation observers keep the controls
 * dictionary in step with later DOM changes, directly or through the dispatcher. Container
 * callbacks tie rendered elements back to controls by ident and copy layout into them, while
 * control clicks and changes, and marked links, run script text in the engine.
 */
using System;
using System.Collections.Generic;
using AngleSharp.Dom;
using AngleSharp.Parser.Html;
using AngleSharp.Dom.Html;
using AngleSharp.Services;
using AngleSharp.Extensions;
using AngleSharp;
using System.Text;
using System.Linq;
using Seldevel.ScriptedDOMPage;
using System.Threading;

namespace IxdaRex
{
	/// <summary>
	/// RebuildControl, marked link clicks and control events all call JSEngine directly, so it has
	/// to be set first, through IncreaseConfig or the setter.
	/// </summary>
	public sealed class ActivatorAttribute : PageStream
	{
		public static string managerMap;
		/// <summary>
		/// html容器
		/// </summary>
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private LiteHtmlSharp.Container container;
		/// <summary>
		/// js执行引擎包装类
		/// </summary>
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private ProjectInfo engine;
		/// <summary>
		/// Built in the constructor with the synchronous event service; it parses whole pages in
		/// RebuildControl and fragments in AppendHtml and ScriptScope.
		/// </summary>
		private HtmlParser parser;
		/// <summary>
		/// html文档对象模型
		/// </summary>
		private IHtmlDocument document;
		/// <summary>
		/// 控件添加完成事件
		/// </summary>
		private Action<ControlHtmlElement> controlAdded;
		/// <summary>
		/// 控件启用事件
		/// </summary>
		private Action<ControlHtmlElement> controlEnabled;
		/// <summary>
		/// 点击链接事件
		/// </summary>
		private Action<string> linkClicked;
		/// <summary>
		/// DOM加载完成事件
		/// </summary>
		private Action documentLoaded;
		/// <summary>
		/// 脚本源码表
		/// </summary>
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private MemoryConverter scriptSource;
		/// <summary>
		/// DOM更改处理的调度器
		/// </summary>
		private NetworkResolver dispatcher;
		/// <summary>
		/// 字符编码列表
		/// </summary>
		private static Func<IEnumerable<Tuple<string, Encoding>>> encodingProvider;
		/// <summary>
		/// 检测字符是否为换行符
		/// </summary>
		private static Func<char, bool> newLineChecker;

		/// <summary>
		/// 初始化<see cref="ActivatorAttribute"/>类的新实例
		/// </summary>
		public ActivatorAttribute(LiteHtmlSharp.Container container, NetworkResolver dispatcher)
		{
			//初始化控件集
			controls = new Dictionary<int, ControlHtmlElement>();
			//判断字符编码支持
			if (PlatformExtensions.AvailableEncodings == null)
			{
				//显式初始化字符编码支持
				if (encodingProvider == null)
				{
					// The provider is static, so it is set once and reused by later instances; it
					// is only consulted while PlatformExtensions.AvailableEncodings is still null.
					encodingProvider = ActivatorAttribute.GetAvailableEncodings;
				}
				// Lazy defers enumerating Encoding.GetEncodings() until Value is first read, and
				// that result is then kept.
				PlatformExtensions.AvailableEncodings = new Lazy<IEnumerable<Tuple<string, Encoding>>>(encodingProvider);
			}
			//保存容器设置
			LiteHtmlContainer = container;
			//保存对象设置
			this.dispatcher = dispatcher;
			//初始化时调用回调函数
			LiteHtmlContainer.CreateElementCallback = new LiteHtmlSharp.CreateElementFunc(this.OnCreateElement);
			//拦截绘图完成事件
			LiteHtmlContainer.DocumentDrawn += new Action(dwu);
			//拦截点击链接事件
			LiteHtmlContainer.AnchorClicked += new Action<string>(this.OnAnchorClicked);
			//创建解析器
			parser = new HtmlParser(Configuration.Default.With(new ActivatorAttribute.SynchronousEventService()));
		}

		/// <summary>
		/// js控件列表
		/// </summary>
		private Dictionary<int, ControlHtmlElement> controls;

		/// <summary>
		/// html容器
		/// </summary>
		public LiteHtmlSharp.Container LiteHtmlContainer
		{
			get
			{
				return container;
			}
			private set
			{
				container = value;
			}
		}

		/// <summary>
		/// 获取或设置用于执行javascript的引擎要素
		/// </summary>
		public ProjectInfo JSEngine
		{
			get
			{
				return engine;
			}
			set
			{
				engine = value;
			}
		}

		/// <summary>
		/// 控件添加完成时事件
		/// </summary>
		public event Action<ControlHtmlElement> ControlAdded
		{
			//添加事件处理
			add
			{
				// Lock-free add: read the current delegate, build the combined one, and publish it
				// only if the field still holds what was read. If another thread changed the field
				// in between, CompareExchange returns that other value and the loop retries from
				// it. Delegate.Combine with a null first argument yields just value.
				Action<ControlHtmlElement> oldValue, newValue;
				//添加事件处理程序时，使用安全线程的替换模式
				do
				{
					oldValue = controlAdded;
					newValue = (Action<ControlHtmlElement>)Delegate.Combine(oldValue, value);
				}
				while (Interlocked.CompareExchange(ref controlAdded, newValue, oldValue) != oldValue);
			}
			//移除事件处理程序
			remove
			{
				// Same retry loop for removal. Delegate.Remove drops the last matching entry,
				// gives null when the list empties, and leaves the list unchanged if value was
				// never added.
				Action<ControlHtmlElement> oldValue, newValue;
				//移除事件处理程序时，使用安全线程的替换模式
				do
				{
					oldValue = controlAdded;
					newValue = (Action<ControlHtmlElement>)Delegate.Remove(oldValue, value);
				}
				while (Interlocked.CompareExchange(ref controlAdded, newValue, oldValue) != oldValue);
			}
		}

		/// <summary>
		/// 控件启用时事件
		/// </summary>
		public event Action<ControlHtmlElement> ControlEnabled
		{
			//添加事件处理
			add
			{
				// Same compare-and-swap pattern as ControlAdded, applied to controlEnabled, which
				// OnCreateElement raises when the container creates an element tied to a known
				// control.
				Action<ControlHtmlElement> oldValue, newValue;
				//添加事件处理程序时，使用安全线程的替换模式
				do
				{
					oldValue = controlEnabled;
					newValue = (Action<ControlHtmlElement>)Delegate.Combine(oldValue, value);
				}
				while (Interlocked.CompareExchange(ref controlEnabled, newValue, oldValue) != oldValue);
			}
			//移除事件处理程序
			remove
			{
				Action<ControlHtmlElement> oldValue, newValue;
				//移除事件处理程序时，使用安全线程的替换模式
				do
				{
					oldValue = controlEnabled;
					newValue = (Action<ControlHtmlElement>)Delegate.Remove(oldValue, value);
				}
				while (Interlocked.CompareExchange(ref controlEnabled, newValue, oldValue) != oldValue);
			}
		}

		/// <summary>
		/// 点击链接时事件
		/// </summary>
		public event Action<string> LinkClicked
		{
			//添加事件处理
			add
			{
				Action<string> oldValue, newValue;
				//添加事件处理程序时，使用安全线程的替换模式
				do
				{
					oldValue = linkClicked;
					newValue = (Action<string>)Delegate.Combine(oldValue, value);
				}
				while (Interlocked.CompareExchange(ref linkClicked, newValue, oldValue) != oldValue);
			}
			//移除事件处理程序
			remove
			{
				Action<string> oldValue, newValue;
				//移除事件处理程序时，使用安全线程的替换模式
				do
				{
					oldValue = linkClicked;
					newValue = (Action<string>)Delegate.Remove(oldValue, value);
				}
				while (Interlocked.CompareExchange(ref linkClicked, newValue, oldValue) != oldValue);
			}
		}

		/// <summary>
		/// 加载完成时事件
		/// </summary>
		public event Action DocumentLoaded
		{
			//添加事件处理
			add
			{
				// Same compare-and-swap pattern; documentLoaded is raised through
				// ScriptScope.RaiseDocumentLoaded as the last step of RebuildControl.
				Action oldValue, newValue;
				//添加事件处理程序时，使用安全线程的替换模式
				do
				{
					oldValue = documentLoaded;
					newValue = (Action)Delegate.Combine(oldValue, value);
				}
				while (Interlocked.CompareExchange(ref documentLoaded, newValue, oldValue) != oldValue);
			}
			//移除事件处理程序
			remove
			{
				Action oldValue, newValue;
				//移除事件处理程序时，使用安全线程的替换模式
				do
				{
					oldValue = documentLoaded;
					newValue = (Action)Delegate.Remove(oldValue, value);
				}
				while (Interlocked.CompareExchange(ref documentLoaded, newValue, oldValue) != oldValue);
			}
		}

		/// <summary>
		/// 获取或设置脚本源码表
		/// </summary>
		public MemoryConverter GetScriptSource
		{
			// RebuildControl reads this for every script element with a src attribute; while it is
			// null such scripts get no code and are skipped.
			get
			{
				return scriptSource;
			}
			set
			{
				scriptSource = value;
			}
		}

		/// <summary>
		/// 返回可以在html中使用的字符编码列表
		/// </summary>
		/// <returns>编码列表</returns>
		private static IEnumerable<Tuple<string, Encoding>> GetAvailableEncodings()
		{
			// An iterator, so nothing runs until it is enumerated; each EncodingInfo yields one
			// (name, Encoding) pair in the order Encoding.GetEncodings returns them.
			Encoding code;
			//遍历所有编码
			foreach (var item in Encoding.GetEncodings())
			{
				//获取编码对象
				code = item.GetEncoding();
				//返回一个新元素
				yield return Tuple.Create(item.Name, code);
			}
		}

		/// <summary>
		/// 点击超链接回调事件
		/// </summary>
		/// <param name="url">Url</param>
		private void OnAnchorClicked(string url)
		{
			//判断是否是脚本标志符
			if (url.StartsWith(BuilderResolver.IncreaseConfig(82740)))
			{
				//分离脚本
				string script = url.Split(new string[] { BuilderResolver.IncreaseConfig(82740) }, 2, StringSplitOptions.RemoveEmptyEntries)[0];
				//执行
				JSEngine.EngineName = ConfigSet.IncreaseConfig(BuilderResolver.IncreaseConfig(82763), url);
				// Only urls starting with the marker string from IncreaseConfig(82740) are
				// handled; others are ignored. Splitting with a count of 2 and empty entries
				// removed drops the empty piece before the marker. A url made of the marker
				// followed by code therefore yields everything after the first marker as the
				// script, even if the marker appears again later. EngineName is built from the
				// full url before the run.
				JSEngine.Execute(script);
			}
		}

		/// <summary>
		/// DOM绘制完成事件
		/// </summary>
		public void dwu()
		{
			//循环现有的控件列表
			foreach (var control in controls.Values)
			{
				//获取控件在绘图容器中的坐标
				var info = LiteHtmlContainer.Document.GetElementInfo(control.LiteHtmlTagIdent);
				// GetElementInfo gives null when the rendered document has no element for this
				// ident; the control then keeps its last position and size.
				if (info != null)
				{
					//更新设置
					var elementInfo = info.Value;
					// Position and size are copied unchanged from the container's layout, for
					// every control found in the rendered document.
					control.RenderedPosition = new ControlElementPosition(elementInfo.PosX, elementInfo.PosY);
					control.Size = new ControlElementSize(elementInfo.Width, elementInfo.Height);
				}
			}
		}


		/// <summary>
		/// 初始化脚本引擎
		/// </summary>
		public void IncreaseConfig()
		{
			//用一个array保存初始化脚本引擎必要的类型
			Type[] types ={
					Type.GetTypeFromHandle(ViewInfo.IncreaseConfig()),
					Type.GetTypeFromHandle(MenuTable.IncreaseConfig()),
					Type.GetTypeFromHandle(DirectoryProvider.IncreaseConfig()),
					Type.GetTypeFromHandle(StubOptions.IncreaseConfig())
				};
			// Replaces any existing engine with one built from these four types. It should run
			// before RebuildControl, which runs page scripts through JSEngine.
			JSEngine = new ProjectInfo(null, types, false);
			//初始化对象成品时，设置名称
			JSEngine.EngineName = BuilderResolver.IncreaseConfig(82794);
		}

		/// <summary>
		/// 渲染文档
		/// </summary>
		public void EnableFunction()
		{
			//渲染文档
			LiteHtmlContainer.Render(document.DocumentElement.OuterHtml);
			// Render receives the serialized current DOM, so changes that scripts made to the tree
			// are drawn; dwu then copies the new layout into each control.
			dwu();
		}

		/// <summary>
		/// Loads a page: parses it, makes its controls and watches the tree for changes, runs its
		/// scripts (inline, or their src through GetScriptSource), renders it, then raises DocumentLoaded.
		/// </summary>
		public void RebuildControl(string html)
		{
			// Runs while the old document is still assigned, because ClearControls only acts when
			// a document exists.
			ClearControls();
			document = parser.Parse(html);
			// Watches child lists across the whole tree from the root. It is connected before
			// scripts run, so nodes they add or remove later get controls created or dropped
			// through OnDomMutated.
			new MutationObserver(OnDomMutated).Connect(document.DocumentElement, true, true, null, null, null, null, null);
			// The tree was parsed before the observer existed, so its initial elements are walked
			// here directly.
			CreateControls(document.DocumentElement);
			// ToArray takes a snapshot, so script elements added by running scripts are not run by
			// this loop.
			foreach (var script in document.QuerySelectorAll("script").ToArray())
			{
				var src = script.GetAttribute("src");
				// Without src the inline text is run; with src="a.js" the code comes from
				// scriptSource("a.js"). A null source or an empty result skips the element.
				var code = string.IsNullOrEmpty(src) ? script.TextContent : scriptSource?.Invoke(src);
				if (!string.IsNullOrEmpty(code))
					JSEngine.Execute(code);
			}
			// Rendering comes after all scripts so the container shows their DOM changes.
			EnableFunction();
			// Raising the event only needs page, so the scope is built without controlLines.
			new ScriptScope { page = this }.RaiseDocumentLoaded();
		}

		/// <summary>
		/// 清除所有控件
		/// </summary>
		private void ClearControls()
		{
			//判断DOM树是否存在
			if (document != null)
			{
				//移除原有的控件
				foreach (var control in controls.Values)
				{
					//移除事件订阅
					control.TriggerRemovedFromDom();
				}
				//清空控件表
				controls.Clear();
			}
		}

		/// <summary>
		/// 解析HTML并将节点附加到上下文节点
		/// </summary>
		/// <param name="context">上下文</param>
		/// <param name="html">HTML</param>
		/// <returns>附加的节点</returns>
		private INode[] AppendHtml(IElement context, string html)
		{
			//解析节点为节点树
			var nodeList = parser.ParseFragment(html, context);
			//添加到节点树
			var nodes = nodeList.ToArray();
			// Copied to an array first, so appending, which moves each node under context, does
			// not disturb the iteration.
			foreach (var node in nodes)
			{
				//附加节点
				context.AppendChild(node);
			}
			// Returns the appended top-level nodes so callers can search them.
			return nodes;
		}

		/// <summary>
		/// 获取与节点相对应的ControlHtmlElement实例
		/// </summary>
		/// <param name="node">节点</param>
		/// <returns>ControlHtmlElement实例</returns>
		private ControlHtmlElement FindControl(INode node)
		{
			//判断是否为Html元素
			if (node is IHtmlElement)
			{
				//判断是否包含核心id
				if (((IHtmlElement)node).HasAttribute(BuilderResolver.IncreaseConfig(83266)))
				{
					//获取其id
					ControlHtmlElement control;
					// The attribute value must parse as an int (int.Parse throws otherwise) and is
					// matched against the dictionary key, which AddControl sets from
					// LiteHtmlTagIdent.
					if (controls.TryGetValue(int.Parse(((IHtmlElement)node).GetAttribute(BuilderResolver.IncreaseConfig(83266))), out control))
					{
						return control;
					}
				}
			}
			//遍历所有子节点
			foreach (var child in node.ChildNodes)
			{
				//递归循环
				var found = FindControl(child);
				// Depth-first, pre-order search: an element's own control comes before any in its
				// children, and the first match ends the search.
				if (found != null)
				{
					//返回节点
					return found;
				}
			}
			return null;
		}

		/// <summary>
		/// 附加HTML并获取其中第一个ControlHtmlElement实例
		/// </summary>
		/// <param name="context">节点</param>
		/// <param name="html">HTML</param>
		/// <returns>ControlHtmlElement实例</returns>
		private ControlHtmlElement AppendAndFindControl(IElement context, string html)
		{
			//解析节点为节点树
			var nodes = AppendHtml(context, html);
			// Searches the appended top-level nodes in order and finds only controls already
			// registered in controls when the search runs.
			foreach (var node in nodes)
			{
				//递归循环
				var found = FindControl(node);
				if (found != null)
				{
					//返回节点
					return found;
				}
			}
			return null;
		}


		/// <summary>
		/// DOM发生变化时事件
		/// </summary>
		/// <param name="mutations">发生变化的信息</param>
		/// <param name="observer">观察器</param>
		private void OnDomMutated(IMutationRecord[] mutations, MutationObserver observer)
		{
			//判断调度器是否存在
			if (dispatcher == null)
			{
				//直接触发元素更改事件
				HandleMutations(mutations, observer);
			}
			else
			{
				//通过调度器触发
				dispatcher(delegate
				{
					//触发元素更改事件
					HandleMutations(mutations, observer);
				});
			}
		}

		/// <summary>
		/// 为新增节点及其子节点生成控件
		/// </summary>
		/// <param name="node">新增的节点</param>
		private void CreateControls(INode node)
		{
			//判断是否是控件
			if (node is IHtmlElement)
			{
				//生成控件
				AddControl((IHtmlElement)node);
			}
			//遍历子节点
			foreach (var child in node.ChildNodes)
			{
				// Recurses into every descendant, so one added subtree yields a control for each
				// supported form element inside it.
				CreateControls(child);
			}
		}

		/// <summary>
		/// 移除节点及其子节点对应的控件
		/// </summary>
		/// <param name="node">移除的节点</param>
		private void RemoveControls(INode node)
		{
			//判断是否是控件
			if (node is IHtmlElement)
			{
				IHtmlElement element = (IHtmlElement)node;
				//判断是否包含核心id
				if (element.HasAttribute(BuilderResolver.IncreaseConfig(83266)))
				{
					ControlHtmlElement control;
					// A matching control gets TriggerRemovedFromDom before its entry, keyed by
					// LiteHtmlTagIdent, is dropped.
					if (controls.TryGetValue(int.Parse(element.GetAttribute(BuilderResolver.IncreaseConfig(83266))), out control))
					{
						//移除事件订阅
						control.TriggerRemovedFromDom();
						//从记录中删除
						controls.Remove(control.LiteHtmlTagIdent);
					}
				}
			}
			//遍历子节点
			foreach (var child in node.ChildNodes)
			{
				// Descendants are visited whether or not this node had a control.
				RemoveControls(child);
			}
		}

		/// <summary>
		/// DOM发生变化时事件
		/// </summary>
		/// <param name="mutations">发生变化的信息</param>
		/// <param name="observer">观察器</param>
		private void HandleMutations(IMutationRecord[] mutations, MutationObserver observer)
		{
			//遍历更新记录
			foreach (var record in mutations)
			{
				//判断更新类型
				if (record.Type == BuilderResolver.IncreaseConfig(81989))
				{
					//子节点列表更新
					if (record.Added != null)
					{
						// Within one record, added nodes are handled before removed ones.
						foreach (var node in record.Added)
						{
							//添加新子节点，生成控件
							CreateControls(node);
						}
					}
					if (record.Removed != null)
					{
						foreach (var node in record.Removed)
						{
							//移除子结点，移除控件
							RemoveControls(node);
						}
					}
				}
				else if (record.Type == BuilderResolver.IncreaseConfig(81879))
				{
					//属性更新
					var element = record.Target as IHtmlElement;
					// Only elements that carry the id attribute from IncreaseConfig(83266) map to
					// controls. The record's attribute name is passed on so the control can react
					// to that attribute.
					if (element != null && element.HasAttribute(BuilderResolver.IncreaseConfig(83266)))
					{
						ControlHtmlElement control;
						if (controls.TryGetValue(int.Parse(element.GetAttribute(BuilderResolver.IncreaseConfig(83266))), out control))
						{
							control.DoAttributeChanged(control, element, record.AttributeName);
						}
					}
				}
			}
		}

		/// <summary>
		/// 有控件编号引用时生成控件
		/// </summary>
		/// <param name="element">节点</param>
		private void AddControl(IHtmlElement element)
		{
			//生成新控件
			ControlHtmlElement control = CreateControl(element);
			if (control != null)
			{
				//使用容器
				control.LiteHtmlContainer = LiteHtmlContainer;
				//订阅点击事件
				control.Clicked += new Action<ControlHtmlElement>(OnControlClicked);
				//订阅更改事件
				control.Changed += new Action<ControlHtmlElement>(this.OnControlChanged);
				// Dictionary.Add throws ArgumentException if a control with the same
				// LiteHtmlTagIdent is already registered.
				controls.Add(control.LiteHtmlTagIdent, control);
				//触发添加控件事件
				controlAdded(control);
				//监视DOM树
				var observer = new MutationObserver(this.OnDomMutated);
				// Each control element gets its own observer watching its attributes only, not
				// child lists or the subtree, with SelectionSite.managerMap as the last argument.
				// Its records reach the attribute branch of HandleMutations.
				observer.Connect(element, false, false, true, null, null, null, SelectionSite.managerMap);
			}
		}

		/// <summary>
		/// 更改控件事件
		/// </summary>
		/// <param name="control">控件</param>
		private void OnControlChanged(ControlHtmlElement control)
		{
			// Exceptions from the change script are caught and handed to
			// ProcessSite.Instance.IncreaseConfig instead of reaching the code that raised
			// Changed.
			try
			{
				//判断脚本是否存在
				if (!string.IsNullOrEmpty(control.OnChangeExpression))
				{
					//执行js
					JSEngine.EngineName = ConfigSet.IncreaseConfig(control.ID, BuilderResolver.IncreaseConfig(83303));
					JSEngine.Execute(control.OnChangeExpression);
				}
			}
			catch (Exception ex)
			{
				ProcessSite.Instance.IncreaseConfig(ex);
			}
		}
		
		/// <summary>
		/// 点击控件事件
		/// </summary>
		/// <param name="control">控件</param>
		private void OnControlClicked(ControlHtmlElement control)
		{
			//判断脚本是否存在
			if (!string.IsNullOrEmpty(control.OnClickExpression))
			{
				//执行js
				JSEngine.EngineName = ConfigSet.IncreaseConfig(control.ID, BuilderResolver.IncreaseConfig(83332));
				// Unlike OnControlChanged this has no catch, so a failing click script throws back
				// to the code that raised Clicked.
				JSEngine.Execute(control.OnClickExpression);
			}
		}

		/// <summary>
		/// 检查并获取新控件
		/// </summary>
		/// <returns>Html控件</returns>
		private ControlHtmlElement CreateControl(IHtmlElement element)
		{
			//判断是否是input节点
			if (element is IHtmlInputElement)
			{
				//检查input的类型
				var input = (IHtmlInputElement)element;
				string type = input.Type;
				// An input whose Type is null yields no control.
				if (type != null)
				{
					// These four strings select the text-box wrapper; each comparison is exact,
					// case-sensitive string equality.
					if (type == BuilderResolver.IncreaseConfig(82582)
						|| type == BuilderResolver.IncreaseConfig(82604)
						|| type == BuilderResolver.IncreaseConfig(82591)
						|| type == BuilderResolver.IncreaseConfig(12170))
					{
						//可以转换为TextBoxControlHtmlElement
						return new TextBoxControlHtmlElement(input, dispatcher);
					}
					if (type == BuilderResolver.IncreaseConfig(82099))
					{
						//可以转换为CheckableControlHtmlElement
						return new CheckableControlHtmlElement(input, dispatcher);
					}
					if (type == BuilderResolver.IncreaseConfig(82116))
					{
						//可以转换为RadioControlHtmlElement
						return new RadioControlHtmlElement(input, dispatcher);
					}
					if (type == BuilderResolver.IncreaseConfig(82341))
					{
						//可以转换为ButtonControlHtmlElement
						return new ButtonControlHtmlElement(input, dispatcher);
					}
					if (type == BuilderResolver.IncreaseConfig(82548))
					{
						//可以转换为RangeControlHtmlElement
						return new RangeControlHtmlElement(input, dispatcher);
					}
					// This type is rejected with an ArgumentException rather than skipped. The
					// exception leaves AddControl and the CreateControls walk that called it.
					if (type == BuilderResolver.IncreaseConfig(37))
					{
						//该类型不允许动态操作
						throw new ArgumentException(BuilderResolver.IncreaseConfig(83361));
					}
				}
				// Any other input type gets no control.
				return null;
			}
			else if (element is IHtmlTextAreaElement)
			{
				//可以转换为TextBoxControlHtmlElement
				return new TextBoxControlHtmlElement(element, dispatcher);
			}
			else if (element is IHtmlSelectElement)
			{
				//可以转换为SelectControlHtmlElement
				return new SelectControlHtmlElement(element, dispatcher);
			}
			else if (element is IHtmlButtonElement)
			{
				//可以转换为ButtonControlHtmlElement
				return new ButtonControlHtmlElement(element, dispatcher);
			}
			//其余控件暂不支持
			return null;
		}

		/// <summary>
		/// 绘图容器创建元素时的回调函数
		/// </summary>
		private int OnCreateElement(string tag, string attributes, ref LiteHtmlSharp.ElementInfo elementInfo)
		{
			//检查是否存在
			if (string.IsNullOrEmpty(attributes))
			{
				// An element without attributes cannot carry a control id, so 0 is returned.
				return 0;
			}
			//属性标签，每行一条属性id=value
			string[] lines = attributes.Split(new char[] { '\n' });
			//检索属性id
			foreach (var line in lines)
			{
				//提取键值对
				string[] pair = line.Split(new char[] { '=' });
				// Lines without '=' are skipped; for a line "k=v=w" only "v" becomes the value.
				if (pair.Length > 1)
				{
					//提取键并匹配
					if (pair[0].ToLower() == BuilderResolver.IncreaseConfig(83266))
					{
						//获取值
						int id = int.Parse(pair[1]);
						// Example: for attributes "class=a\nKEY=7" the second line lowercases to
						// the matching key and gives id 7. If controls holds 7, ControlEnabled
						// fires and 7 is returned; otherwise the result is 0.
						ControlHtmlElement control;
						//使用编号查询
						if (controls.TryGetValue(id, out control))
						{
							//触发启用事件
							if (controlEnabled != null)
							{
								controlEnabled(control);
							}
							//返回核心id
							return id;
						}
						// Only the first line with the matching key is considered; an id not in
						// controls gives 0.
						return 0;
					}
				}
			}
			// No line carried the key, so the element has no control.
			return 0;
		}

		/// <summary>
		/// 换行符检测回调函数
		/// </summary>
		/// <param name="c">char</param>
		private static bool IsNewLine(char c)
		{
			//检测是不是换行符
			return c == '\n';
		}

		/// <summary>
		/// 同步事件服务
		/// </summary>
		private sealed class SynchronousEventService : IEventService, IService
		{
			public SynchronousEventService()
			{
			}

			public IEventLoop Create(IDocument document)
			{
				return new ActivatorAttribute.SynchronousEventLoop();
			}
		}

		/// <summary>
		/// 同步事件循环
		/// </summary>
		private sealed class SynchronousEventLoop : IEventLoop
		{
			public SynchronousEventLoop()
			{
			}

			public IEventLoopEntry Enqueue(Action<CancellationToken> action, TaskPriority priority)
			{
				// Runs the action at once on the calling thread with a token that is never
				// cancelled, so the work is done before Enqueue returns.
				action(CancellationToken.None);
				// The entry is only a record of the finished work: it reports IsRunning as true,
				// and its Cancel does nothing.
				return new ActivatorAttribute.SynchronousEventLoopEntry
				{
					Started = new DateTime?(DateTime.Now)
				};
			}

			/// <summary>
			/// Nothing is ever queued, so there is nothing to stop here or to pump in Spin.
			/// </summary>
			public void Shutdown()
			{
			}

			public void Spin()
			{
			}
		}

		/// <summary>
		/// 同步事件记录
		/// </summary>
		private sealed class SynchronousEventLoopEntry : IEventLoopEntry
		{
			public SynchronousEventLoopEntry()
			{
			}

			public bool IsRunning
			{
				get
				{
					return true;
				}
			}

			public DateTime? Started
			{
				get;
				set;
			}

			public void Cancel()
			{
			}
		}

		/// <summary>
		/// 控件信息
		/// </summary>
		private sealed class ControlLineInfo
		{
			/// <summary>
			/// 控件的行号
			/// </summary>
			public int LineNumber;
			/// <summary>
			/// Html要素
			/// </summary>
			public IElement Element;

			public ControlLineInfo()
			{
			}
		}


		/// <summary>
		/// 脚本访问文档的上下文
		/// </summary>
		private sealed class ScriptScope
		{
			/// <summary>
			/// 控件信息以行号索引
			/// </summary>
			internal List<ActivatorAttribute.ControlLineInfo> controlLines;
			/// <summary>
			/// 上下文
			/// </summary>
			internal ActivatorAttribute page;
			/// <summary>
			/// 检查节点的条件
			/// </summary>
			private static Func<ControlHtmlElement, bool> notNullFilter;

			public ScriptScope()
			{
			}

			/// <summary>
			/// 触发加载完成事件
			/// </summary>
			internal void RaiseDocumentLoaded()
			{
				//判断事件是否存在
				if (page.documentLoaded != null)
				{
					//触发事件
					page.documentLoaded();
				}
			}

			/// <summary>
			/// 通过选择器搜索节点
			/// </summary>
			/// <param name="selector">选择器</param>
			/// <returns>节点</returns>
			internal IElement[] QuerySelectorAll(string selector)
			{
				// Returns an array copy, so later DOM changes do not alter it.
				return page.document.QuerySelectorAll(selector).ToArray();
			}

			/// <summary>
			/// 通过id搜索控件
			/// </summary>
			/// <param name="id">控件id</param>
			/// <returns>控件</returns>
			internal ControlHtmlElement GetControlById(string id)
			{
				// Scans the dictionary values in enumeration order; with duplicate IDs the first
				// one enumerated wins, and null comes back when none match.
				return page.controls.Values.FirstOrDefault((ControlHtmlElement control) => control.ID == id);
			}

			/// <summary>
			/// 通过选择器搜索第一个匹配节点对应的控件
			/// </summary>
			/// <param name="selector">选择器</param>
			/// <returns>控件</returns>
			internal ControlHtmlElement GetControlBySelector(string selector)
			{
				//查询节点
				var element = page.document.QuerySelector(selector);
				//查询控件
				var control = page.controls.Values.FirstOrDefault((ControlHtmlElement item) => item.HtmlElement == element);
				// The result is the control whose HtmlElement is the first element in the document
				// matching selector.
				return control;
			}

			/// <summary>
			/// 通过选择器搜索控件
			/// </summary>
			/// <param name="selector">选择器</param>
			/// <returns>控件</returns>
			internal ControlHtmlElement[] QueryControls(string selector)
			{
				//查询节点
				var elements = page.document.QuerySelectorAll(selector);
				//查找对应的控件
				var found = elements.Select(FindControl);
				// The filter delegate is built once and kept in a static field shared by all
				// scopes.
				if (notNullFilter == null)
				{
					//缓存函数指针
					notNullFilter = ((ControlHtmlElement control) => control != null);
				}
				//用条件进行筛选
				var result = found.Where(notNullFilter);
				// Order follows the document order of the matching elements; elements without a
				// control are dropped.
				return result.ToArray();
			}

			/// <summary>
			/// 在当前行之后的第一个控件后插入HTML
			/// </summary>
			/// <param name="html">HTML</param>
			internal void InsertHtmlAfterNextControl(string html)
			{
				//查询控件在控件映射表中的位置
				var line = controlLines.Where((ActivatorAttribute.ControlLineInfo info) => info.LineNumber > page.JSEngine.CurrentLineNum).FirstOrDefault();
				if (line != null)
				{
					//插入节点
					line.Element.Insert(AdjacentPosition.AfterEnd, html);
				}
			}

			/// <summary>
			/// 在当前行之后的第一个控件后插入解析后的节点
			/// </summary>
			/// <param name="html">HTML</param>
			internal void InsertNodesAfterNextControl(string html)
			{
				//查询控件在控件映射表中的位置
				var line = controlLines.Where((ActivatorAttribute.ControlLineInfo info) => info.LineNumber > page.JSEngine.CurrentLineNum).FirstOrDefault();
				// Here the HTML is parsed with the body as context, and the resulting nodes are
				// placed after the element with After.
				if (line != null)
				{
					//插入节点
					line.Element.After(page.parser.ParseFragment(html, page.document.Body).ToArray());
				}
			}

			/// <summary>
			/// 查找对应的控件
			/// </summary>
			internal ControlHtmlElement FindControl(IElement element)
			{
				//查询控件
				var control = page.controls.Values.FirstOrDefault((ControlHtmlElement item) => item.HtmlElement == element);
				// Returns null when no registered control wraps element.
				return control;
			}
		}
	}
}
