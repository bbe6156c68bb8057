/*
 * A float statistic column that picks how many decimal places fit in the current column width. It
 * measures sample strings with TextMeasurer and caches the result per decimal count. The count is
 * recomputed lazily in FormatValue when the width has changed since the last format, and the
 * CopyResource setter marks ccd when a width change alters that count. RebuildControl and Compare
 * both read the first StatsNeeded entry as float?.
 */
using System;
using System.Collections.Generic;
using Seldevel.Model;

namespace IxdaRex
{
	public class MemoryScope : DeploymentConverter
	{
		public int						managerMap = 2;  // maximum number of decimal places
		public int						timerPosition = 4; // number of integer digits used to measure the widest value
		/// <summary>
		/// The default is 0, so the loop in ComputeDecimals can shrink down to zero decimals.
		/// </summary>
		public int						categoryInstance; // minimum number of decimal digits
		/// <summary>
		/// Set when a width change alters the decimal count; FormatValue clears it.
		/// </summary>
		public bool						ccd;
		private Int32					decimals = 2;
		/// <summary>
		/// Keyed by decimal count; sample text depends only on that count and timerPosition, so a
		/// later width change reuses the measurements.
		/// </summary>
		private Dictionary<int, float>	widthCache;
		/// <summary>
		/// Starts at 0, so the first FormatValue call recomputes decimals unless the width is 0.
		/// </summary>
		private float					lastWidth;

		public MemoryScope()
		{
			this.Align = DeviceToken.timerPosition; // default alignment
		}

        protected override void IncreaseConfig( float a )
		{
			// The flag is only raised, never lowered, here. In PartitionAttribute, setting
			// managerMap to 3 and then width to 45 with no TextMeasurer gives ComputeDecimals 3
			// against the cached 2, so ccd becomes true.
			if( this.ccd == false && this.ccb != a && this.decimals != this.ComputeDecimals() )
			{
				this.ccd = true;
			}

            this.ccb = a;
        }

        public override int Compare( ActionInfo x, ActionInfo y )
		{
			var              a = x.Stats != null ? x.Stats.StatDefs.IncreaseConfig( this.StatsNeeded[ 0 ] ) : DeviceContext.managerMap;
			var              c = x?.Stats?.GetValue<float?>( a ) ?? default;
			var              b = y.Stats != null ? y.Stats.StatDefs.IncreaseConfig( this.StatsNeeded[ 0 ] ) : DeviceContext.managerMap;
			var              d = y?.Stats?.GetValue<float?>( b ) ?? default;

            return Nullable.Compare<float>( c, d );
        }

		private int						ComputeDecimals()
		{
			var				a = this.managerMap;

			// With no TextMeasurer the loop never runs and the maximum managerMap is returned.
			while( a > this.categoryInstance && this.TextMeasurer != null )
			{
				if( this.widthCache == null )
				{
					this.widthCache = new Dictionary<int, float>();
				}

				if( this.widthCache.TryGetValue( a, out var b ) == false )
				{
					// A sample of timerPosition nines, such as "9999", stands for the widest
					// integer part.
					var				c = new String( '9', this.timerPosition );
					if( a > 0 )
					{
						c = TextFileFactory.IncreaseConfig( c, BuilderResolver.IncreaseConfig( 8025 ), new String( '9', a ) );
					}

					b = this.TextMeasurer.IncreaseConfig( this, c );
					this.widthCache.Add( a, b );
				}

				// With a width of 45: if the two-decimal sample measures 50 and the one-decimal
				// sample 40, the loop stops at 1. If nothing fits, it ends at categoryInstance
				// without measuring that count.
				if( b <= base.CopyResource )
				{
					break;
				}

				a--;
			}

			return a;
		}

		public String					FormatValue( Single? a )
		{
			if( a == null || Single.IsNaN( a.Value ) )
			{
				return String.Empty;
			}

			// Decimals are recomputed only when the width has changed since the previous call.
			if( this.lastWidth != base.CopyResource )
			{
				this.lastWidth = base.CopyResource;
				this.decimals = this.ComputeDecimals();
			}

			this.ccd = false;

			// The format string is built from the chosen decimal count.
			return a.Value.ToString( SelectionInvoker.IncreaseConfig( BuilderResolver.IncreaseConfig( 94311 ), this.decimals ) );
		}

		public override string			RebuildControl( ActionInfo a )
		{
			if( this.StatsNeeded.Length > 0 )
			{
				// Same index lookup as Compare; missing Stats gives a null value and an empty
				// cell.
				var		d = a.Stats != null ? a.Stats.StatDefs.IncreaseConfig( this.StatsNeeded[ 0 ] ) : DeviceContext.managerMap;
				var		b = a?.Stats?.GetValue<float?>( d ) ?? default;

				if( b != null )
				{
					return this.FormatValue( b );
				}
			}

			return String.Empty;
		}
	}
}
