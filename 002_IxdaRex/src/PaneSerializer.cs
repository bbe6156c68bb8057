/*
 * Presents PasswordDeriveBytes through the DeriveBytes base class. GetBytes and Reset are
 * forwarded to a single inner instance, so successive GetBytes calls continue from its state until
 * Reset.
 */
using System.Security.Cryptography;

namespace IxdaRex
{
    
    
    internal sealed class PaneSerializer : DeriveBytes
    {
        
        private DeriveBytes _deriveBytes;
        
        public PaneSerializer (string password, byte[] salt, string hashName, int iterations)
{
this._deriveBytes = (DeriveBytes) new PasswordDeriveBytes (password, salt, hashName, iterations);
}
        
        public override byte[] GetBytes (int cb)
{
return this._deriveBytes.GetBytes(cb);
}
        
        public override void Reset ()
{
this._deriveBytes.Reset();
}
    }
}
