/*
 * Stack-like pool: ToCache pushes an item and GetOne or GetOneOrCreate pop the latest one, with
 * cacheCount as the top; popped slots stay in the list and later pushes overwrite them.
 */
using System;
using System.Collections.Generic;

public class Cache <T> where T : class {
  List<T> arr = new List<T>();

  int cacheCount;
  internal int Count => cacheCount; 

  public T this[int key] {
    get => arr[key];
    set => arr[key] = value;
  }
  
  /// <summary>
  /// Returns null when the pool is empty and no factory is given.
  /// </summary>
  internal T GetOneOrCreate(Func<T> createOne = null) {
    var ret = default(T);
    if (cacheCount > 0)
      ret = arr[--cacheCount];
    else
      ret = createOne?.Invoke();
    return ret;
  }

  internal T GetOne() {
    return cacheCount <= 0 ? null : arr[--cacheCount];
  }

  internal void ToCache(T item) {
    if (cacheCount < arr.Count)
      arr[cacheCount] = item;
    else
      arr.Add(item);
    cacheCount++;
  }

  public void ResetToZero() {
    cacheCount = 0;
    arr.Clear();
  }
}
