/*
 * Maps each key to a list; Add appends, creating the list on a key's first use.
 */
using System.Collections.Generic;

public class MultiValueDictionary <Key, Value> : Dictionary <Key, List<Value>>
{
  public void Add(Key key, Value value) {
    List<Value> keyRow;
    if (!TryGetValue(key, out keyRow)) {
      keyRow = new List<Value>();
      base.Add(key, keyRow);
    }
    keyRow.Add(value);
  }
}
