using System;
using System.Linq;
using devDept.Meshing;

/// <summary>
/// hashtable with keys masked into power-of-2 buckets, two cells per bucket.
/// no erase possible, only reset or clear.
/// </summary>
internal sealed class CuckooTable<T0>
    where T0 : new()
{
    // internals
    uint msize;
    uint mmask;
    uint mcount; // of stored items

    /// <summary>
    /// constructor.
    /// </summary>
    public CuckooTable(uint tablesiz = 16)
    {
        Initialize(tablesiz);
    }

    // vars
    public dense1D<T0> Slots = new dense1D<T0>();

    /// <summary>
    /// marker of an unused table cell (0xffffffff)
    /// </summary>
    public static uint EmptyMarker()
    {
        return 0xffffffff;
    }

    /// <summary>
    /// returns the number of buckets, each bucket takes two table cells.
    /// </summary>
    public uint GetBucketCount()
    {
        return msize;
    }

    /// <summary>
    /// returns the number of vars currently stored, obtained by counter, not by iteration!
    /// </summary>
    public uint GetItemCount()
    {
        return mcount;
    }

    /// <summary>
    /// clear the table and re-init it with the default size
    /// </summary>
    public void Reset()
    {
        Initialize(16);
    }

    /// <summary>
    /// clear the table, releasing its memory, then re-init with the default size
    /// </summary>
    public void ClearHard()
    {
        Slots.clear_hard();
        Reset();
    }

    /// <summary>
    /// clear the table, and init with new size
    /// </summary>
    public bool Initialize(uint siz)
    {
        // Asks for twice siz as the bucket count, so the default of 16 gives 32 buckets and 64
        // cells.
        return Allocate(siz, 2 * siz);
    }

    /// <summary>
    /// clear the table, and (re-init) with new parameters, allowing to preallocate room
    /// </summary>
    public bool Allocate(uint siz, uint maxcap)
    {
        // clear it        
        Slots.clear();
        // Fields are zeroed before reserving, so a failed reserve leaves an empty table with no
        // buckets and a zero mask.
        msize = mcount = mmask = 0;

        if (maxcap == 0)
        {
            maxcap = 1;
        }
        // Rounding up to a power of two lets key & mmask pick a bucket; e.g. maxcap 12 becomes 16
        // buckets with mask 15. A zero maxcap was raised to 1 above so the rounding starts from a
        // valid value.
        maxcap = DynamicAlgorithms.NextPowerOfTwo(maxcap);

        // enforce some margin
        uint maxcapexpected = System.Math.Max(maxcap, siz);

        // two cells per bucket
        uint maxcapcookedexpected = 2 * maxcapexpected;

        // reserve room,  the table stores keys and values, both at the same array (i.e. twice as much)
        bool b = Slots.reserve(maxcapcookedexpected, 1);

        if (b)
        {
            msize = maxcap; // msize is the number of buckets
            mmask = maxcap - 1; // mask is maxcap - 1

            // reset it
            Slots.reinit(2 * msize, (dynamic)CuckooTable<T0>.EmptyMarker());
        }
        return b;
    }

    /// <summary>
    /// fast clear table, keeping its size.
    /// </summary>
    public void Clear()
    {
        mcount = 0;
        Slots.clear();
        Slots.reinit(2 * msize, (dynamic)CuckooTable<T0>.EmptyMarker());
    }

    /// <summary>
    /// insert value into the bucket of key, no rehashing is made.
    /// returns true on insertion.
    /// </summary>
    public bool insert(ulong key, uint value)
    {
        uint modulo = mmask;
        // Each bucket owns two adjacent cells, so the bucket index is doubled; e.g. key 37 with
        // mask 15 gives bucket 5 at cell 10.
        uint hashval = 2 * (uint)(key & modulo);
        uint itbase = Slots.begin() + hashval;

        bool retcode = true;

        dynamic cell = Slots.getAt(itbase);

        if (cell == CuckooTable<T0>.EmptyMarker())
        {
            Slots.insert(itbase, (dynamic)value);
        }
        else
        {
            // An occupied first cell makes the table grow by one pair at the end; the chain shift
            // below then moves cells to make room after the bucket.
            retcode = Slots.push_back((dynamic)value, (dynamic)CuckooTable<T0>.EmptyMarker());
            if (retcode)
            {
                ShiftBack(Slots.begin() + hashval, Slots, Slots.end() - 2);
            }
        }

        // The counter only grows on a successful store, and since single entries are never
        // removed, it falls only through Clear or a re-init.
        if (retcode)
            ++mcount;

        return retcode;
    }

    /// <summary>
    /// returns a cursor on the bucket of key, and the end marker,
    /// which are identical if both cells of the bucket are unused.
    /// </summary>
    public Tuple<Cursor, Cursor> GetBucketCursors(uint key)
    {
        // containers
        uint it = Slots.begin() + 2 * (key & mmask);

        dynamic firstcell = Slots.getAt(it);
        dynamic secondcell = Slots.getAt(it + 1);

        uint first = it;

        // points at end directly if the bucket is empty

        if (firstcell == CuckooTable<T0>.EmptyMarker() && secondcell == CuckooTable<T0>.EmptyMarker())
        {
            first = Slots.end();
        }

        uint last = Slots.end();

        return new Tuple<Cursor, Cursor>(new Cursor(first, Slots), new Cursor(last, Slots));
    }

    /// <summary>
    /// walks the chain starting at it until an unused cell, then moves the cells up to itlast.
    /// </summary>
    public void ShiftBack(uint it, dense1D<T0> table, uint itlast)
    {
        dynamic value = table.getAt(it + 1);

        // The second cell of each pair holds the step to the next linked pair; an empty marker
        // there ends the chain.
        while (value != CuckooTable<T0>.EmptyMarker())
        {
            dynamic step = table.getAt(it + 1);
            it = it + step;

            value = table.getAt(it + 1);
        }

        // Everything from the chain's last link up to itlast is moved, so itlast has to be the
        // start of the pair just appended.
        dynamic len = itlast - it;
        table.insert(it + 1, len);
    }

    /// <summary>
    /// position inside the table cells.
    /// </summary>
    internal sealed class Cursor
    {
        private uint offset;
        private dense1D<T0> table;

        public Cursor()
        {
            offset = 0;
        }

        public Cursor(uint offset, dense1D<T0> table)
        {
            this.offset = offset;
            this.table = table;
        }

        public Cursor(Cursor other)
        {
            offset = other.GetIndex();
            table = other.table;
        }

        /// <summary>
        /// moves to the next linked cell, or to the end if there is none.
        /// </summary>
        public uint Advance()
        {
            dynamic value = table.getAt(offset + 1);

            // Linked cells are reached by adding the stored step to the offset; without a link the
            // cursor jumps to the end, matching the end cursor from GetBucketCursors.
            offset = value != EmptyMarker() ? offset + value : table.end();
            return offset;
        }

        /// <summary>
        /// returns a copy advanced n times.
        /// </summary>
        public Cursor Advanced(uint n)
        {
            Cursor copy = new Cursor(this);
            while (n-- != 0)
            {
                copy.Advance();
            }
            return copy;
        }

        public uint GetOffset()
        {
            return offset;
        }

        /// <summary>
        /// Same value as GetOffset; the copy constructor reads the position through this.
        /// </summary>
        public uint GetIndex()
        {
            return offset;
        }

        /// <summary>
        /// Compares offsets only, not which table each cursor walks.
        /// </summary>
        public bool IsAt(Cursor other)
        {
            return offset == other.offset;
        }

        public bool IsBefore(Cursor other)
        {
            return offset < other.offset;
        }

        public bool IsAfter(Cursor other)
        {
            return offset > other.offset;
        }
    }
}
