/*
 * Base class for enumeration-like types: a subclass exposes its members as public static fields of
 * its own type, each with an int Value and a DisplayName. The static lookups find members by
 * reflecting over those fields, and equality, hashing and ordering all go by Value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Numerics;
using System.Security.Cryptography;

namespace Seldevel.Utils
{
	public abstract class Enumeration : IComparable
	{
		private readonly int _value;
		private readonly string _displayName;

		protected Enumeration()
		{

		}

		protected Enumeration(int value, string displayName)
		{
			_value = value;
			_displayName = displayName;
		}

		public int Value
		{
			get { return _value; }
		}

		public string DisplayName
		{
			get { return _displayName; }
		}

		public override string ToString()
		{
			return DisplayName;
		}


		public static IEnumerable<T> GetAll<T>() where T : Enumeration
		{
			// DeclaredOnly leaves out fields inherited from base classes, and Cast<T> throws if a
			// public static field holds a value of another type.
			var fields = typeof (T).GetTypeInfo().GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly);

			return fields.Select(f => f.GetValue(null)).Cast<T>();
		}

		public static IEnumerable<Enumeration> GetAll(Type type)
		{
			var fields = type.GetTypeInfo().GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly);

			foreach (var info in fields)
			{
				// Needs a public parameterless constructor on type; the instance is only passed to
				// GetValue, which ignores it for static fields.
				var instance = Activator.CreateInstance(type);

				var locatedValue = (Enumeration)info.GetValue(instance);

				yield return locatedValue;
			}
		}

		public override bool Equals(object obj)
		{
			var otherValue = obj as Enumeration;

			if (otherValue == null)
				return false;

			// Members of different subclasses with the same Value are not equal; GetHashCode uses
			// Value alone, which stays consistent with this.
			var typeMatches = GetType().Equals(obj.GetType());
			var valueMatches = _value.Equals(otherValue.Value);
            
			return typeMatches && valueMatches;
		}

		public override int GetHashCode()
		{
			return _value.GetHashCode();
		}

		public static int AbsoluteDifference(Enumeration firstValue, Enumeration secondValue)
		{
			// For members with values 7 and 3 this returns 4 in either order.
			var absoluteDifference = Math.Abs(firstValue.Value - secondValue.Value);
			return absoluteDifference;
		}

		public static T FromValue<T>(int value) where T : Enumeration
		{
			var matchingItem = parse<T, int>(value, "value", item => item.Value == value);
			return matchingItem;
		}

		public static T FromDisplayName<T>(string displayName) where T : Enumeration
		{
			var matchingItem = parse<T, string>(displayName, "display name", item => item.DisplayName == displayName);
			return matchingItem;
		}

		private static T parse<T, K>(K value, string description, Func<T, bool> predicate) where T : Enumeration
		{
			// Takes the first matching field in the order GetFields returns, so duplicate values
			// or names resolve to one member. Display names are compared with ==, which is ordinal
			// and case-sensitive.
			var matchingItem = GetAll<T>().FirstOrDefault(predicate);

			if (matchingItem == null)
			{
				var message = string.Format("'{0}' is not a valid {1} in {2}", value, description, typeof(T));
				throw new Exception(message);
			}
			return matchingItem;
		}

		private static T parseWithDefault<T, K>(K value, string description, Func<T, bool> predicate) where T : Enumeration
		{
			var matchingItem = GetAll<T>().FirstOrDefault(predicate);

			if (matchingItem == null)
			{
				// With no match the first member is returned; a type with no public static fields
				// makes First throw InvalidOperationException.
				matchingItem = GetAll<T>().First();
			}
			return matchingItem;
		}

		public virtual int CompareTo(object other)
		{
			// Casting throws for a non-Enumeration argument, and a null argument fails when Value
			// is read.
			return Value.CompareTo(((Enumeration) other).Value);
		}

		public static T FromValueOrFirst<T>(int value) where T : Enumeration
		{
			var matchingItem = parseWithDefault<T, int>(value, "value", item => item.Value == value);
			return matchingItem;
		}

		public static T FromDisplayNameOrFirst<T>(string displayName) where T : Enumeration
		{
			var matchingItem = parseWithDefault<T, string>(displayName, "display name", item => item.DisplayName == displayName);
			return matchingItem;
		}
	}
}
