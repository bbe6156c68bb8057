using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Seldevel.Model;

namespace IxdaRex
{
    /// <summary>
    /// A default implementation for <see cref="Seldevel.Model.IRouteHostStat"/>.
    /// </summary>
    /// <remarks>
    /// This class can store an unlimited amount of statistics as dictated by
    /// its attached <see cref="StatDefs"/> object.
    /// </remarks>
    [Remoting.ConstructClass(Remoting.ConstructType.All)]
    public sealed class IconInvoker : IRouteHostStat
    {
        /// <summary>
        /// Holds one slot per stat definition, indexed by each definition's RelativePosition; the
        /// array length must match the definition count or indexing throws.
        /// </summary>
        private object[] _stats;

        #region Public Properties
        /// <summary>
        /// Start of the interval.
        /// </summary>
        public DateTime StartTime { get; set; }
        /// <summary>
        /// End of the interval.
        /// </summary>
        public DateTime EndTime { get; set; }
        /// <summary>
        /// The ID of a host this statistics are related to.
        /// </summary>
        public int HostID { get; set; }
        /// <summary>
        /// Class containing definitions of the statistics that are allowed
        /// to be retrieved and stored from/to this object.
        /// </summary>
        public ActionLoader StatDefs { get; set; }
        /// <summary>
        /// Packet statuses that are counted.
        /// </summary>
        public StoreConverter HostStatusMode { get; set; }
        /// <summary>
        /// Starting time of the interval.
        /// </summary>
        public DateTime RangeStart { get; set; }
        /// <summary>
        /// Ending time of the interval.
        /// </summary>
        public DateTime RangeEnd { get; set; }

