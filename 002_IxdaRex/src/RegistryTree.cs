/*
 * Defines one named statistic with a typed default value. It exposes that default untyped through
 * IHostStatDef and converts to and from StubType, carrying the name, default, ID and position
 * across. The typed accessors read and write a value through an IRouteHostStat, passing this
 * definition to its GetValue and SetValue.
 */
using Remoting;
using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Seldevel.Model;

namespace IxdaRex
{
    [DefaultMember("Item")]
	[HasSurrogateType(typeof(StubType))]
	public sealed class RegistryTree<T> : IHostStatDef
	{
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private T defaultValue;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int statDefId;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string name;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int relativePosition;

        public RegistryTree(string name, T defaultValue) {
            Name = name;
            DefaultValue = defaultValue;
        }

        public T DefaultValue {
            get {
                return defaultValue;
            }
            set {
                defaultValue = value;
            }
        }

        object IHostStatDef.DefaultValue {
            get {
                return DefaultValue;
            }
            set {
                // The cast from object throws InvalidCastException when the value is of another
                // type, and NullReferenceException when T is a value type and the value is null.
                DefaultValue = (T)value;
            }
        }

        public int StatDefID {
            get {
                return statDefId;
            }
            set {
                statDefId = value;
            }
        }

        public string Name {
            get {
                return name;
            }
            set {
                name = value;
            }
        }

        /// <summary>
        /// The type code is derived from T alone, so the setter refuses any assignment with
        /// InvalidOperationException.
        /// </summary>
        public TypeCode TypeCode {
            get {
                return LineQueue.ReplaceRegistry(typeof(T));
            }
            set {
                throw new InvalidOperationException();
            }
        }

        public int RelativePosition {
            get {
                return relativePosition;
            }
            set {
                relativePosition = value;
            }
        }

        public static implicit operator StubType(RegistryTree<T> def) {
            return new StubType(def.Name, def.DefaultValue) {
                StatDefID = def.StatDefID,
                RelativePosition = def.RelativePosition
            };
        }

        /// <summary>
        /// A null StubType default becomes default(T), and a non-null one must be a T or the cast
        /// throws. For example, with T as int, a null default yields 0.
        /// </summary>
        public static implicit operator RegistryTree<T>(StubType def) {
            return new RegistryTree<T>(def.Name, def.DefaultValue != null ? (T)def.DefaultValue : default(T)) {
                StatDefID = def.StatDefID,
                RelativePosition = def.RelativePosition
            };
        }

        /// <summary>
        /// When stats is present, the value comes from stats.GetValue with default(T) as its
        /// default, so fallback is returned only when stats is null.
        /// </summary>
        [SpecialName]
        public T get_ExitOptions(IRouteHostStat stats, T fallback = default(T)) {
            if (stats != null) {
                return stats.GetValue<T>(this, default(T));
            }
            return fallback;
        }

        /// <summary>
        /// Needs a non-null stats, which it calls directly to store value for this definition.
        /// </summary>
        [SpecialName]
        public void set_ExitOptions(IRouteHostStat stats, [Optional] T fallback, T value) {
            stats.SetValue<T>(this, value);
        }
    }
}
