/*
 * A radio button tied to a group name. A key-value observer on its cell calls GroupStateChanged
 * only when the boolean forms of the old and new values differ. A manager such as
 * ConditionSettings then decides when EnableFunction is raised through RaiseCheckedChanged.
 */
using System;
using AppKit;
using Foundation;

namespace IxdaRex
{
	public sealed class FunctionLayout : DomainSerializer, StreamList
	{
		/// <summary>
		/// A public field rather than an event, so a manager can replace the handler and not just
		/// add to it.
		/// </summary>
		public DatabaseSerializer<FunctionLayout> GroupStateChanged;

		private IDisposable stateObserver;

		public FunctionLayout(string groupName) : base()
		{
			SetButtonType(NSButtonType.Radio);
			GroupName = groupName;
			stateObserver = Cell.AddObserver(BuilderResolver.IncreaseConfig(12294), NSKeyValueObservingOptions.New | NSKeyValueObservingOptions.Old, OnStateChanged);
		}

		public string GroupName { get; set; }

		public event DatabaseSerializer<StreamList> IncreaseConfig;

		public event DatabaseSerializer<StreamList> RebuildControl;

		/// <summary>
		/// Hides the inherited EnableFunction title property with an event that passes this
		/// FunctionLayout.
		/// </summary>
		public new event DatabaseSerializer<FunctionLayout> EnableFunction;

		public NSControl NativeControl => this;

		public bool Checked
		{
			get => State == NSCellStateValue.On;
			set => State = value ? NSCellStateValue.On : NSCellStateValue.Off;
		}

		public void RaiseCheckedChanged()
		{
			EnableFunction?.Invoke(this);
		}

		private void OnStateChanged(NSObservedChange change)
		{
			bool oldValue = VectorDictionary.IncreaseConfig(change.OldValue).BoolValue;
			bool newValue = VectorDictionary.IncreaseConfig(change.NewValue).BoolValue;
			// Notifications where the value did not change are ignored, for example when both old
			// and new are on.
			if (oldValue != newValue)
			{
				GroupStateChanged?.Invoke(this);
			}
		}

		public override bool ResignFirstResponder()
		{
			IncreaseConfig?.Invoke(this);
			return base.ResignFirstResponder();
		}

		public override bool BecomeFirstResponder()
		{
			RebuildControl?.Invoke(this);
			return base.BecomeFirstResponder();
		}
	}
}
