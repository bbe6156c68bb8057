/*
 * SMTP settings whose password is written in an encoded form and kept in plain form in memory.
 * OnSerializing swaps the plain password for a prefixed string holding the UTF-32 byte count and
 * the Base64 of those bytes after SelectionInfo.IncreaseConfig with ENCRYPTION_PASSWORD.
 * OnSerialized puts the plain value back. After reading, DecryptSmtpPassword reverses this for
 * prefixed values and leaves other values as they are. OnSerializing and OnSerialized must come in
 * pairs around each write.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using Seldevel.Settings;
using Seldevel.Common;

namespace Seldevel.Settings.Server
{
    public class EmailSettings : SettingsBase
    {
        static string ENCRYPTION_PASSWORD = "ENCRYPTION_PASSWORD_PLACEHOLDER";
        static string PASS_ENCODED_PREFIX = "ENCRYPTED_PASSWORD:";
        string _origSmptPass;

        public EmailSettings()
        {
        }

        [Setting]
        public string ReturnAddress { get; set; }

        [Setting]
        public string SmtpServer { get; set; }

        [Setting( "25", ProductOS.NotSpecified, true )]
        public int ServerPort { get; set; }

        [Setting( "false", ProductOS.NotSpecified, true )]
        public bool UseSmtpAuth { get; set; }

        [Setting]
        public string SmtpServerUsername { get; set; }

        [Setting]
        public string SmtpServerPassword { get; set; }

        [Setting( "true", ProductOS.NotSpecified, true )]
        public bool UseStartTls { get; set; }


        public override void OnSerializing()
        {
            if ( !string.IsNullOrWhiteSpace( SmtpServerPassword ) )
            {
                _origSmptPass = SmtpServerPassword;

                byte[] plainTextBytes = Encoding.UTF32.GetBytes( SmtpServerPassword );                
                byte[] encryptedBytes = IxdaRex.SelectionInfo.IncreaseConfig( plainTextBytes, ENCRYPTION_PASSWORD );
                string encrypted = Convert.ToBase64String( encryptedBytes );

                // For a three-character password the UTF-32 bytes number 12, so the stored text is
                // the prefix, then 12, a colon and the Base64 text.
                SmtpServerPassword = string.Format( "{0}{1}:{2}", PASS_ENCODED_PREFIX, plainTextBytes.Length, encrypted );
            }
        }

        public override void OnSerialized()
        {
            if ( _origSmptPass != null )
            {
                SmtpServerPassword = _origSmptPass;
                _origSmptPass = null;
            }
        }

        [OnDeserialized]
        internal void DecryptSmtpPassword( StreamingContext ctx )
        {
            if ( !string.IsNullOrWhiteSpace( SmtpServerPassword ) )
            {
                if ( SmtpServerPassword.StartsWith( PASS_ENCODED_PREFIX ) )
                {
                    string encryptedString = SmtpServerPassword.Remove( 0, PASS_ENCODED_PREFIX.Length );
                    // Splits at the first colon only, giving the count before it and the Base64
                    // after it; Base64 contains no colons.
                    string[] parts = encryptedString.Split( new[] { ":" }, 2, StringSplitOptions.None );
                    // The stored byte count lets Take trim the decoded bytes back to the original
                    // length before UTF-32 decoding.
                    int origLength = int.Parse( parts[0] );
                    string encryptedPassword = parts[1];

                    byte[] encryptedBytes = Convert.FromBase64String( encryptedPassword );
                    byte[] decryptedBytes = IxdaRex.SelectionInfo.RebuildControl( encryptedBytes, ENCRYPTION_PASSWORD );
                    SmtpServerPassword = Encoding.UTF32.GetString( decryptedBytes.Take( origLength ).ToArray() );
                }
            }
        }
    }
}