        /// <summary>
        /// Byte array representation of this structure.
        /// </summary>
        public byte[] StatValues
        {
            // Each read builds a fresh byte array, so callers should cache the result rather than
            // read it repeatedly.
            get { return Serialize(); }
            set { Deserialize(value); }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <remarks>
        /// You MUST assign at least StatDefs and set values for them
        /// (<see cref="ResetStats()"/> method) before you can use this object.
        /// </remarks>
        public IconInvoker()
        {
            // Starts empty so Serialize returns an empty array until ResetStats sizes the slots.
            _stats = Array.Empty<object>();
            RangeStart = RangeEnd = DateTime.MinValue;
        }

        /// <param name="hostId">ID of the host to which these statistics belong.</param>
        /// <param name="packetStatus">Packet statuses that are counted.
        /// See <see cref="StoreConverter"/> type.
        /// For categories view these should be the same as those selected for
        /// graph on editing panel.</param>
        /// <param name="statDefs">Object which defines database storage
        /// for values.</param>
        /// <exception cref="Exception">statDefs is null.</exception>
        public IconInvoker(int hostId, StoreConverter packetStatus,
            ActionLoader statDefs) : this()
        {
            HostID = hostId;
            HostStatusMode = packetStatus;
            StatDefs = statDefs;
            // Requires statDefs to be non-null; ResetStats throws otherwise.
            ResetStats();
        }
        #endregion

        #region Serializer
        /// <summary>
        /// Deserializes values stored in a byte array.
        /// </summary>
        private void Deserialize(byte[] bytes)
        {
            using (System.IO.MemoryStream ms = new System.IO.MemoryStream(bytes))
            {
                BinaryReader br = new BinaryReader(ms);

                int columnCount = 0;

                // An empty array means zero columns, so nothing is read and the slots stay empty
                // or default.
                if (bytes.Length > 0)
                    columnCount = br.ReadInt16();

                // Without definitions the slot count comes from the stored header, so positions
                // map only by order.
                if (StatDefs == null)
                {
                    /* we don't have StatDefs and can't read column names and types! */
                    _stats = new object[columnCount];
                }
                else
                {
                    // With definitions the slot count comes from StatDefs, not from the stored
                    // header; if the stored data holds fewer columns than StatDefs, reading runs
                    // past the end of the stream.
                    ResetStats();
                }

                for (int i = 0; i < _stats.Length; i++)
                {
                    // Each value is prefixed by one TypeCode byte, matching what Serialize writes.
                    TypeCode valueType = (TypeCode)br.ReadByte();
                    object val = PluginTree.ReadValue(br, valueType);
                    _stats[i] = val;
                }
            }
        }

        /// <summary>
        /// Serializes values stored in a byte array.
        /// </summary>
        private byte[] Serialize()
        {
            /* write an empty array if there are no columns */
            if (_stats.Length == 0)
                return Array.Empty<byte>();

            /* 2 byte short (number of columns) + type and value of each column */
            using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
            {
                BinaryWriter bw = new BinaryWriter(ms);

                // The count is written as a 16-bit value, so more than 32767 columns cannot
                // round-trip.
                bw.Write((short)_stats.Length);

                for (int i = 0; i < _stats.Length; i++)
                {
                    // Layout per column is one TypeCode byte followed by the value. For example,
                    // two columns give 2 bytes of count, then a type byte and a value for each.
                    bw.Write((byte)PluginTree.TypeCodeOf(_stats[i]));
                    PluginTree.WriteValue(bw, _stats[i]);
                }

                return ms.ToArray();
            }
        }
        #endregion

        #region Column Value Manipulation
        /// <summary>
        /// Gets a value of a column.
        /// </summary>
        /// <typeparam name="T">Data type of the column value.</typeparam>
        /// <param name="columnType">Column type to retrieve the value
        /// of.</param>
        /// <param name="defaultValue">Value to return if column type has not
        /// been assigned to this object or its value is NULL.</param>
        /// <returns>Value of the column.</returns>
        /// <remarks>This overload does not verify that type of the object
        /// stored in the object corresponds to generic argument type T.
        /// This makes it slightly faster than
        /// <see cref="GetValue{T}(IHostStatDef, T)"/> method as it does not
        /// have to perform the check. If you sacrifice some speed and want
        /// a safe implementation, use the correct overload of this method.
        /// </remarks>
        public T GetValue<T>(ProjectOptions<T> columnType, T defaultValue = default(T))
        {
            if (columnType == null)
                return defaultValue;

            // The position must lie within _stats; a definition from a different StatDefs can
            // index out of range.
            object val = _stats[columnType.RelativePosition];

            // The direct cast throws InvalidCastException on a type mismatch, for example an int
            // stored but a long requested.
            return val == null ? defaultValue : (T)val;
        }

        /// <summary>
        /// Gets a value of a column.
        /// </summary>
        /// <typeparam name="T">Data type of the column value.</typeparam>
        /// <param name="columnType">Column type to retrieve the value
        /// of.</param>
        /// <param name="defaultValue">Value to return if column type has not
        /// been assigned to this object or its value is NULL.</param>
        /// <returns>Value of the column.</returns>
        /// <exception cref="ArgumentException">The value of the column cannot
        /// be cast to the specified type.</exception>
        /// <remarks>This method adds slight speed penalty for type checking.
        /// If you don't need to check for the type of value stored in the
        /// object or you're sure that specified type will not be in conflict
        /// with the one actually stored within the object, use
        /// <see cref="GetValue{T}(ProjectOptions{T}, T)"/> method overload
        /// that does not verify column type.
        /// </remarks>
        public T GetValue<T>(IHostStatDef columnType, T defaultValue = default(T))
        {
            if (columnType == null)
                return defaultValue;

            object val = _stats[columnType.RelativePosition];

            if (val == null)
                return defaultValue;

            /* return the object if we actually have all the correct types */
            if (val is T)
                return (T)val;

            /* try to be as general as possible, casting everything
             * that can be casted; if we know that source type is the
             * same as generic argument type, just try to perform the
             * cast without well explaining error message */
            Type targetType = Nullable.GetUnderlyingType(typeof(T));
			// For a nullable T the conversion targets the underlying type, because
			// Convert.ChangeType cannot produce a Nullable directly.
			if (targetType != null)
			{
				return val.GetType() == targetType
					? (T)val
					: (T)Convert.ChangeType(val, targetType);
			}

			// Covers numeric widening and narrowing, for example an int stored and a double
			// requested; values that cannot convert are rethrown as ArgumentException naming the
			// column.
			try
			{
				return (T)Convert.ChangeType(val, typeof(T));
			}
			catch (Exception e)
			{
				throw new ArgumentException(string.Format(
					"Column \"{0}\" cannot be convert to expected type {1}. " +
                    "Actual type: {2}", columnType.Name, typeof(T),
					val.GetType()), e);
			}
        }

        /// <summary>
        /// Sets the value of a column.
        /// </summary>
        /// <typeparam name="T">Data type of the column value.</typeparam>
        /// <param name="columnType">Column type to set the value of.</param>
        /// <param name="value">Value to store in the column.</param>
        public void SetValue<T>(ProjectOptions<T> columnType, T value)
        {
            if (columnType == null)
                return;

            // The value is stored as given, so a later Serialize must be able to write its type.
            _stats[columnType.RelativePosition] = value;
        }

        /// <summary>
        /// Gets a value of a column.
        /// </summary>
        /// <param name="ColumnType">Column type to retrieve the value
        /// of.</param>
        /// <returns>Value of the column or NULL if column type has not been
        /// assigned to this object.</returns>
        public object this[IHostStatDef ColumnType]
        {
            get
            {
                if (ColumnType == null)
                    return null;
                return _stats[ColumnType.RelativePosition];
            }
            set
            {
                if (ColumnType == null)
                    return;
                _stats[ColumnType.RelativePosition] = value;
            }
        }
        #endregion

        #region Misc Methods
        /// <summary>
        /// Resets all values in this {IRouteHostStat} object to their default values.
        /// </summary>
        private void ResetStats()
        {
            if (StatDefs == null)
                throw new Exception("Stat defenitions have not been loaded.");

            IEnumerable<IHostStatDef> defs = StatDefs.IncreaseConfig();
            // Allocates before filling, because the indexer writes into slots by RelativePosition.
            _stats = new object[defs.Count()];

            foreach (IHostStatDef def in defs)
                this[def] = def.DefaultValue;
        }

        public string DumpStats()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Jit/Avg/Min/Max/Last = ");
            // Throws when StatDefs is null.
            sb.AppendFormat("{0} ms/{1}/{2}/{3}/{4}",
                this[StatDefs.Jitter],
                this[StatDefs.Average],
                this[StatDefs.Minimum],
                this[StatDefs.Maximum],
                this[StatDefs.LastLatency]);
            return sb.ToString();
        }

        /// <summary>
        /// Dumps all values of this stat to a string.
        /// </summary>
        /// <returns>string representation of this object.</returns>
        public override string ToString()
        {
            // Column order here differs from DumpStats: the last latency comes first and jitter
            // comes last.
            return string.Format("{0}: {1,5:######0} {2,5:######0} {3,5:######0} {4,5:######0} {5,3:#####0}",
                HostID,
                this[StatDefs.LastLatency],
                this[StatDefs.Average],
                this[StatDefs.Minimum],
                this[StatDefs.Maximum],
                this[StatDefs.Jitter]);
        }

        public void ClearStats()
        {
            this.ResetStats();
        }

        public object Clone()
        {
            // The copy is shallow, so it shares the _stats array with the original and changes to
            // one show in the other.
            return this.MemberwiseClone();
        }
        #endregion
    }
}
