/*
 * A switch-type button that watches its cell through key-value observing. It raises EnableFunction
 * directly when the boolean form of the observed value changes, with no group manager in between.
 * It also raises IncreaseConfig and RebuildControl when it loses and gains focus.
 */
using System;
using AppKit;
using Foundation;

namespace IxdaRex
{
	public sealed class ProcessConverter : DomainSerializer, StreamList
	{
		private IDisposable stateObserver;

		public ProcessConverter() : base()
		{
			SetButtonType(NSButtonType.Switch);
			stateObserver = Cell.AddObserver(BuilderResolver.IncreaseConfig(12294), NSKeyValueObservingOptions.New | NSKeyValueObservingOptions.Old, OnStateChanged);
		}

		public NSControl NativeControl => this;

		public event DatabaseSerializer<StreamList> IncreaseConfig;

		public event DatabaseSerializer<StreamList> RebuildControl;

		/// <summary>
		/// Hides the inherited EnableFunction title property with an event that passes this
		/// ProcessConverter.
		/// </summary>
		public new event DatabaseSerializer<ProcessConverter> EnableFunction;

		public bool Checked
		{
			get => State == NSCellStateValue.On;
			set => State = value ? NSCellStateValue.On : NSCellStateValue.Off;
		}

		private void OnStateChanged(NSObservedChange change)
		{
			bool oldValue = VectorDictionary.IncreaseConfig(change.OldValue).BoolValue;
			bool newValue = VectorDictionary.IncreaseConfig(change.NewValue).BoolValue;
			// Notifications where the value did not change are skipped, so setting Checked to its
			// current value raises nothing.
			if (oldValue != newValue)
			{
				EnableFunction?.Invoke(this);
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
