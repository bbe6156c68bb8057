/*
 * Declares holders for a static ToolboxStream and MethodStream, a callback over a SQLite
 * connection, its transaction and a list of post-persist actions, and ImageType, which extends
 * ActivatorList with a RebuildControl whose result type is constrained to DialogContext.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
namespace IxdaRex
{
    internal sealed class ImageCollection
    {
        internal static ToolboxStream managerMap;
    }
    public delegate void ImageDictionary(SQLiteConnection connection, SQLiteTransaction transaction, IList<Action> postPersistActions);
    internal sealed class ImageSet
    {
        internal static MethodStream managerMap;
    }
    public interface ImageType<T> : ActivatorList where T : DialogContext
    {
        System.Threading.Tasks.Task<T> RebuildControl(ToolbarQueue source);
    }
}
