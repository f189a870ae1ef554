/*
 * Sorts values in descending order by reversing the default comparer's result.
 */
using System.Collections.Generic;

class DescComparer<T> : IComparer<T> {
    public int Compare(T x, T y) {
        // Swapping x and y puts larger values first.
        return Comparer<T>.Default.Compare(y, x);
    }
}
