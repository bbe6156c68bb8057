/*
 * Guards a private List<T> with a ReaderWriterLockSlim. Queries hold the read lock and can run
 * together, while members that change or may change the list hold the write lock. Read() hands out
 * a copy, but the callback overloads and GetOrAdd expose the live list or its items. Because the
 * lock forbids recursion, a callback must not call back into the same instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using Seldevel;

namespace IxdaRex
{
	/// <summary>盒子， 用于装饰其他 List 集合</summary>
		public sealed class EditorLayout<T>{
	/// <summary>被装饰的 List 对像</summary>
	protected List<T> list;
	/// <summary>
	/// With NoRecursion, a second Enter on a thread that already holds the lock throws
	/// LockRecursionException.
	/// </summary>
	private ReaderWriterLockSlim rwLock;
	public EditorLayout(){list = new List<T>();
		rwLock = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);}
	/// <summary>读取，返回当前数据的副本。 Read, 返回：当前数据副本</summary>
	public List<T> Read()
	{rwLock.EnterReadLock();
		// ToList copies inside the lock, so the caller can use the result after release; the items
		// themselves are the same references.
		try{return list.ToList();}
		finally{rwLock.ExitReadLock();}}
	/// <summary>写入。 写提供的数据进入当前列表。</summary>
	public void Write(Action<List<T>> action)
	{rwLock.EnterWriteLock();
		try{action(list);}
		finally{rwLock.ExitWriteLock();}}
	/// <summary>获得匹配条件的项，没有符合项时，将执行默认                     动作并返回结果，总之保证返回的不为空。</summary>
	/// <remarks>注意：若条件满足，返回的是对像的引用，而不是副本</remarks>
	public IEnumerable<T> GetOrAdd(Func<T, bool> predicate, Func<IEnumerable<T>> defalutInvoker)
	{rwLock.EnterWriteLock();
		// The write lock covers the lookup too, so no other writer can get between the check for
		// matches and the add. When nothing matches, defalutInvoker runs once, and its items are
		// both added and returned.
		try{var items = list.Where(predicate);
			if (!items.Any())
			{var result = defalutInvoker();
				list.AddRange(result);
			return result;}
		return items;}
		finally{rwLock.ExitWriteLock();}}
	/// <summary>只读方式对集合进行操作</summary>
	public void Read(Action< IReadOnlyCollection<T>> action)
	{rwLock.EnterReadLock();
		// AsReadOnly wraps the live list without copying, so the view is guarded only while the
		// action runs.
		try{action(list.AsReadOnly());}
		finally{rwLock.ExitReadLock();}}
	/// <summary>移除与条件匹配的项</summary>
	public void RemoveAll(Func<T, bool> match)
	{rwLock.EnterWriteLock();
		try
		{list.RemoveAll(i => match(i));}
		finally{rwLock.ExitWriteLock();}}
	/// <summary>移除指定项</summary>
	public void Remove(T item)
	{rwLock.EnterWriteLock();
		try{var result = list.Remove(item);}
		finally{rwLock.ExitWriteLock();}}
	/// <summary>查找与条件匹配项，未找到则返回 null</summary>
	public T Find(Func<T, bool> predicate)
	{rwLock.EnterReadLock();
		try{var item = list.FirstOrDefault(predicate);
			return item;}
		finally{rwLock.ExitReadLock();}}
	/// <summary>查找与条件相匹配的项</summary>
	public T FindSingle(Func<T, bool> predicate)
	{rwLock.EnterReadLock();
		// Returns default(T) when nothing matches and throws InvalidOperationException when two or
		// more items match.
		try{var items = list.SingleOrDefault(predicate);
			return items;}
		finally{rwLock.ExitReadLock();}}
	/// <summary>当最少有一项与条件匹配时，返回真，否则返回假</summary>
	public bool Any(Func<T, bool> match)
	{rwLock.EnterReadLock();
		try{var result = list.Any(match);
			return result;}
		finally{rwLock.ExitReadLock();}}
	/// <summary>向列表中添加新项</summary>
	public void Add(T item)
	{rwLock.EnterWriteLock();
		try{list.Add(item);}
		finally{rwLock.ExitWriteLock();}}
	/// <summary>找到指定的多项</summary>
	public List<T> FindAll(Func<T, bool> predicate)
	{rwLock.EnterReadLock();
		try{var items = list.Where(predicate).ToList();
			return items;}
		finally{rwLock.ExitReadLock();}}
	/// <summary>在每项上执行指定的任务</summary>
	public void ForEach(Action<T> action){
		// The action runs under the read lock, so trying to enter the write lock from it throws
		// instead of changing the list.
		rwLock.EnterReadLock();
		try
		{list.ForEach(i => action(i));}
		finally{rwLock.ExitReadLock();}}
	/// <summary>对当前集合执行排序算法。顺序发生变化则返回真，否则返回假</summary>
	public bool Sort(IComparer<T> comparer){rwLock.EnterWriteLock();
		try{return list.InsertionSort(comparer);}
		finally{rwLock.ExitWriteLock();}}
	/// <summary>选择所有项的最大值</summary>
	/// <remarks>集合为空的情况下，将返回 NaN 值</remarks>
	public float Max(Func<T, float> selector){rwLock.EnterReadLock();try
		{float result;
			// Checking Any first gives NaN for an empty list, where Enumerable.Max would throw
			// InvalidOperationException.
			if (list.Any())
			result = list.Max(selector);
			else
			result = Single.NaN;return result;}finally{rwLock.ExitReadLock();}}
}//class    //ReaderWriterLockSlim
}//namespace
