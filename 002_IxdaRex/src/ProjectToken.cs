/*
 * Base class whose outcome reaches callers as a Task<VectorInfo>. RebuildDatabase records
 * FullRecalc, calls ExitOptions and returns a task that can be completed by OrderXmlFile, by an
 * accepted prompt in JoinNode, or by the two HtmlWindow.ReplaceRegistry handlers. Because each
 * path uses TrySetResult, only the first outcome is kept and later ones are dropped.
 */
using AppKit;
using Seldevel.ExceptionManagement;
using Seldevel.Licensing;
using System.Threading.Tasks;

namespace IxdaRex
{
	public abstract class ProjectToken : VectorLayout
	{
		public ProjectToken(string page, bool licenseFree) : base(new NetworkHelper(licenseFree, page, SelectionStream.addressHandle))
		{
			this.licenseFree = licenseFree;
			HtmlWindow.ReplaceRegistry += OnModeChanged;
			HtmlWindow.ReplaceRegistry += OnResult;
		}

		protected bool FullRecalc;
		protected bool licenseFree;
		/// <summary>
		/// Created once per instance, so repeated RebuildDatabase calls return the same task, which
		/// stays completed after the first outcome.
		/// </summary>
		protected TaskCompletionSource<VectorInfo> TaskCompletionSource = new TaskCompletionSource<VectorInfo>();

		protected NetworkHelper HtmlWindow { get { return EditorDesigner.ReplaceRegistry(gs); } }

		public Task<VectorInfo> RebuildDatabase(bool FullRecalc = false)
		{
			this.FullRecalc = FullRecalc;
			ExitOptions();
			return TaskCompletionSource.Task;
		}

		public override void OrderXmlFile()
		{
			TaskCompletionSource.TrySetResult(new VectorInfo() { ActionTaken = AssemblySet.addressHandle });
		}

		/// <summary>
		/// Returns false only when a non-full recalc runs without entitlement and
		/// Form.ReplaceRegistry() returns false; a true answer completes the task with
		/// optionsInitialized and still allows the action.
		/// </summary>
		protected override bool JoinNode(Foundation.NSObject ActionTaken)
		{
			bool Yes = true;
			if (!FullRecalc)
			{
				if (!ComponentEditor.CurrentLicense.Entitled)
				{
					bool PauseToFinish = Form.ReplaceRegistry();
					if (PauseToFinish)
					{
						TaskCompletionSource.TrySetResult(new VectorInfo() { ActionTaken = AssemblySet.optionsInitialized });
					}
					else
					{
						Yes = false;
					}
				}               
			}

			return Yes;
		}

		void OnModeChanged(LicenseStatusMode NewMode)
		{
			if (licenseFree)
			{
				TaskCompletionSource.TrySetResult(new VectorInfo() { ActionTaken = AssemblySet.idHeader, EffectiveMode = NewMode });
				ReplaceSolution();                
			}
		}

		void OnResult(VectorInfo Output)
		{
			// Results with a default ActionTaken are ignored, so they neither complete the task
			// nor call ReplaceSolution.
			if (Output.ActionTaken != default(AssemblySet))
			{
				TaskCompletionSource.TrySetResult(Output);
				ReplaceSolution();
			}
		}
	}
}
