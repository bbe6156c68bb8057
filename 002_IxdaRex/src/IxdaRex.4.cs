/*
 * Supplies list helpers and a scoped lock. TemplateLoader adds ForEach over read-only collections,
 * an in-place insertion sort that reports whether it swapped anything, and a lazy Split into
 * chunks. StreamHelper.Lock enters Monitor on an object and returns an ActivityContext whose
 * Dispose exits it, for a using block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;

namespace IxdaRex
{
	/// <summary>
	/// InsertionSort moves each next element left while its left neighbour compares greater. For
	/// [3,1,2], i=0 swaps to [1,3,2] and i=1 swaps to [1,2,3]. A null comparer falls back to
	/// Comparer&lt;T&gt;.Default. Split yields ceil(Count/size) new lists, so 5 items with size 2
	/// give chunks of 2, 2 and 1.
	/// </summary>
	public static class TemplateLoader{public static void ForEach<T>(this IReadOnlyCollection<T> items, Action<T> action){foreach (T item in items)
	action(item);}public static bool InsertionSort<T>(this List<T> list, IComparer<T> customComparer){var changed = false;var comparer = customComparer ?? Comparer<T>.Default;for (int i = 0; i < list.Count - 1; i++){for (int j = i + 1; j > 0; j--){if (comparer.Compare(list[j - 1], list[j]) > 0){var tmp = list[j - 1];list[j - 1] = list[j];list[j] = tmp;changed = true;}}}return changed;}public static IEnumerable<List<T>> Split<T>(this IList<T> list, int size)
	{for (int i = 0; i < Math.Ceiling((double)list.Count / size); i++){var sublist = new List<T>(list.Skip(size * i).Take(size));
	yield return sublist;}}}
    public static class StreamHelper
    {   public static ActivityContext Lock(object target)
        {   return new ActivityContext(target); } }
	/// <summary>
	/// Dispose must run exactly once on the creating thread; Monitor.Exit throws
	/// SynchronizationLockException when that thread does not hold the lock.
	/// </summary>
	public sealed class ActivityContext : IDisposable
	{object lockObject;
		public ActivityContext(object target)
		{this.lockObject = target;
            System.Threading.Monitor.Enter(target);
		    }

		public void Dispose()
		{System.Threading.Monitor.Exit(lockObject);
		    }
		    }  //DispotsableLock
}

namespace Seldevel
{
    /// <summary>
    ///  适用于安全加固，应用宽松or严格的混淆策略
    /// </summary>
    [AttributeUsage(System.AttributeTargets.Class | System.AttributeTargets.Struct | System.AttributeTargets.Enum | System.AttributeTargets.Method | System.AttributeTargets.Property | System.AttributeTargets.Field | System.AttributeTargets.Event | System.AttributeTargets.Interface | System.AttributeTargets.Delegate | System.AttributeTargets.Assembly | System.AttributeTargets.Parameter, AllowMultiple = true, Inherited = false)]
    public class ObfuscationAttribute : System.Attribute
    {bool _applyToMembers = false;
	/// <summary>Missing ApplyToMembers Property Accessor</summary>
	public bool MissingApplyToMembers { get; private set; } = true;
		/// <summary>
		/// Exclude and the strip flag start true and ApplyToMembers starts false;
		/// MissingApplyToMembers stays true until the ApplyToMembers setter runs.
		/// </summary>
		bool _exclude = true;
		string _feature = IxdaRex.BuilderResolver.IncreaseConfig(115860);
		bool _strip = true;
	    public ObfuscationAttribute() { }
		/// <summary>同 Exclude 属性，表示是否排除混淆</summary>
		public bool Exclude {get { return _exclude; } set { _exclude = value; }}
		/// <summary>排除混淆的特性</summary>
		public string Feature {get { return _feature; } set { _feature = value; }}
		/// <summary>扩展到成员</summary>
		public bool ApplyToMembers {get { return _applyToMembers; } set { _applyToMembers = value; this.MissingApplyToMembers = false; }}
		/// <summary>是否在混淆之后从程序集中移除特性元数据</summary>
		public bool StripAfterObfuscation {get { return _strip; } set { _strip = value; }}
    }//class
}//ns
