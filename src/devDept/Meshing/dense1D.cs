/*
 * Provides vector and column-major matrix views over a shared `vector_num` store. `dense1D` sees a
 * window of `n` elements starting at slot `m0`. `dense2D` reads that window as an `m` x `n` matrix
 * whose columns start `lead` slots apart, and `segment_type` walks it one column at a time.
 * Constructors, `shallow_copy` and `CopyFrom` share the store, so writes through one view show in
 * every view over it. `copy` and `AssignFrom` resize the target and copy the elements over.
 * Positions returned by `begin`, `end`, `data` and `data_col` are absolute slots in the store: the
 * indexer takes them as they are, while `getAt` and `insert` add `m0` first.
 */
using System;
using System.Runtime.InteropServices;
namespace devDept.Meshing
{
  /// <summary>
  /// A window of `n` elements starting at slot `m0` of the store `rep`; several instances may point
  /// at the same `rep`.
  /// </summary>
  public class dense1D<T> where T:new()
  {
    /// <summary>
    /// Slot in `rep` of this view's element 0; `n` below is the number of elements in the view.
    /// </summary>
    uint m0;
    uint n;
    vector_num<T> rep = new vector_num<T>();
    public dense1D(dense1D<T> x)
    {
      rep = (x.rep); m0 = (x.m0); n = (x.n);
    }
    /// <summary>
    /// Offsets add up: for `x.m0` = 4 and `start` = 3 the new view begins at slot 7; `size` is not
    /// checked against `x`'s length.
    /// </summary>
    public dense1D(dense1D<T> x,uint start,uint size)
    {
      rep = (x.rep); n = (size); m0 = (x.m0) + (start);
    }
    public dense1D()
    {
      rep = (new vector_num<T>());
      n = 0; m0 = 0;
    }
    /// <summary>
    /// The length is clamped to what `vector_num` actually reports, so callers learn of a short
    /// allocation through `GetRowCount` or `empty`.
    /// </summary>
    public dense1D(uint n)
    {
      rep = (new vector_num<T>(n)); m0 = 0; this.n = n;
      if (rep.size(  ) < n) { this.n=rep.size(  ); }
    }
    public dense1D(uint n,T v)
    {
      rep = (new vector_num<T>(n,v)); m0 = 0; this.n = n; if (rep.size(  ) < n) { this.n=rep.size(  ); }
    }
    /// <summary>
    /// `pos` is relative to the view and is moved into store coordinates by adding `m0`.
    /// </summary>
    public void insert(uint pos,T data)
    {
      rep.insert((pos) + (m0),data);
    }
    public uint data()
    {
      return(m0);
    }
    public uint cdata()
    {
      return(data(  ));
    }
    /// <summary>
    /// Returns an absolute slot, not an element: with `m0` = 7 and `n` = 3, `begin` is 7 and `end`
    /// is 10, one past the last element.
    /// </summary>
    public uint begin()
    {
      return(m0);
    }
    public uint cbegin()
    {
      return(begin(  ));
    }
    public uint end()
    {
      return (m0) + (n);
    }
    public uint cend()
    {
      return(end(  ));
    }
    /// <summary>
    /// Assigns v to each of the view's own elements, storage slots m0 to m0+GetRowCount()-1.
    /// </summary>
    public T CopyFrom(T v)
    {
      for (uint i  = 0; i < GetRowCount(  ); ++i) { rep.assign((i) + (m0),v); }
      return (v);
    }
    public dense1D<T> CopyFrom(dense1D<T> x)
    {
      shallow_copy(x); return (this);
    }
    public void shallow_copy(dense1D<T> x)
    {
      rep = (x.rep); m0 = (x.m0); n = (x.n);
    }
    /// <summary>
    /// Returns at once on self-assignment. Otherwise it empties this view, resizes it to `x`'s
    /// length and inserts `x`'s elements one by one; `ok` is false, and nothing is inserted, when
    /// the resize cannot reach that length.
    /// </summary>
    public bool copy(dense1D<T> x)
    {
      bool  ok=true;
      if (this == x) { return (ok); }
      // When both views share one store, this view first takes `x`'s offset and length.
      if (rep == x.rep) { shallow_copy(x); }
      clear(  );
      if (!(x.empty(  )))
      {
        ok = resize(x.GetRowCount(  ));
        if (ok) { for (uint i  = 0; i < x.GetRowCount(  ); ++i) { insert(i,x.getAt(i)); } }
      }
      return (ok);
    }
    /// <summary>
    /// Copies into a fresh instance with its own new store and adopts it only on success; on
    /// failure this view is unchanged.
    /// </summary>
    public bool reallocate()
    {
      dense1D<T> aux = new dense1D<T>();
      bool  ok=(aux.copy(this));
      if (ok) { shallow_copy(aux); }
      return (ok);
    }
    /// <summary>
    /// True when both views use the same store object and have the same length; offsets and element
    /// values are not compared.
    /// </summary>
    public bool equals(dense1D<T>  @this,dense1D<T> x)
    {
      return (@this.rep == x.rep) && (@this.GetRowCount(  ) == x.GetRowCount(  ));
    }
    public bool is_valid(uint i)
    {
      return i < n;
    }
    /// <summary>
    /// `i` is relative and `m0` is added, unlike the indexer, which takes absolute slots; `front`
    /// and `back` pass `begin()` and `end()-1` to the indexer for that reason.
    /// </summary>
    public T getAt(uint i)
    {
      return rep[(m0) + (i)];
    }
    public T front()
    {
      return this[begin(  )];
    }
    public T frontref()
    {
      dynamic first = begin(  );
      return first;
    }
    public T back()
    {
      return this[(end(  )) - 1];
    }
    public T backref()
    {
      dynamic last = (end(  )) - 1;
      return last;
    }
    public uint entries()
    {
      return(n);
    }
    public uint GetRowCount()
    {
      return(n);
    }
    /// <summary>
    /// Byte size of the view's elements: `n` times the marshalled size of `T`.
    /// </summary>
    public uint size_of()
    {
      int size=Marshal.SizeOf(typeof(T));
      return (n) * (Convert.ToUInt32(size));
    }
    public uint dim()
    {
      return(n);
    }
    public uint ld()
    {
      return(n);
    }
    public bool empty()
    {
      return GetRowCount(  ) == 0;
    }
    public uint capacity()
    {
      return(rep.capacity(  ));
    }
    /// <summary>
    /// Writes to the slot just past the view, `m0+n`, and grows `n` only if `rep.assign` reports
    /// success; the multi-value overloads grow `n` by 2, 3 or 4 in the same way.
    /// </summary>
    public bool push_back(T v)
    {
      bool  ok=rep.assign((m0) + (n),v);
      if (ok) { ++n; }
      return(ok);
    }
    public bool push_back(T v0,T v1)
    {
      bool  ok=rep.assign((m0) + (n),v0,v1);
      if (ok) { n += 2; }
      return(ok);
    }
    public bool push_back(T v0,T v1,T v2)
    {
      bool  ok=rep.assign((m0) + (n),v0,v1,v2);
      if (ok) { n += 3; }
      return(ok);
    }
    public bool push_back(T v0,T v1,T v2,T v3)
    {
      bool  ok=rep.assign((m0) + (n),v0,v1,v2,v3);
      if (ok) { n += 4; }
      return(ok);
    }
    /// <summary>
    /// Reserves with growth rate 2, then resizes and fills the new tail with `v`; the result is
    /// that of `reserve`, not of `resize`.
    /// </summary>
    public bool push_back_n(T v,uint n)
    {
      bool  ok=reserve((GetRowCount(  )) + (n),2);
      if (ok) { resize((GetRowCount(  )) + (n),v); }
      return(ok);
    }
    /// <summary>
    /// When `isHardCopy` is false, no elements are copied: the view takes `V`'s store and its
    /// length grows by one.
    /// </summary>
    public bool push_back(dense1D<T> V,bool isHardCopy = true)
    {
      if(isHardCopy) {return VectorMath.push_back<T>(V,this); }
      else
      {
        rep  = V.rep;
        n++;
        return true;
      }
    }
    public void pop_back()
    {
      if (n > 0) { --n; }
    }
    /// <summary>
    /// Saturates at zero: popping 8 from a view of 5 leaves length 0.
    /// </summary>
    public void pop_back(uint n)
    {
      if ((this.n) > n) { (this.n) -= n; } else { this.n = 0; }
    }
    /// <summary>
    /// The request passed to `rep` includes the offset, `m0+n`, and the current length; the result
    /// is true once capacity is at least `n`.
    /// </summary>
    public bool reserve(uint n,uint growth_rate=1)
    {
      if (n > capacity(  ))
      {
        rep.reserve((m0) + (n),(m0) + (this.n),growth_rate);
      }
      return (capacity(  ) >= n);
    }
    /// <summary>
    /// Only the length changes, growing storage first if needed. The length is clamped to capacity
    /// and false is returned when clamped: a capacity of 8 and a request of 10 give `n` = 8.
    /// </summary>
    public bool resize(uint n)
    {
      if (n > capacity(  )) { reserve(n,1); }
      this.n = Math.Min(n,Convert.ToUInt32(capacity(  )));
      return (this.n) == n;
    }
    /// <summary>
    /// Fills only the newly added elements, starting at absolute slot `begin()+n0`; shrinking or a
    /// failed resize writes nothing.
    /// </summary>
    public bool resize(uint n,T v)
    {
      uint n0 = GetRowCount(  );
      bool  ret=resize(n);
      dynamic data=(begin(  ));
      if (ret && (n > n0)) { VectorMath2.FillDenseRange(v,data + n0,this,n - n0); }
      return(ret);
    }
    /// <summary>
    /// Keeps the store and the offset; only the length goes to zero.
    /// </summary>
    public void clear()
    {
      n = 0;
    }
    /// <summary>
    /// Re-initialises the view to n copies of v in place: the length is set to n and every element
    /// is overwritten, so no earlier value is kept.
    /// </summary>
    public void reinit(uint n,T v)
    {
      clear(  ); resize(n); CopyFrom(v);
    }
    /// <summary>
    /// Drops the shared store by adopting a fresh empty view, so `m0` and `n` both become 0.
    /// </summary>
    public void clear_hard()
    {
        shallow_copy(new dense1D<T>());
    }
    /// <summary>
    /// Indexes `rep` by absolute slot; `m0` is not added.
    /// </summary>
    public T this[uint i]
    {
      get
            { return rep[i]; }
      set
            { rep[i] = value; }
    }
    public dense1D<T> sub_vector(uint start,uint size)
    {
      return new dense1D<T>(this,start,size);
    }
    /// <summary>
    /// Tests `x`'s absolute range [cbegin, cend) against this view's store.
    /// </summary>
    public bool reserved_overlaps(dense1D<T> x)
    {
      return rep.overlaps(x.cbegin(  ),x.cend(  ));
    }
    /// <summary>
    /// Tests whether appending past this view, from slot `m0+n`, would run into `x`'s elements.
    /// </summary>
    public bool push_back_overlaps(dense1D<T> x)
    {
      return rep.overlaps((m0) + (n),x.cbegin(  ),x.GetRowCount(  ));
    }
    /// <summary>
    /// `start` is an absolute slot in `rep`, not relative to the view.
    /// </summary>
    public void sort(uint start,uint count)
    {
      rep.sort(start,count);
    }
    public void sort(uint start,uint count,object container)
    {
      rep.sort(start,count,(dynamic)container);
    }
    protected vector_num<T> Representation()
    {
      return(rep);
    }
    public uint shift()
    {
      return(m0);
    }
    /// <summary>
    /// Deep assignment that goes through `copy`.
    /// </summary>
    internal bool AssignFrom(dense1D<T> x)
    {
      dense1D<T> @this = this; return @this.copy(x);
    }
  }
}
namespace devDept.Meshing
{
  /// <summary>
  /// Column-major matrix in which element (i,j) is at `i + j*lead`. The base class's `n` still
  /// counts elements, and the field `n` declared here hides it and counts columns.
  /// </summary>
  public class dense2D<T>: dense1D<T> where T:new()
  {
    uint m;
    uint n;
    /// <summary>
    /// Distance between column starts. For a contiguous 3x2 matrix `lead` is 3, so (1,1) is at 1+3
    /// = 4.
    /// </summary>
    uint lead;
    public dense2D()
    {
      m = 0; n = 0; lead = 0;
    }
    /// <summary>
    /// If the base allocation is empty, all dimensions are zeroed so that the shape agrees with the
    /// storage.
    /// </summary>
    public dense2D(uint m,uint n) : base(m * n) 
    {
      this.m = m; this.n = n; lead = m;
      if(base.empty(  )) { this.m = this.n = lead = 0; }
    }
    public dense2D(uint m,uint n,T x) : base(((m) * (n)),x)
    {
      this.m = m; this.n = n; lead = m;
      if(base.empty(  )) { this.m = this.n = lead = 0; }
    }
    public dense2D(dense2D<T> M) : base((dense1D<T>)M)
    {
      this.m = M.m; this.n = M.n; this.lead = M.lead;
    }
    /// <summary>
    /// Wraps the vector as a single column, with rows and leading dimension both equal to its
    /// length.
    /// </summary>
    public dense2D(dense1D<T> V0) : base(V0)
    {
      this.m = V0.GetRowCount(  ); this.n = 1; this.lead = V0.GetRowCount(  );
      if (base.empty(  )) { n = 0; }
    }
    /// <summary>
    /// The view starts at `m0 + n0*lead` and spans `m + (n-1)*lead` slots, which ends at the last
    /// column's last row. With parent `lead` 5 and a 2x3 block at (1,2), the view starts at 11 and
    /// spans 12 slots.
    /// </summary>
    public dense2D(dense2D<T> M,uint m0,uint n0,uint m,uint n) : base((dense1D<T>)M,(m0) + ((n0) * (M.lead)),(m) * (n) > 0?((m) + (((n) - 1) * (M.lead))):(0))
    {
      this.m = m; this.n = n; lead = M.lead;
      if(base.empty(  )) { this.m = this.n = lead = 0; }
    }
    public dense2D(uint m,uint n,uint ld,T data) : base((ld) * (n),data)
    {
      this.m = m; this.n = n; this.lead = ld;
      if(base.empty(  )) { this.m = this.n = lead = 0; }
    }
    public dense2D<T> CopyFrom(dense2D<T> x)
    {
      shallow_copy(x); return (this);
    }
    public void shallow_copy(dense2D<T> x)
    {
      m = x.m; n = x.n; lead = x.lead;
      base.shallow_copy(x);
    }
    /// <summary>
    /// Resizes to `x`'s shape, then copies the entries through `MatrixKernels`.
    /// </summary>
    public bool copy(dense2D<T> x)
    {
      bool  ok=true;
      if (this == x) { return (ok); }
      if (Representation(  ) == x.Representation(  )) { shallow_copy(x); }
      clear(  );
      ok = resize(x.rows(  ),x.cols(  ));
      if(ok) {  MatrixKernels.CopyAllEntries<T>(x,this); }
      return (ok);
    }
    public bool equals(dense2D<T>  @this,dense2D<T> x)
    {
      // Adds matching rows, columns and leading dimension to the base's same-store and same-length
      // test.
      return (base.equals(@this,x)) && (@this.m == x.m) && (@this.n == x.n) && (@this.lead == x.lead);
    }
    public bool is_valid_col(uint j)
    {
      return j < n;
    }
    public uint segments()
    {
      return(n);
    }
    public segment_type seg_begin()
    {
      return new segment_type(this,0);
    }
    public segment_type cseg_begin()
    {
      return new segment_type(this,0);
    }
    public segment_type seg_end()
    {
      return new segment_type(this,cols(  ));
    }
    public segment_type cseg_end()
    {
      return new segment_type(this,cols(  ));
    }
    public segment_type seg(uint j)
    {
      return new segment_type(this,j);
    }
    public segment_type cseg(uint j)
    {
      return new segment_type(this,j);
    }
    /// <summary>
    /// Absolute slot of the first entry of column `j`.
    /// </summary>
    public uint data_col(uint j)
    {
      return (begin(  )) + ((j) * (lead));
    }
    public uint cdata_col(uint j)
    {
      return (cbegin(  )) + ((j) * (lead));
    }
    public uint row_cend(uint i)
    {
      // The end position is begin + i + cols*lead, one stride past the last column.
      return ((cbegin(  )) + (i)) + ((cols(  )) * (lead));
    }
    /// <summary>
    /// Passes `i + j*lead` to the absolute indexer without adding the view's offset;
    /// `functorMethod` passes the same value to the base `getAt`, which does add `m0`.
    /// </summary>
    public T getAt(uint i,uint j)
    {
      return this[(i) + ((j) * (lead))];
    }
    public T functorMethod( uint i,uint j)
    {
      return getAt(( i) + (( j) * (lead)));
    }
    /// <summary>
    /// Goes through `insert`, so the view's offset is added.
    /// </summary>
    public void insertAt(uint i,uint j,T val)
    {
      insert((i) + ((j) * (lead)),val);
    }
    public uint first_index()
    {
      return 0;
    }
    public uint past_index()
    {
      return(n);
    }
    public uint rows()
    {
      return(m);
    }
    public uint cols()
    {
      return(n);
    }
    public uint ld()
    {
      return(lead);
    }
    public uint entries()
    {
      return (m) * (n);
    }
    public uint segments_entries()
    {
      return (m) * (n);
    }
    public uint dim()
    {
      // Returns the smaller of the row and column counts.
      if (m < n) { return(m); } else { return(n); }
    }
    public bool empty()
    {
      return (n) * (m) == 0;
    }
    /// <summary>
    /// Whole columns the storage can hold: a capacity of 20 with `lead` 6 gives 3; with `lead` 0
    /// the raw capacity is returned.
    /// </summary>
    public uint cols_capacity()
    {
      uint __capacity=capacity(  );
      if (lead > 0) { return (__capacity) / (lead); } else { return(__capacity); }
    }
    public bool push_back(dense2D<T> M)
    {
      return MatrixKernels.push_back<T>(M,this);
    }
    /// <summary>
    /// Shallow append: the base takes `M`'s store and its element count grows by one, then `assign`
    /// copies `M`'s shape.
    /// </summary>
    public void push_back(dense2D<T> M,bool isHardCopy = false)
    {
      base.push_back((dense1D<T>)M,isHardCopy);
      this.assign(M);
    }
    public bool __push_back(vector_fixed<T> A,uint tag=1)
    {
      return MatrixAlgorithms.push_back<T,T>(A,this);
    }
    /// <summary>
    /// Removing one column lowers the column count by 1 and the element count by `lead`.
    /// </summary>
    public void pop_back()
    {
      if(n > 0) { --n; base.pop_back(lead); }
    }
    /// <summary>
    /// The count is clamped to the columns present: popping 6 of 4 columns removes 4 columns and
    /// `4*lead` elements.
    /// </summary>
    public void pop_back(uint n)
    {
      n = Math.Min(n,this.n); (this.n) -= n; base.pop_back((lead) * (n));
    }
    public bool reserve(uint m,uint n,uint growth_rate=1)
    {
      uint this_rows=rows(  );
      uint this_cols=cols(  );
      // Fast path for appending columns to a matrix whose rows equal `lead`: it reserves `m*n`
      // elements with the growth rate.
      if ((m == this_rows) && (m == lead) && (n > this_cols) && (growth_rate > 1))
                 { return base.reserve((m) * (n),growth_rate); }
      // Already large enough, or grows the matrix to `m` x `n` and then shrinks it back to its old
      // shape, so capacity grows while the shape stays the same.
      return ((m <= this_rows) && (n <= this_cols)) || (resize(m,n) && resize(this_rows,this_cols));
    }
    public bool resize(uint m,uint n)
    {
      // If either dimension is zero, both become zero.
      if (((m) * (n)) == 0) { m = n = 0; }
      // An empty matrix takes the new row count as its leading dimension; a non-empty one keeps
      // its `lead`.
      uint new_ld = (empty(  )) ? m : lead;
      // In place when the rows fit within the stride and the storage holds `new_ld*n` slots: with
      // `lead` 4 and capacity 20, a resize to 3x5 stays in place with `lead` 4.
      if (m <= new_ld && ((new_ld) * (n)) <= capacity(  ))
      {
        resize((new_ld) * (n));
        this.m = m; this.n = n; lead = (m != 0) ? new_ld : 0;
        return true;
      }
      else
      {
        dense2D<T> tmp=new dense2D<T>(m,n);
        // Despite the names, `tmp_col` follows this matrix's columns, stepping by `lead`, and
        // `this_col` follows `tmp`'s, stepping by `m`.
        uint tmp_col=data(  );
        uint this_col=tmp.data(  );
        uint er=Math.Min(this.m,m);
        uint ec=Math.Min(this.n,n);
        if ((tmp.rows(  ) == m) && (tmp.cols(  ) == n))
        {
          // When the source stride equals the overlapping row count and the new row count does
          // too, the overlap is one contiguous run of `er*ec` elements.
          if ((lead == er) && (m == er))
          {
            VectorMath.CopyDense1D<T>(this,tmp,er * ec);
          }
          else
          {
            for (uint j=0; j < ec; ++(j),tmp_col+=lead,this_col+=m) { VectorMath.CopyDense2DRange<T>(tmp_col,this,this_col,tmp,er); }
          }
          // Adopts `tmp`'s store and shape without copying.
          CopyFrom(tmp);
        }
        return true;
      }
    }
    /// <summary>
    /// Fills with `v` only the entries that are new after the resize. Growing 2x2 to 3x3 fills row
    /// 2 of columns 0 and 1, then the whole of column 2.
    /// </summary>
    public bool resize(uint m,uint n,T v)
    {
      uint old_m=rows(  ),cur_i=old_m;
                               uint old_n=cols(  ),j,cur_j;
      bool  ok=resize(m,n);
      if (ok && !(empty(  )))
      {
        if (m > old_m)
        {
          cur_i = begin(  ) + old_m;
          for (cur_j  = 0; cur_j < old_n; ++(cur_j),cur_i+=lead) { VectorMath2.FillDenseRange<T,T>(v,cur_i,this,m - old_m); }
        }
        if (n > old_n)
        {
          cur_i = (begin(  )) + ((old_n) * (lead));
          
        // When `lead` equals `m`, the new columns are contiguous, so a single fill of
        // `m*(n-old_n)` elements covers them.
        if (lead == m)
        {
          VectorMath2.FillDenseRange<T,T>(v,cur_i,this,(m) * ((n) - (old_n)));
        }
        else
        {
          for (j  = old_n; j < n; ++(j),cur_i+=lead) { VectorMath2.FillDenseRange<T,T>(v,cur_i,this,m); }
        }
        
        }
      }
      return(ok);
    }
    public void clear()
    {
      // The base clear only zeroes the element count, so the shape fields are reset here as well.
      base.clear(  );
      m = n = lead = 0;
    }
    public void clear_hard()
    {
      shallow_copy(new dense2D<T>());
    }
    public dense2D<T> sub_matrix(uint m0,uint n0,uint m,uint n)
    {
      return new dense2D<T>(this,m0,n0,m,n);
    }
    /// <summary>
    /// A vector view sharing this matrix's store, offset and element count.
    /// </summary>
    public dense1D<T> as_vector()
    {
      return new dense1D<T>((dense1D<T>)this);
    }
    public bool is_unit_diagonal()
    {
      return false;
    }
    public bool has_contiguous_storage()
    {
      // True when there is no gap between columns.
      return lead == m;
    }
    public bool reserved_overlaps(dense2D<T> x)
    {
      return base.reserved_overlaps(x);
    }
    public void assign(dense2D<T> obj)
    {
      m = obj.m; n = obj.n; lead = obj.lead;
    }
    internal bool IsValidColumn(uint j)
    {
      dense2D<T> @this = this; return @this.is_valid_col(j);
    }
    internal bool AssignFrom(dense2D<T> x)
    {
      dense2D<T> @this = this; return @this.copy(x);
    }
    /// <summary>
    /// A cursor over one column: `datao` is the absolute slot of the column's start, advanced by
    /// `ld` per step, and `index_m` is the column number.
    /// </summary>
    public class segment_type
    {
      dense2D<T> A;
      uint datao;
      uint index_m;
      uint m;
      uint ld;
      uint n;
      public segment_type()
      {
        datao = 0; index_m = 0; m = 0; ld = 0; n = 0;
      }
      public segment_type(dense2D<T> A,uint j)
      {
        // Copies `A`'s rows, stride and column count at construction, so a later resize of `A` is
        // not seen by this segment.
        this.A = A; datao = A.data(  ) + (j) * (A.ld(  )); index_m = j; m = A.rows(  ); ld = A.ld(  ); n = A.cols(  );
      }
      public uint index()
      {
        return(index_m);
      }
      public uint index_begin()
      {
        return 0;
      }
      public void next()
      {
        datao += ld; ++index_m;
      }
      public void next(uint s)
      {
        datao += (s) * (ld); index_m += s;
      }
      public T data()
      {
        return A.getAt(datao);
      }
      public T cdata()
      {
        return A.getAt(datao);
      }
      public uint begin()
      {
        return(datao);
      }
      public uint cbegin()
      {
        return(datao);
      }
      public uint end()
      {
        return (datao) + (m);
      }
      public uint cend()
      {
        return (datao) + (m);
      }
      public uint size()
      {
        return(m);
      }
      public bool empty()
      {
        return m == 0;
      }
      public T front()
      {
        return A.getAt(datao);
      }
      public T back()
      {
        return A.getAt((datao) + (m) - (1));
      }
      public T this[uint i]
            {
      // With a nonzero offset, the absolute indexer is used; with offset 0, `getAt` reads the same
      // slot.
      get
            { if (A.shift(  ) > 0) { return A[(datao) + (i)]; } else { return A.getAt((datao) + (i)); } }
      set
            { A[(datao) + (i)] = value; }
    }
      public void insert_at(uint index,object val)
      {
        A.insert(index,(dynamic)val);
      }
      public T at_Index(uint i)
      {
        return A.getAt(i);
      }
      public void plusPlus()
      {
        this.next(  );
      }
      public segment_type PlusAssign( uint s)
      {
        this.next(s); return this;
      }
      /// <summary>
      /// Compares positions, so `seg_begin()` and `seg_end()` can bound a loop over the columns.
      /// </summary>
      public bool lessThan( segment_type  @this)
      {
        return (datao) < (@this.datao);
      }
    }
  }
}
