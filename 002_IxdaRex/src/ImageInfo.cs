/*
 * Closes a batch of sessions. A single db callback runs statement 73942 formatted with 1, then
 * reads ids from query 74114 formatted with 1 and count. Only after that callback returns is
 * CloseTextFile called for each id, so each close makes its own db calls.
 */
using System;
using System.Collections.Generic;

namespace IxdaRex
{
    public sealed partial class ImageInfo :
        PartitionType,
    IDisposable
    {
        public void ExtractBitmap(int count)
        {
            List<string> sessionIds = db.CopyResource<List<string>>(s =>
            {
                using (var cmd = s.CreateCommand())
                {
                    cmd.CommandText = string.Format(BuilderResolver.IncreaseConfig(73942), 1);
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = string.Format(BuilderResolver.IncreaseConfig(74114), 1, count);
                    var reader = cmd.ExecuteReader();
                    var ids = new List<string>();
                    while (reader.Read())
                    {
                        ids.Add(reader.GetString(0));
                    }
                    return ids;
                }
            });

            // An id with no stored key makes CloseTextFile return null, which is ignored here.
            foreach (var sessionId in sessionIds)
            {
                var closed = CloseTextFile(sessionId);
            }
        }
    }
}
