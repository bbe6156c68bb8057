/*
 * A single shared resource lookup with two sources. It tries AspectConverter.addressHandle first
 * and uses ScreenResources.Resources only when that returns null. The overloads without a flag
 * treat the resource as required. A required resource that neither source provides raises an
 * exception; an optional one returns null.
 */
using System;
using ScreenResources;


namespace IxdaRex
{
    public sealed class TextFileStack: ActivityLayout
    {
        private TextFileStack()
        {
        }

        /// <summary>
        /// The constructor is private, so this field is the only instance.
        /// </summary>
        public static TextFileStack addressHandle = new TextFileStack();

        public byte[] GetResourceBytes(string resource)
        {
            return GetResourceBytes(resource, true);
        }

        public byte[] GetResourceBytes(string resource, bool required)
        {
            // Any non-null result from the first source wins, even an empty array.
            var result = AspectConverter.addressHandle.GetResourceBytes(resource) ?? ScreenResources.Resources.GetBytes(resource, false);
            EnsureFound(required, result, resource);
            return result;
        }

        public System.IO.Stream GetResourceStream(string resource)
        {
            return GetResourceStream(resource, true);
        }

        public System.IO.Stream GetResourceStream(string resource, bool required)
        {
            var result = AspectConverter.addressHandle.GetResourceStream(resource) ?? ScreenResources.Resources.GetStream(resource, false);
            EnsureFound(required, result, resource);
            return result;
        }

        public string GetResourceString(string resource)
        {
            return GetResourceString(resource, true);
        }

        public string GetResourceString(string resource, bool required)
        {
            var result = AspectConverter.addressHandle.GetResourceString(resource) ?? ScreenResources.Resources.GetString(resource, false);
            EnsureFound(required, result, resource);
            return result;
        }

        /// <summary>
        /// The check runs only when required is true; the exception message is formatted with the
        /// resource name.
        /// </summary>
        private void EnsureFound(bool required, object value, string resource)
        {
            if (required) {
                if (value == null) {
                    throw new Exception(MenuProvider.ReplaceRegistry(ContextTree.ReplaceRegistry(7678), resource));
                }
            }
        }
    }
}
