/*
 * Controls an OptionsLayout toggle button. It exposes the button's on/off state as IsChecked and
 * raises MenuCheckedChanged with that state each time the button is activated.
 */
using System;
using AppKit;
using IxdaRex.Mac;
using IxdaRex;

namespace IxdaRex
{
	public sealed class OptionContext : NSViewController
	{
		#region Fields

		private Action<bool> _menuCheckedChanged;

		#endregion
		public OptionContext ()
		{
		}


		#region Properties

		public new OptionsLayout View {
			get {
				return base.View as OptionsLayout;
			}
			set {
				base.View = value;
			}
		}


		public bool IsChecked {
			get {
				return View.Button.State == NSCellStateValue.On;
			}
			set {
				View.Button.State = value ? NSCellStateValue.On : NSCellStateValue.Off;
			}
		}


		#endregion
		public override void LoadView ()
		{
			try {

				View = new OptionsLayout ();
				View.Button.Activated += Button_Activated;

			} catch (Exception ex) {
				ProcessSite.Instance.IncreaseConfig (ex);
			}
		}


		#region Async/Event Handling


		/// <summary>
		/// A lock-free add and remove: the loop reads the field, builds the combined or reduced
		/// delegate and swaps it in only if the field is unchanged. If another thread changed it
		/// meanwhile, CompareExchange returns that newer value and the loop retries with it.
		/// </summary>
		public event Action<bool> MenuCheckedChanged {
			add {
				var original = _menuCheckedChanged;
				Action<bool> assumed;

				do {
					assumed = original;
					original = System.Threading.Interlocked.CompareExchange (ref _menuCheckedChanged, (Action<bool>)Delegate.Combine (assumed, value), original);
				} while (original != assumed);
			}
			remove {
				var original = _menuCheckedChanged;
				Action<bool> assumed;

				do {
					assumed = original;
					original = System.Threading.Interlocked.CompareExchange (ref _menuCheckedChanged, (Action<bool>)Delegate.Remove (assumed, value), original);
				} while (original != assumed);
			}
		}

		private void Button_Activated (object sender, EventArgs e)
		{
			try {
				// With no subscribers the click is ignored. Any exception from a subscriber is
				// reported rather than passed up into AppKit.
				if (_menuCheckedChanged == null)
					return;

				_menuCheckedChanged (IsChecked);

			} catch (Exception ex) {
				ProcessSite.Instance.IncreaseConfig (ex);
			}
		}
		#endregion


	}
}
