/*
 * List whose Clear only rewinds the count, leaving items in place for GetOne to hand back in
 * order; RealClear empties the backing list.
 */
using System;
using System.Collections.Generic;

public class ListNotClear <T> where T : class {
  List<T> arr = new List<T>();

  int addedCount;
  internal int Count => addedCount; 

  public T this[int key] {
    get => arr[key];
    set => arr[key] = value;
  }

  internal void Add(T add) {
    if (addedCount < arr.Count)
      arr[addedCount] = add;
    else
      arr.Add(add);
    addedCount++;
  }

  /// <summary>
  /// With no spare slot and no factory, it returns null without counting.
  /// </summary>
  internal T GetOne(Func<T> createOne = null) {
    var ret = default(T);
    if (addedCount < arr.Count)
      ret = arr[addedCount];
    else if (createOne != null) {
      ret = createOne();
      arr.Add(ret);
    }
    else
      return ret;
    addedCount++;
    return ret;
  }

  internal void Clear() {
    addedCount = 0;
  }

  internal void RealClear() {
    addedCount = 0;
    arr.Clear();
  }

  /// <summary>
  /// Swaps the last live item into the gap, so order is not kept.
  /// </summary>
  public void Remove(T item) {
    for (int i = 0; i < addedCount; i++) {
      if (arr[i] == item) {
        addedCount--;
        arr[i] = arr[addedCount];
        arr[addedCount] = null;
        break;
      }
    }
  }
}
