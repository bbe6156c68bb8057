using System;

namespace IxdaRex
{
    /// <summary>
    /// The parsed licence key that PaneConverter, ClientInvoker and ILicenseService.CanApplyLicenseKey use.
    /// The key format isn't in this tree, so every key is refused: IncreaseConfig hands back a token that
    /// is not valid, which the callers treat as a bad key string, and no key passes.
    /// </summary>
    public sealed class PcitureToken
    {
        public enum ComponentScope { categoryInstance = 1, timerPosition }

        public enum TemplateEventArgs { captionHandle = 1 }

        PcitureToken(string keyCode)
        {
            this.FormattedKey = keyCode;
        }

        public string FormattedKey { get; }

        public ComponentScope Product { get; }

        public TemplateEventArgs DistMethod { get; }

        /// <summary>Why the key was refused; none is given, as the format to check against is absent.</summary>
        public string ErrorMessage { get; }

        public bool ServerCheckRequired { get; }

        public static PcitureToken IncreaseConfig(string keyCode, bool option)
        {
            return new PcitureToken(keyCode);
        }

        /// <summary>Whether the key is well formed: never, see the class comment.</summary>
        public bool get_IncreaseConfig()
        {
            return false;
        }

        public DateTime? get_RebuildControl()
        {
            return null;
        }

        public DateTime? get_CopyResource()
        {
            return null;
        }
    }
}
