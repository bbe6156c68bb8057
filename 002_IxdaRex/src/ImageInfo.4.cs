/*
 * Turns session rows into SessionSnapshot objects and provides lookups over them. EnableFunction
 * returns one session by Guid, PublishReference returns every row of its query, DeployCommand
 * keeps only rows with HasSamples, and CheckPlugin tests whether a count is above zero. Each one
 * runs its command through db.IncreaseConfig, and the three snapshot readers share the row parser
 * DisposeToolbox(DbDataReader).
 */
using System;
using System.Collections.Generic;
using System.Net;
using Seldevel.Persistence;

namespace IxdaRex
{
    public sealed partial class ImageInfo : PartitionType, IDisposable
    {
        // Extracts detailed information for a session from its record in the DB.
        SessionSnapshot DisposeToolbox(System.Data.Common.DbDataReader s)
        {
            // start is reused: each DialogTree.IncreaseConfig(ref start) call writes a value into
            // it. That value is copied into both timestamps as the default for null columns, and
            // refreshed again before the sample check.
            DateTime			start = default(DateTime);

            var             guid    = s.GetGuid( s.GetOrdinal( BuilderResolver.IncreaseConfig(37982)                     ) );
            var             text    = s.GetString( s.GetOrdinal( BuilderResolver.IncreaseConfig(52666)       ) );
            var             host    = s.GetString( s.GetOrdinal( BuilderResolver.IncreaseConfig(52701)         ) );
            var             cn      = s.GetString( s.GetOrdinal( BuilderResolver.IncreaseConfig(52706)      ) );
            var             cr      = s.GetString( s.GetOrdinal( BuilderResolver.IncreaseConfig(52713) ) );
            // The display name starts as the host. It gets cr appended with separator 3708 when cr
            // is non-empty, otherwise cn; with both empty it stays the bare host.
            var             sn      = host;
            if (!string.IsNullOrEmpty(cr))
            {
                sn = TextFileFactory.IncreaseConfig(sn, BuilderResolver.IncreaseConfig(3708), cr);
            }
            else if (!string.IsNullOrEmpty(cn))
            {
                sn = TextFileFactory.IncreaseConfig(sn, BuilderResolver.IncreaseConfig(3708), cn);
            }
            // `as long?` turns DBNull, or a value stored as another type, into null, which then
            // becomes 0. For example, a null column gives persistence mode 0.
            var             spmValue    = s.GetValue( s.GetOrdinal( BuilderResolver.IncreaseConfig(52730)  ) ) as long?;
            var             spm     = ( spmValue.HasValue ? spmValue.Value : 0L );
            var             spnValue    = s.GetValue( s.GetOrdinal( BuilderResolver.IncreaseConfig(52761)      ) ) as long?;
            var             spn     = ( spnValue.HasValue ? spnValue.Value : 0L );
            var             i_created   = s.GetOrdinal( BuilderResolver.IncreaseConfig(52792)               );
            var             i_dispose   = s.GetOrdinal( BuilderResolver.IncreaseConfig(52825)              );
            var             i_num   = s.GetOrdinal( BuilderResolver.IncreaseConfig(52854)              );
            DialogTree.IncreaseConfig(ref start);
            var             ts_created  = start;
            DialogTree.IncreaseConfig(ref start);
            var             ts_dispose  = start;
            var             num = 0L;
            // Null counts and timestamps keep their defaults instead of making GetInt64 fail.
            if (!s.IsDBNull(i_num))
            {
                num =       s.GetInt64( i_num                 );
            }
            if (!s.IsDBNull(i_created))
            {
                ts_created  = ConnectionConverter.RebuildControl(s.GetInt64( i_created                 ));
            }
            if (!s.IsDBNull(i_dispose))
            {
                ts_dispose  = ConnectionConverter.RebuildControl(s.GetInt64( i_dispose                ));
            }
            bool            hasSamples  = false;
            // HasSamples stays false when the count is 0 or less. Otherwise it comes from
            // AspectCollection.IncreaseConfig applied to the created time and a freshly written
            // start.
            if (num > 0)
            {
                DialogTree.IncreaseConfig(ref start);
                hasSamples  = AspectCollection.IncreaseConfig(ts_created, start);
            }
            {
                // IPAddress.Parse throws FormatException when host is not an address, and the
                // long-to-int casts drop high bits without error. The state is always
                // SessionState.Unknown.
                return new SessionSnapshot(guid.ToString(), ts_created, ts_dispose, text, sn, IPAddress.Parse(host), (SessionPersistenceMode)spm, (int)spn, (int)num, SessionState.Unknown)
                {
                    HasSamples = hasSamples
                };
            }
        }

        public SessionSnapshot EnableFunction(Guid sessionId)
        {
            if (db == null)
                ThrowDBNull();
            return db.IncreaseConfig((dbConn) =>
            {
                using (var cmd = dbConn.CreateCommand())
                {
                    // The Guid's text is inserted into template 71374 with string.Format. Only the
                    // first row is read, and if no row comes back, ArgumentOutOfRangeException is
                    // thrown after the reader closes.
                    cmd.CommandText = string.Format(
                        BuilderResolver.IncreaseConfig(71374)
                        , sessionId.ToString());
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // A parse failure here propagates to the caller, unlike in the listing
                            // methods.
                            var        t   = DisposeToolbox(reader);
                            return t;
                        }
                    }
                }
                throw new ArgumentOutOfRangeException(SelectionInvoker.IncreaseConfig(BuilderResolver.IncreaseConfig(73182), sessionId));
            });
        }

        public bool CheckPlugin()
        {
            if (db == null)
                ThrowDBNull();
            return db.IncreaseConfig(s =>
            {
                using (var cmd = s.CreateCommand())
                {
                    // True when the scalar from query 57311 converts to a count above zero.
                    cmd.CommandText = BuilderResolver.IncreaseConfig(57311);

                    return Convert.ToInt32(cmd.ExecuteScalar()) > 0;
                }
            });
        }
        
        public ISessionSnapshot[] PublishReference()
        {
            if (db == null)
                ThrowDBNull();
            return db.IncreaseConfig(s =>
            {
                var trs = new System.Collections.Generic.List<ISessionSnapshot>();
                using (var cmd = s.CreateCommand())
                {
                    cmd.CommandText = BuilderResolver.IncreaseConfig(57370);
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // A row that fails to parse is reported through IncreaseConfig and
                            // skipped, so the array may hold fewer items than the query returned.
                            try
                            {
                                var t = DisposeToolbox(reader);
                                trs.Add(t);
                            }
                            catch (Exception e)
                            {
                                if (IncreaseConfig != null)
                                    IncreaseConfig(e);
                            }
                        }
                    }
                }
                return trs.ToArray();
            });

        }


        public ISessionSnapshot[] DeployCommand()
        {
            if (db == null)
                ThrowDBNull();

            return db.IncreaseConfig (s => {
                var		trs	= new System.Collections.Generic.List<ISessionSnapshot> ();
                using (var cmd = s.CreateCommand ()) {
                    cmd.CommandText = BuilderResolver.IncreaseConfig(60670);
                    using (var reader = cmd.ExecuteReader ()) {
                        while (reader.Read ()) {
                            try{
                                var		t	= DisposeToolbox (reader);
                                // Same per-row handling as PublishReference, with query 60670 and
                                // HasSamples as an extra filter.
                                if(t.HasSamples){
                                    trs.Add(t);
                                }

                                    }
                            catch(Exception e){
                                if(IncreaseConfig != null)
                                    IncreaseConfig(e);
                            }
                        }
                    }
                }
                return trs.ToArray();
            });
        }
    }
}
