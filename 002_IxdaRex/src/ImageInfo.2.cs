/*
 * Closes one session given its id string. A lookup through db yields the session's integer key,
 * and DisposeToolbox(int) then runs five statements formatted with that key inside one
 * transaction. Only after that is the CopyResource event raised with the id parsed as a Guid. A
 * failed lookup stops the sequence before any statement runs, and the return value (the id or
 * null) tells the caller which of the two happened.
 */
using System;

namespace IxdaRex
{
    public sealed partial class ImageInfo :
        PartitionType,
    IDisposable
    {
        public string CloseTextFile(string sessionId)
        {
            // The lookup binds sessionId as a parameter named by resolver id 35450 and takes
            // column 0 of the first row. No row yields -1, so a stored key of -1 also reads as not
            // found.
            int sessionKey = db.IncreaseConfig(s =>
            {
                using (var cmd = s.CreateCommand())
                {
                    cmd.CommandText = BuilderResolver.IncreaseConfig(73837);
                    var parameter = cmd.Parameters.AddWithValue(BuilderResolver.IncreaseConfig(35450), sessionId);
                    using (var reader = cmd.ExecuteReader())
                    {
                        if (reader.Read())
                            return reader.GetInt32(0);
                    }
                }
                return -1;
            });

            if (sessionKey == -1)
                return null;

            DisposeToolbox(sessionKey);

            // Guid.Parse throws FormatException for an id that is not a GUID, and at that point
            // the key statements have already run.
            if (CopyResource != null)
                CopyResource(Guid.Parse(sessionId));

            return sessionId;
        }

        public void DisposeToolbox(int sessionKey)
        {
            db.CopyResource(s =>
            {
                using (var cmd = s.CreateCommand())
                using (var trans = s.BeginTransaction())
                {
                    // Each of the five statements gets the key through string.Format, so it
                    // appears in the SQL text as an integer literal. If any statement throws,
                    // trans is disposed without Commit, which rolls all five back.
                    cmd.CommandText = string.Format(BuilderResolver.IncreaseConfig(73245), sessionKey);
                    var nq = cmd.ExecuteNonQuery();
                    cmd.CommandText = string.Format(BuilderResolver.IncreaseConfig(73529), sessionKey);
                    nq = cmd.ExecuteNonQuery();
                    cmd.CommandText = string.Format(BuilderResolver.IncreaseConfig(73606), sessionKey);
                    nq = cmd.ExecuteNonQuery();
                    cmd.CommandText = string.Format(BuilderResolver.IncreaseConfig(73681), sessionKey);
                    nq = cmd.ExecuteNonQuery();
                    cmd.CommandText = string.Format(BuilderResolver.IncreaseConfig(73766), sessionKey);
                    nq = cmd.ExecuteNonQuery();
                    trans.Commit();
                }
            });
        }
    }
}
