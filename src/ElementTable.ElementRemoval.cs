/*
 * Removes elements from a table kept in parallel columns. destroy_elfe marks one element removed,
 * and ProcessRange applies it to a run of ids. Compact later drops ids whose link is uint.MaxValue
 * from a caller's list. is_valid_elfe and its overloads report whether an id is in range and not
 * flagged, and return its two column values.
 */
using System;
using devDept.Meshing;

internal partial class ElementTable<T0, T1> where T0 : new() where T1 : new() {
  /// <summary>
  /// Destroying releases both columns, marks the element with the removed_marker() flag and links it to
  /// uint.MaxValue; is_valid_elfe tests that flag and Compact tests that link, so all four steps
  /// must stay together.
  /// </summary>
  public void destroy_elfe(uint element) {
    this.Connectivity.ReleaseColumn(element);
    this.Buffer.ReleaseColumn(element);
    dynamic flag = removed_marker();
    this.Flags.insert(element, flag);
    this.Links.insert(element, uint.MaxValue);
  }
  public void ProcessRange(uint first, uint last, dense1D<T1> elements) {
    // This is a half-open range: it covers positions first up to but not including last, so first
    // == last destroys nothing.
    for (; first != last; first++) {
      dynamic element = elements.getAt(first);
      this.destroy_elfe(element);
    }
  }
  public void Clear() {
    this.Connectivity.ClearFully();
    this.Buffer.ClearFully();
    this.Values2.clear_hard();
    this.Flags.clear_hard();
    this.Links.clear_hard();
    // After clearing, every Values entry is set to uint.MaxValue.
    dynamic invalid = uint.MaxValue;
    this.Values.CopyFrom(invalid);
  }
  public void Compact(dense1D<T1> list) {
    uint end = list.end();
    uint write, read;
    // write never passes read, so kept ids move forward in their original order. For ids [3,5,7]
    // with 5 destroyed, 3 and 7 land in the first two slots and the list shrinks to 2.
    write = read = list.begin();
    while (read < end) {
      uint id;
      dynamic value = list.getAt(read);
      id = value;
      read++;
      if (this.Links.getAt(id) != uint.MaxValue) {
        dynamic kept = id;
        list.insert(write, kept);
        write++;
      }
    }
    list.resize(write - list.begin());
  }
  public uint Count() {
    // Counts active Connectivity columns, so a destroyed element drops out once its column is
    // released.
    return this.Connectivity.ActiveColumnCount();
  }
  public bool is_valid_elfe(dynamic element, ref uint first, ref uint second, ref int flag) {
    var valid = false;
    flag = Convert.ToInt32(this.Flags[element]);
    // An id is valid only if it is below the Connectivity column count and its flag differs from
    // the removed marker.
    if ((element < this.Connectivity.cols()) && (flag != (int)removed_marker())) {
      valid = true;
      first = this.Connectivity.getAt(element);
      second = this.Buffer.getAt(element);
    }
    return valid;
  }
  public bool is_valid_elfe(uint element, ref uint first, ref uint second) {
    var flag = default(int);
    // These convenience overloads discard the outputs they don't expose.
    return is_valid_elfe((object)element, ref first, ref second, ref flag);
  }
  public bool is_valid_elfe(uint element, ref uint first) {
    var flag = default(int);
    var second = default(uint);
    return is_valid_elfe((object)element, ref first, ref second, ref flag);
  }
  public bool is_valid_elfe(dynamic element, int flag) {
    var first = default(uint);
    var second = default(uint);
    return is_valid_elfe(element, ref first, ref second, ref flag);
  }
}
