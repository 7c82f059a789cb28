using System;
using System.Collections.Generic;

/// <summary>
/// A saved figure: the item name worn in each mode, saved as XML.
/// </summary>
[Serializable]
public class RecordAssemble
{
    public List<RecordAssembleItem> items = new List<RecordAssembleItem>();

    /// <summary>
    /// Replaces the value of a key that is already there.
    /// </summary>
    public void AddItem(string key, string val)
    {
        foreach (RecordAssembleItem item in items)
        {
            if (item.key == key)
            {
                item.val = val;
                return;
            }
        }
        items.Add(new RecordAssembleItem() { key = key, val = val });
    }

    /// <summary>
    /// Null for a missing key.
    /// </summary>
    public string GetItem(string key)
    {
        foreach (RecordAssembleItem item in items)
        {
            if (item.key == key)
            {
                return item.val;
            }
        }
        return null;
    }
}

[Serializable]
public class RecordAssembleItem
{
    public string key;
    public string val;
}
