/*
 * Builds labelled rows for a debug snapshot and renders them as text. ReplaceRegistry lists the
 * label/value pairs in a set order, merging some fields through format strings, and drops pairs
 * whose value is null or empty. JoinNode turns the remaining pairs into one string each.
 * Subclasses fill the fields and can use ExitOptions, so a failing computation stores error text
 * instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxdaRex
{
    /// <summary>
    /// Base for debug snapshots that render labelled rows; rows with empty values are dropped.
    /// </summary>
    public abstract class OptionsOptions
    {
        /// <summary>
        /// A field that fills a row on its own and is left null or empty makes that row disappear
        /// rather than print blank.
        /// </summary>
        public string addressHandle;

        public string idHeader;
        public string optionsInitialized;
        public string containerCount;
        public string captionInstance;
        public string managerInstance;
        public string lastColor;
        public string currentSession;
        public string rootLine;
        public string outputDisposed;
        public string messageLength;
        public string pathAvailable;
        public string propStore;
        public string urlDisposed;
        public string activeCaption;
        public string currentUserData;
        public string handlerInstance;
        public string logCount;
        public string childColor;
        public string previousVersion;
        public string userDataHandle;
        public string activeLine;
        public string cancelHandle;
        public List<string> arp;

        /// <summary>
        /// JoinNode calls this virtual method, so an override also changes the rendered rows.
        /// </summary>
        public virtual List<KeyValuePair<string, string>> ReplaceRegistry()
        {
            var pairs = new List<KeyValuePair<string, string>>();
            pairs.Add(new KeyValuePair<string, string>(ContextTree.ReplaceRegistry(56929), addressHandle));
            pairs.Add(new KeyValuePair<string, string>(ContextTree.ReplaceRegistry(56948), idHeader));
            pairs.Add(new KeyValuePair<string, string>(ContextTree.ReplaceRegistry(8095), optionsInitialized));
            pairs.Add(new KeyValuePair<string, string>(ContextTree.ReplaceRegistry(56965), containerCount));
            // Here and in later merged rows, a null field becomes an empty slot in the format.
            // Such a row is dropped only if the whole formatted result is empty.
            pairs.Add(new KeyValuePair<string, string>(ContextTree.ReplaceRegistry(56986), string.Format(ContextTree.ReplaceRegistry(57007), rootLine, outputDisposed)));
            pairs.Add(new KeyValuePair<string, string>(ContextTree.ReplaceRegistry(57068), string.Format(ContextTree.ReplaceRegistry(57095), captionInstance, lastColor, managerInstance, currentSession)));
            pairs.Add(new KeyValuePair<string, string>(ContextTree.ReplaceRegistry(57198), pathAvailable));
            pairs.Add(new KeyValuePair<string, string>(ContextTree.ReplaceRegistry(57231), propStore));
            pairs.Add(new KeyValuePair<string, string>(ContextTree.ReplaceRegistry(57254), urlDisposed));
            pairs.Add(new KeyValuePair<string, string>(ContextTree.ReplaceRegistry(57263), activeCaption));
            pairs.Add(new KeyValuePair<string, string>(ContextTree.ReplaceRegistry(57278), currentUserData));
            pairs.Add(new KeyValuePair<string, string>(ContextTree.ReplaceRegistry(57289), messageLength));
            pairs.Add(new KeyValuePair<string, string>(ContextTree.ReplaceRegistry(57306), string.Format(ContextTree.ReplaceRegistry(57323), childColor, handlerInstance)));
            pairs.Add(new KeyValuePair<string, string>(ContextTree.ReplaceRegistry(57366), logCount));
            pairs.Add(new KeyValuePair<string, string>(ContextTree.ReplaceRegistry(57393), previousVersion));
            pairs.Add(new KeyValuePair<string, string>(ContextTree.ReplaceRegistry(57440), previousVersion));
            pairs.Add(new KeyValuePair<string, string>(ContextTree.ReplaceRegistry(57493), activeLine));
            pairs.Add(new KeyValuePair<string, string>(ContextTree.ReplaceRegistry(57530), cancelHandle));
            // The filter runs after every pair is built, so the surviving rows keep their
            // insertion order.
            return pairs.Where(p => !string.IsNullOrEmpty(p.Value)).ToList();
        }

        public virtual List<string> JoinNode()
        {
            var pairs = ReplaceRegistry();
            // Each row is the label, a fixed separator and the value, one row per surviving pair.
            return pairs.Select(p => p.Key + ContextTree.ReplaceRegistry(48386) + p.Value).ToList();
        }

        /// <summary>
        /// Stores the result of the other overload in the referenced field, so a subclass fills a
        /// field without writing its own try/catch.
        /// </summary>
        protected void ExitOptions(ref string optionsStorage, Func<string> builder, Func<Exception, string> onError = null)
        {
            optionsStorage = ExitOptions(builder, onError);
        }

        /// <summary>
        /// No exception from builder escapes. If builder throws with message M and there is no
        /// onError, the result is M. If onError is given, its return value is used, unless it
        /// throws as well, in which case M is returned.
        /// </summary>
        protected string ExitOptions(Func<string> builder, Func<Exception, string> onError = null)
        {
            try
            {
                return builder();
            }
            catch (Exception ex)
            {
                if (onError != null)
                {
                    try { return onError(ex); }
                    catch { /*swallow*/ }
                }
                return ex.Message;
            }
        }
    }
}
