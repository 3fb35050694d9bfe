/*
 * Dictionary with lookup helpers: Get returns the type's default (null, 0) for a missing key
 * instead of throwing, Put adds or overwrites, and the list methods copy the current keys or
 * values.
 */
using System.Collections;
using System.Collections.Generic;

public class HashMap<TKey, TValue> : Dictionary<TKey, TValue>
{
    public TValue Get(TKey key)
    {
        if (ContainsKey(key))
        {
            return this[key];
        }
        return default(TValue);
    }

    public void Put(TKey key, TValue value)
    {
        this[key] = value;
    }

    public ArrayList GetKeyList()
    {
        return new ArrayList(Keys);
    }

    public ArrayList GetValueList()
    {
        return new ArrayList(Values);
    }
}
