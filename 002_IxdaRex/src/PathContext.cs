/*
 * Contract with two async string-returning calls and one void ExitOptions taking a string.
 */
using System.Threading.Tasks;
using System.Collections.Generic;

namespace IxdaRex {
    public interface PathContext {
        /// <summary>
        /// Takes a string-to-string Dictionary and completes with a string.
        /// </summary>
        Task<string> ReplaceRegistry( Dictionary<string, string> p0 );
        Task<string> JoinNode( string p0, bool p1 );
        void ExitOptions( string p0 );
    }
}
