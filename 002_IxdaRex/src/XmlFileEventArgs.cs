using System;
using System.Collections.Generic;
using Seldevel.Model;

namespace IxdaRex {
	/// <summary>
	/// Merges several ProgressInfo reporters into TotalProgressInfo, reporting only when progress
	/// moves by at least 1% and 100 ms have passed since the last report.
	/// </summary>
	sealed class XmlFileEventArgs {
		const float MinimumProgressStep = 0.01f;
		static long MinimumTimeStep = TimeSpan.FromMilliseconds (100d).Ticks;

		ProgressInfo totalProgressInfo;
		float lastProgressChange;
		long previousProgressTicks;
		List<ProgressInfo> progressInfos = new List<ProgressInfo> ();

		public List<ProgressInfo> ProgressInfos {
			get { return progressInfos; }
			private set { progressInfos = value; }
		}

		public ProgressInfo TotalProgressInfo {
			get { return totalProgressInfo; }
			private set	{ totalProgressInfo = value; }
		}

		public bool HasProgress {
			get { return TotalProgressInfo != null; }
		}

		public void SetProgressInfo (ProgressInfo progressInfo) {
			TotalProgressInfo = progressInfo;
		}

		/// <summary>
		/// Totals are only computed once SetProgressInfo has supplied a target; until then changes
		/// are ignored.
		/// </summary>
		public void AddProgressInfo (ProgressInfo progressInfo) {
			lock (ProgressInfos) {
				ProgressInfos.Add (progressInfo);
			}

			// Subscribe to progress on new info so that we can accumulate it.
			// An alternative is to use an aggregate progress where we add reporters
			// and remove them as we finish.  We'll do simpler explicit book keeping here.
			var progressChanged = new PageAttribute (e => RecalculateTotalProgressInfo (progressInfo));
			progressInfo.ProgressChanged += progressChanged;

			progressInfo.CurrentOperationsCompleted += delegate {
				// Unsubscribe from progress changes, we don't need them no more.
				progressInfo.ProgressChanged -= progressChanged;

				// Remove our completed progress info and update totalProgressInfo
				ProgressInfo totalProgressInfo = null;
				lock (ProgressInfos) {
					bool removed = ProgressInfos.Remove (progressInfo);

					// Recalculates after the removal, so the finished reporter no longer counts
					// toward the totals.
					RecalculateTotalProgressInfo (progressInfo);

					// When the last reporter finishes, the total is cleared under the lock, but
					// completion is signalled outside it so handlers don't run while the lock is
					// held.
					if (ProgressInfos.Count == 0) {
						// Save for later call of SetCurrentOperationCompleted()
						totalProgressInfo = TotalProgressInfo;
						TotalProgressInfo = null;
					}
				}
				if (totalProgressInfo != null)
					totalProgressInfo.SetCurrentOperationCompleted ();
			};
		}

		void RecalculateTotalProgressInfo (ProgressInfo progressInfo) {
			string updateString = null;
			var progress = 0f;
			lock (ProgressInfos) {
				if (TotalProgressInfo == null)
					return;
				TotalProgressInfo.TotalOperations = 0;
				TotalProgressInfo.CompletedOperations = 0;
				foreach (ProgressInfo pi in ProgressInfos) {
					TotalProgressInfo.TotalOperations += pi.TotalOperations;
					TotalProgressInfo.CompletedOperations += pi.CompletedOperations;
				}

				// 40 of 200 completed gives 0.2; if there are no operations the result depends on
				// the numeric type of these properties.
				progress = TotalProgressInfo.CompletedOperations / TotalProgressInfo.TotalOperations;
				bool reportingNeeded = Math.Abs (lastProgressChange - progress) >= MinimumProgressStep;
				if (reportingNeeded) {
					long now = DateTime.UtcNow.Ticks;
					if (now - previousProgressTicks >= MinimumTimeStep) {
						previousProgressTicks = now;
						lastProgressChange = progress;
						updateString = string.Format (StringTool.wra ("qhg6qOqKuuW6qeW2seXppuWlrOWngeWnruaeuOaKvuaSvOaKrg=="), TotalProgressInfo.CompletedOperations, TotalProgressInfo.TotalOperations);
					}
				}
			}
			// UpdateProgress runs outside the lock. TotalProgressInfo is read again here, so it
			// may have been cleared by then.
			if (updateString != null)
				TotalProgressInfo.UpdateProgress (progress * 100, updateString);
		}
	}
}
