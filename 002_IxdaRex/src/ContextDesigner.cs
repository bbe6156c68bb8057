/*
 * A named, described on/off setting that starts enabled; setting Enabled raises EnabledChanged
 * with the instance itself, but only when the value actually flips.
 */
using System;

namespace IxdaRex
{
	public sealed class ContextDesigner
	{
		bool enabled = true;
		
		public ContextDesigner (string name, string description)
		{
			Name = name;
			Description = description;
		}
		
		public string Name { get; private set; }
		
		public string Description { get; private set; }
		
		public bool Enabled
		{
			get { return enabled; }
			set
			{
				if (enabled != value)
				{
					enabled = value;
					EnabledChanged?.Invoke (this);
				}
			}
		}
		
		public event Action<ContextDesigner> EnabledChanged;
	}
}
