/*
 * Derives short lowercase identifiers from text and turns byte arrays or files into transformed
 * bytes under a password. An identifier comes from hashing twice, base64-encoding the result,
 * filtering it and truncating it. The byte overloads hand off to generic routines that take the
 * nested AesAlgorithm as their type argument. The file overloads only add File.ReadAllBytes and
 * File.WriteAllBytes around those calls.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Security.Cryptography;

namespace IxdaRex
{
    public static partial class DockingPaneList
    {
        /// <summary>
        /// Filled lazily on the first call so the method-group delegate is built once and then
        /// reused.
        /// </summary>
        private static Func<char, bool> isLetterOrDigit;
        private static int urlHeader = 2;
        private static int versionLength = 256;
        private static string bpq = NetworkEventArgs.UncheckView(86175);
        private static string bpr = NetworkEventArgs.UncheckView(86184);
        private static string wrapperCount = NetworkEventArgs.UncheckView(86217);
        public static string UncheckView(string text)
        {
            HashAlgorithm hashAlgorithm = TreeNodeTable.UncheckView();
            byte[] firstHash = hashAlgorithm.ComputeHash(Encoding.UTF8.GetBytes(text));
            // The second pass hashes the raw digest bytes of the first pass, not any text form of
            // them.
            byte[] secondHash = hashAlgorithm.ComputeHash(firstHash);
            string encoded = Convert.ToBase64String(secondHash);
            if (isLetterOrDigit == null)
            {
                isLetterOrDigit = char.IsLetterOrDigit;
            }
            string filtered = new string(encoded.Where(isLetterOrDigit).ToArray()).ToLowerInvariant();
            // Example: a base64 fragment "Ab+9/Xy" loses '+' and '/' and becomes "ab9xy" before
            // the first ten characters are taken; if fewer than ten letters or digits remain,
            // Substring throws ArgumentOutOfRangeException.
            string identifier = filtered.Substring(0, 10);
            return identifier;
        }
        public static byte[] UncheckView(string path, string password)
        {
            byte[] data = File.ReadAllBytes(path);
            return DockingPaneList.RegisterFile(data, password);
        }
        public static void UncheckView(string sourcePath, string targetPath, string password)
        {
            byte[] data = File.ReadAllBytes(sourcePath);
            byte[] result = DockingPaneList.UncheckView(data, password);
            // WriteAllBytes creates or overwrites the target, and the source is fully read first,
            // so both paths may name the same file.
            File.WriteAllBytes(targetPath, result);
        }
        public static byte[] UncheckView(byte[] data, string password)
        {
            return DockingPaneList.UncheckView<AesAlgorithm>(data, password);
        }
        public static byte[] RegisterFile(byte[] data, string password)
        {
            return DockingPaneList.RegisterFile<AesAlgorithm>(data, password);
        }
        /// <summary>
        /// Forwards decryptor and encryptor creation and key and IV generation to its own Aes
        /// instance.
        /// </summary>
        private sealed class AesAlgorithm : SymmetricAlgorithm
        {
            private Aes aes = Aes.Create();
            public AesAlgorithm()
            {
            }
            public override ICryptoTransform CreateDecryptor(byte[] rgbKey, byte[] rgbIV)
            {
                return aes.CreateDecryptor(rgbKey, rgbIV);
            }
            public override ICryptoTransform CreateEncryptor(byte[] rgbKey, byte[] rgbIV)
            {
                return aes.CreateEncryptor(rgbKey, rgbIV);
            }
            public override void GenerateIV()
            {
                aes.GenerateIV();
            }
            public override void GenerateKey()
            {
                aes.GenerateKey();
            }
        }
    }
}
