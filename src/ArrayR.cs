using System;
using System.Collections;
using System.Collections.Generic;

public class ArrayR<T> : IEnumerable<T>
{
    /// <summary>Which matches RemByValue removes.</summary>
    public enum Occurence
    {
        FirstOnly,
        All
    }

    private T[] data;
    private int count;
    private readonly int growStep;

    /// <summary>Empty array with room for `capacity` items, growing by `growStep` when full.</summary>
    public ArrayR(int capacity, int growStep = 16)
    {
        this.data = new T[capacity];
        this.count = 0;
        this.growStep = growStep;
    }

    /// <summary>Takes `items` as its storage (not copied), all of them counted.</summary>
    public ArrayR(T[] items, int growStep)
    {
        this.data = items;
        this.count = items.Length;
        this.growStep = growStep;
    }

    public int Count
    {
        get { return this.count; }
    }

    public T this[int index]
    {
        get
        {
            if ((uint)index >= (uint)this.count)
            {
                throw new ArgumentOutOfRangeException("index");
            }
            return this.data[index];
        }
        set
        {
            if ((uint)index >= (uint)this.count)
            {
                throw new ArgumentOutOfRangeException("index");
            }
            this.data[index] = value;
        }
    }

    /// <summary>The last item; default when empty. Setting it overwrites the last item.</summary>
    public T LastElement
    {
        get { return this.count > 0 ? this.data[this.count - 1] : default(T); }
        set { this[this.count - 1] = value; }
    }

    public void Add(T value)
    {
        this.EnsureRoom(this.count + 1);
        this.data[this.count] = value;
        this.count++;
    }

    /// <summary>Inserts `value` at `index` (0..Count), shifting later items up.</summary>
    public void Insert(T value, int index)
    {
        if (index < 0 || index > this.count)
        {
            throw new ArgumentOutOfRangeException("index");
        }
        this.EnsureRoom(this.count + 1);
        Array.Copy(this.data, index, this.data, index + 1, this.count - index);
        this.data[index] = value;
        this.count++;
    }

    /// <summary>Removes the item at `index`, keeping the order of the rest.</summary>
    public void RemAt(int index)
    {
        if ((uint)index >= (uint)this.count)
        {
            throw new ArgumentOutOfRangeException("index");
        }
        this.count--;
        Array.Copy(this.data, index + 1, this.data, index, this.count - index);
        this.data[this.count] = default(T);
    }

    /// <summary>Removes the last `num` items.</summary>
    public void RemLast(int num)
    {
        if (num < 0 || num > this.count)
        {
            throw new ArgumentOutOfRangeException("num");
        }
        Array.Clear(this.data, this.count - num, num);
        this.count -= num;
    }

    /// <summary>Removes the item at `index` by moving the last item into its slot (order not kept).</summary>
    public void ReplaceWithLast(int index)
    {
        if ((uint)index >= (uint)this.count)
        {
            throw new ArgumentOutOfRangeException("index");
        }
        this.count--;
        this.data[index] = this.data[this.count];
        this.data[this.count] = default(T);
    }

    /// <summary>Removes the first or every item equal to `value`, keeping the order of the rest.</summary>
    public void RemByValue(T value, Occurence occurence = Occurence.All)
    {
        int idx = this.FindByValue(value);
        while (idx >= 0)
        {
            this.RemAt(idx);
            if (occurence == Occurence.FirstOnly)
            {
                return;
            }
            idx = Array.IndexOf(this.data, value, idx, this.count - idx);
        }
    }

    /// <summary>Index of the first item equal to `value`, -1 if none.</summary>
    public int FindByValue(T value)
    {
        return Array.IndexOf(this.data, value, 0, this.count);
    }

    /// <summary>Index of the first item matching `match`, -1 if none. Empty (null) slots are skipped.</summary>
    public int FindByPredicate(Predicate<T> match)
    {
        for (int i = 0; i < this.count; i++)
        {
            if (this.data[i] != null && match(this.data[i]))
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>Count becomes 0; storage and its old contents are kept for reuse.</summary>
    public void ClearCount()
    {
        this.count = 0;
    }

    /// <summary>Empties the array, resetting the used slots.</summary>
    public void Clear()
    {
        this.Clear(true, false);
    }

    /// <summary>
    /// Empties the array. `resetItems` sets the used slots to default (drops references);
    /// `releaseStorage` drops the storage itself, so the next Add allocates anew.
    /// </summary>
    public void Clear(bool resetItems, bool releaseStorage)
    {
        if (releaseStorage)
        {
            this.data = new T[0];
        }
        else if (resetItems)
        {
            Array.Clear(this.data, 0, this.count);
        }
        this.count = 0;
    }

    /// <summary>
    /// The items as an array of exactly Count length: the storage itself when it has that size;
    /// otherwise the storage is shrunk to it when `shrinkStorage`, or a copy is returned.
    /// </summary>
    public T[] GetData(bool shrinkStorage = false)
    {
        if (this.data.Length == this.count)
        {
            return this.data;
        }
        T[] result = this.GetDataCopy();
        if (shrinkStorage)
        {
            this.data = result;
        }
        return result;
    }

    /// <summary>A new array holding the Count items.</summary>
    public T[] GetDataCopy()
    {
        T[] result = new T[this.count];
        Array.Copy(this.data, result, this.count);
        return result;
    }

    /// <summary>Replaces the contents with `items`, copied or taken as storage.</summary>
    public void SetData(T[] items, bool copy)
    {
        if (copy)
        {
            this.data = (T[])items.Clone();
        }
        else
        {
            this.data = items;
        }
        this.count = items.Length;
    }

    public IEnumerator<T> GetEnumerator()
    {
        for (int i = 0; i < this.count; i++)
        {
            yield return this.data[i];
        }
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return this.GetEnumerator();
    }

    private void EnsureRoom(int needed)
    {
        if (needed > this.data.Length)
        {
            int newSize = this.data.Length + this.growStep;
            if (newSize < needed)
            {
                newSize = needed;
            }
            Array.Resize(ref this.data, newSize);
        }
    }
}
