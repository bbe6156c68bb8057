/*
 * Orders ServerEditor objects by their bxo values. The criteria are tried in sequence, and the
 * first one that finds a difference decides the order.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace IxdaRex
{
    /// <summary>
    /// Multiple sorting arrangements for <see cref="ServerEditor"/>.
    /// </summary>
    public sealed class ViewAttribute : IComparer<ServerEditor> {
	
	    private readonly IEnumerable<IComparer<EmulatorSettings>> SortCriteria;
	    private bool ascending;
        public ViewAttribute(IEnumerable<IComparer<EmulatorSettings>> sortCriteria,bool ascending){
		        SortCriteria=sortCriteria;
		        this.ascending=ascending;
			}

			/// <summary>
			/// A descending order swaps the arguments to every criterion. A null editor passes null
			/// to the criteria. The result is 0 when there are no criteria or all of them tie.
			/// </summary>
			public int Compare(ServerEditor x,ServerEditor y){
				int returnkey = 0;
				foreach (var SortC in SortCriteria) {
		
						if (ascending) {
							returnkey = SortC.Compare (x?.bxo, y?.bxo);
						} else {
							returnkey = SortC.Compare (y?.bxo, x?.bxo);
						}
						if (returnkey != 0) {
							break;
						}
				

				}
				return returnkey;
			}
		
		}
		
}
