/*
 * Declares a void callback receiving an ImageDictionary persist callback, a CommandAttribute and a
 * newly-persisted flag.
 */
using System.Data.Common;
using System.Data.SQLite;
using System.Dynamic;
using System.Timers;
using Seldevel.ExceptionManagement;
using Seldevel.Persistence;
namespace IxdaRex
{
    public delegate void NodeProvider(ImageDictionary persist, CommandAttribute session, bool newlyPersisted);
}
