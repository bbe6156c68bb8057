/*
 * Gathers what is reported about a failure into an ExceptionBundle that can be sent as JSON or
 * packed into a zip. Built from a live exception, it stamps a new Id, UTC time and version, then
 * derives messages, stack traces, properties, data, type names and a stack-trace hash lazily on
 * first read and caches them. A bundle made by the parameterless constructor, as when JSON is read
 * back, has no exception, so each getter just returns what its setter stored. SetSystemState and
 * SerializedSettings add context that ToJson and ToZip carry along.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Linq;
using Seldevel.ExceptionManagement;
using Newtonsoft.Json;
using System.IO.Compression;
using Newtonsoft.Json.Serialization;
using System.Collections.Concurrent;
using Nito.AsyncEx;
using System.Security.Authentication;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace Seldevel.ExceptionManagement
{
    /// <summary>
    /// Exception whose message is always the empty string.
    /// </summary>
    public class EmptySupportException : Exception
    {
        public EmptySupportException() : base(string.Empty)
        {
        }
    }

    public class ExceptionBundle
    {
        private List<string> _exceptionMessages;
        private List<string> _exceptionStackTraces;
        private List<string> _originalExceptionStackTraces;
        private List<Dictionary<string, string>> _exceptionProperties;
        private List<Dictionary<string, string>> _exceptionData;

        private Exception _exception = null;
        
        private string _exceptionType = null;
        private string _stackTraceHash = null;
        private string _fullTypeName = null;
        private string _displayMessage = null;
        private string _shortDisplayMessage = null;

        /// <summary>
        /// Only this constructor stores a live exception, which every lazy getter below needs to
        /// compute its value.
        /// </summary>
        public ExceptionBundle(Exception ex)
        {
            _exception = ex;
            Id = Guid.NewGuid().ToString();
            DateTimeOccured = DateTime.UtcNow;
            FullVersion = IxdaRex.QueueSet.About.FullVersion;
        }

        /// <summary>
        /// Used for deserialization; with no exception, the lazy getters return only what was
        /// assigned.
        /// </summary>
        public ExceptionBundle()
        {
        }

        public List<string> ExceptionMessages
        {
            get
            {
                // Same pattern in every lazy getter here: return the field when it is set or when
                // there is no exception to compute from, otherwise compute once and cache.
                if (_exceptionMessages != null || _exception == null)
                    return _exceptionMessages;

                // The exceptions from IncreaseConfig are reversed, then each becomes "Type:
                // Message" with the runtime type's full name, e.g.
                // "System.InvalidOperationException: Bad state".
                _exceptionMessages = IxdaRex.AssemblyProvider.IncreaseConfig(_exception)
                    .Reverse()
                    .Select(ex => string.Format("{0}: {1}", ex.GetType(), ex.Message))
                    .ToList();

                return _exceptionMessages;
            }
            set { _exceptionMessages = value; }
        }

        public List<string> ExceptionStackTraces
        {
            get
            {
                if (_exceptionStackTraces != null || _exception == null)
                    return _exceptionStackTraces;

                _exceptionStackTraces = IxdaRex.AssemblyProvider.IncreaseConfig(_exception)
                    .Reverse()
                    .Select(IxdaRex.AssemblyProvider.dxf)
                    .ToList();

                return _exceptionStackTraces;
            }
            set { _exceptionStackTraces = value; }
        }

        public List<string> OriginalExceptionStackTraces
        {
            get
            {
                if (_originalExceptionStackTraces != null || _exception == null)
                    return _originalExceptionStackTraces;

                // Unlike ExceptionStackTraces these are the raw StackTrace strings, which are null
                // for an exception that was never thrown.
                _originalExceptionStackTraces = IxdaRex.AssemblyProvider.IncreaseConfig(_exception)
                    .Reverse()
                    .Select(ex => ex.StackTrace)
                    .ToList();

                return _originalExceptionStackTraces;
            }
            set { _originalExceptionStackTraces = value; }
        }

        public List<Dictionary<string, string>> ExceptionProperties
        {
            get 
            {
                if (_exceptionProperties != null || _exception == null)
                    return _exceptionProperties;

                _exceptionProperties = IxdaRex.AssemblyProvider.dxe(_exception);

                return _exceptionProperties;                
            }
            set { _exceptionProperties = value; }
        }

        public string FullVersion { get; set; }

        public List<Dictionary<string, string>> ExceptionData
        {
            get
            {
                if (_exceptionData != null || _exception == null)
                    return _exceptionData;
                
                _exceptionData = IxdaRex.AssemblyProvider.RebuildControl(_exception);
                return _exceptionData;
            }
            set { _exceptionData = value; }
        }

        public string Id { get; set; }

        /// <summary>
        /// Excluded from JSON, so neither ToJson nor the zip's JSON entry carries the image bytes.
        /// </summary>
        [JsonIgnore]
        public byte[] Screenshot { get; set; }
        public string[] LicenseInfo { get; set; }

        public List<string> SystemState { get; set; }
        public List<string> SystemRunnningProcesses { get; set; }

        public DateTime DateTimeOccured { get; set; }

        public string SerializedSettings { get; set; }

        public Dictionary<string, string[]> ThreadStackTraces { get; set; }

        /// <summary>
        /// Set to true by ControlInfo.NotifyExceptionOccured before the bundle is raised to
        /// subscribers.
        /// </summary>
        public bool WasServiceBoundaryException { get; set; }

        public string ExceptionType
        {
            get
            {
                if (_exceptionType != null || _exception == null)
                    return _exceptionType;

                // Computed from the same dxd(_exception) call as FullTypeName, so both hold the
                // same full type name.
                _exceptionType = IxdaRex.AssemblyProvider.dxd(_exception).GetType().FullName;
                
                return _exceptionType;
            }
            set { _exceptionType = value; }
        }

        // the sha256 hash of the exception's stack trace string.
        // this is used as a "signature" to help identify common exceptions/errors. 

        private static SHA256 _shaProvider = null;

        public string StackTraceHash
        {
            get
            {
                if (_stackTraceHash != null || _exception == null)
                    return _stackTraceHash;

                // The hashed text joins, in reversed order, one "FullTypeName>>StackTrace" entry
                // per exception, with a missing stack trace written as empty so an unthrown
                // exception still hashes by its type.
                var stackTrace = string.Join(IxdaRex.BuilderResolver.IncreaseConfig(16125),
                    IxdaRex.AssemblyProvider.IncreaseConfig(_exception)
                    .Reverse()
                    .Select(ex => string.Format("{0}>>{1}", ex.GetType().FullName, ex.StackTrace ?? string.Empty)));

                // One SHA256 instance is created lazily and then reused by every bundle.
                var bytes = (_shaProvider ?? (_shaProvider = SHA256.Create()))
                    .ComputeHash(Encoding.UTF8.GetBytes(stackTrace));
                
                // BitConverter.ToString gives uppercase hex pairs with separators; a looked-up
                // string is then removed from that text to form the stored hash.
                _stackTraceHash = BitConverter.ToString(bytes).Replace(IxdaRex.BuilderResolver.IncreaseConfig(3805), string.Empty);

                return _stackTraceHash;
            }
            set { _stackTraceHash = value; }
        }

        public string FullTypeName
        {
            get
            {
                if (_fullTypeName != null || _exception == null)
                    return _fullTypeName;

                _fullTypeName = IxdaRex.AssemblyProvider.dxd(_exception).GetType().FullName;
                
                return _fullTypeName;
            }
            set { _fullTypeName = value; }
        }

        /// <summary>
        /// Compares exact full type names, so it also works on deserialized bundles; a subclass of
        /// T does not match, and a null FullTypeName gives false.
        /// </summary>
        public bool IsExceptionType<T>() where T : Exception
        {
            return typeof(T).FullName.Equals(FullTypeName);
        }

        public string DisplayMessage
        {
            get
            {
                if (_displayMessage != null || _exception == null)
                    return _displayMessage;

                // Each exception, in reversed order, is formatted from a looked-up template with
                // its full type name, message and dxf result; the pieces are joined with a
                // looked-up separator and the outer whitespace is trimmed.
                _displayMessage =
                    string.Join(IxdaRex.BuilderResolver.IncreaseConfig(84668),
                        IxdaRex.AssemblyProvider.IncreaseConfig(_exception)
                        .Reverse()
                        .Select(
                            ex =>
                                string.Format(IxdaRex.BuilderResolver.IncreaseConfig(84732),
                                    ex.GetType().FullName, ex.Message, IxdaRex.AssemblyProvider.dxf(ex))))
                        .Trim();

                return _displayMessage;
            }
            set { _displayMessage = value; }
        }

        public string ShortDisplayMessage
        {
            get
            {
                if (_shortDisplayMessage != null || _exception == null)
                    return _shortDisplayMessage;

                // Only the Message of the exception chosen by dxd, with no type name or trace.
                _shortDisplayMessage = IxdaRex.AssemblyProvider.dxd(_exception).Message;

                return _shortDisplayMessage;
            }
            set { _shortDisplayMessage = value; }
        }

        public ExceptionBundle ClientBoundaryExceptionBundle { get; set; }

        public void SetSystemState(IxdaRex.RegistryDictionary state)
        {
            SystemState = state.RebuildControl();
            SystemRunnningProcesses = state.bsc;
        }

        public string ToJson(Formatting format = Formatting.None)
        {
            return JsonConvert.SerializeObject(this, format);
        }

        /// <summary>
        /// Builds an in-memory zip holding this bundle's indented JSON and, when SerializedSettings
        /// is non-empty, a second entry with that text.
        /// </summary>
        public byte[] ToZip()
        {
            var bytes = default(byte[]);
            using (var stream = new MemoryStream())
            {
                // leaveOpen is true so the MemoryStream outlives the archive; the archive writes
                // its central directory when disposed, so ToArray must run after this block.
                using (var archive = new ZipArchive(stream, ZipArchiveMode.Create, true))
                {
                    var entry = archive.CreateEntry(IxdaRex.BuilderResolver.IncreaseConfig(84673), CompressionLevel.Fastest);
                    using (var entryStream = entry.Open())
                        using (var writer = new StreamWriter(entryStream))
                        writer.Write(ToJson(Formatting.Indented));

                    // Null or empty settings are skipped, leaving a zip with a single entry.
                    if (!string.IsNullOrEmpty(SerializedSettings))
                    {
                        var entry2 = archive.CreateEntry(IxdaRex.BuilderResolver.IncreaseConfig(84690), CompressionLevel.Fastest);
                        using (var entryStream = entry2.Open())
                        {
                            using (var writer = new StreamWriter(entryStream))
                                writer.Write(SerializedSettings);
                        }
                    }
                }

                bytes = stream.ToArray();
            }
            return bytes;
        }
    }
}
