/*
 * Provides an abstract base whose public string fields derived classes fill, often through
 * CopyResource. IncreaseConfig turns the fields into labelled key/value pairs in a fixed order,
 * joins some fields into one value with a format string, and drops pairs with no value.
 * RebuildControl turns each remaining pair into one text line through FormatEntry. Both are
 * virtual, so derived classes can change the pairs or the lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace IxdaRex
{
    public abstract class RegistryDictionary
    {
        public string managerMap;
        public string categoryInstance;
        public string timerPosition;
        public string captionHandle;
        public string childTimer;
        public string managerPosition;
        public string nameAvailable;
        public string generatorLength;
        public string dataMap;
        public string sessionCache;
        public string propStoreHandle;
        public string lockPosition;
        public string cancelCache;
        public string propStoreToken;
        public string timerToken;
        public string versionHeader;
        public string previousPropStore;
        public string captionAvailable;
        public string nodeCache;
        public string lastQuery;
        public string sessionHeader;
        public string generatorID;
        public string categoryHeader;

        public List<string> bsc = null;

        protected RegistryDictionary()
        {
        }

        /// <summary>
        /// The output order follows the Add calls below. Entries built with string.Format are
        /// filtered on the formatted text, not on their separate fields, so they remain whenever
        /// that text is non-empty.
        /// </summary>
        public virtual List<KeyValuePair<string, string>> IncreaseConfig()
        {
            List<KeyValuePair<string, string>> result = new List<KeyValuePair<string, string>>();
            result.Add(new KeyValuePair<string, string>(BuilderResolver.IncreaseConfig(85064), this.managerMap));
            result.Add(new KeyValuePair<string, string>(BuilderResolver.IncreaseConfig(85083), this.categoryInstance));
            result.Add(new KeyValuePair<string, string>(BuilderResolver.IncreaseConfig(11227), this.timerPosition));
            result.Add(new KeyValuePair<string, string>(BuilderResolver.IncreaseConfig(85100), this.captionHandle));
            result.Add(new KeyValuePair<string, string>(BuilderResolver.IncreaseConfig(85121), string.Format(BuilderResolver.IncreaseConfig(85142), this.dataMap, this.sessionCache)));
            result.Add(new KeyValuePair<string, string>(BuilderResolver.IncreaseConfig(85203), string.Format(BuilderResolver.IncreaseConfig(85230), childTimer, nameAvailable, managerPosition, generatorLength)));
            result.Add(new KeyValuePair<string, string>(BuilderResolver.IncreaseConfig(85333), this.lockPosition));
            result.Add(new KeyValuePair<string, string>(BuilderResolver.IncreaseConfig(85366), cancelCache));
            result.Add(new KeyValuePair<string, string>(BuilderResolver.IncreaseConfig(85389), this.propStoreToken));
            result.Add(new KeyValuePair<string, string>(BuilderResolver.IncreaseConfig(85398), this.timerToken));
            result.Add(new KeyValuePair<string, string>(BuilderResolver.IncreaseConfig(85413), this.versionHeader));
            result.Add(new KeyValuePair<string, string>(BuilderResolver.IncreaseConfig(85424), this.propStoreHandle));
            result.Add(new KeyValuePair<string, string>(BuilderResolver.IncreaseConfig(85441), string.Format(BuilderResolver.IncreaseConfig(85458), this.nodeCache, this.previousPropStore)));
            result.Add(new KeyValuePair<string, string>(BuilderResolver.IncreaseConfig(85501), this.captionAvailable));
            result.Add(new KeyValuePair<string, string>(BuilderResolver.IncreaseConfig(85528), lastQuery));
            result.Add(new KeyValuePair<string, string>(BuilderResolver.IncreaseConfig(85575), lastQuery));
            result.Add(new KeyValuePair<string, string>(BuilderResolver.IncreaseConfig(85628), this.generatorID));
            result.Add(new KeyValuePair<string, string>(BuilderResolver.IncreaseConfig(85665), this.categoryHeader));
            // HasValue drops null and empty values, so unset fields produce no entry; an object
            // with no fields set yields an empty list.
            return result.Where(HasValue).ToList();
        }

        public virtual List<string> RebuildControl()
        {
            // Calls the virtual IncreaseConfig, so an override in a derived class changes which
            // pairs get formatted.
            return IncreaseConfig().Select(FormatEntry).ToList();
        }

        /// <summary>
        /// Lets a derived class assign a field in one call, for example CopyResource(ref lastQuery,
        /// () =&gt; ...), with any exception turned into text.
        /// </summary>
        protected void CopyResource(ref string destination, Func<string> getEntry, System.Func<Exception, string> onError = null)
        {
            destination = CopyResource(getEntry, onError);
        }

        protected string CopyResource(Func<string> getEntry, System.Func<Exception, string> onError = null)
        {
            try
            {
                return getEntry();
            }
            catch (Exception e)
            {
                // If onError throws, that second exception is swallowed and e.Message is returned.
                // If onError returns null, the result is null, and HasValue later drops that
                // entry.
                if (onError != null)
                    try { return onError(e); }
                    catch {}

                return e.Message;
            }
        }

        static bool HasValue(KeyValuePair<string, string> entry)
        {
            return !string.IsNullOrEmpty(entry.Value);
        }

        static string FormatEntry(KeyValuePair<string, string> entry)
        {
            // Each line is the key and the value joined by a fixed separator string.
            return TextFileFactory.IncreaseConfig(entry.Key, BuilderResolver.IncreaseConfig(75954), entry.Value);
        }
    }
}
