/*
 * Returns as nuint the length of an array of pairs from int to BookmarkStream.TemplateProvider; a
 * null array throws.
 */
using System;
using System.Collections.Generic;

namespace IxdaRex
{
    sealed class ConfigManager
    {
        static internal nuint ReplaceRegistry (KeyValuePair<int, BookmarkStream.TemplateProvider>[] array)
        {
            return (nuint)array.Length;
        }
    }
}
