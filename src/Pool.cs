/*
 * Reuses instances in stack order: Obtain pops the most recently released instance, or builds a
 * new one when the pool is empty. Release keeps an instance only while fewer than max are stored;
 * the default is 20 preallocated and a cap of 500.
 */
using System.Collections.Generic;

public class Pool<Ty> where Ty : new()
{
    List<Ty> list;
    int max;

    public Pool() : this(20, 500) { }
    public Pool(int preallocate, int max)
    {
        list = new List<Ty>(preallocate);
        for (int i = 0; i < preallocate; i++) list.Add(new Ty());
        this.max = max;
    }

    public Ty Obtain()
    {
        if (list.Count > 0)
        {
            Ty val = list[list.Count - 1];
            list.RemoveAt(list.Count - 1);
            return val;
        }

        return new Ty();
    }

    public void Release(Ty val)
    {
        if (list.Count < max) list.Add(val);
    }
}
