/*
 * A read-only list whose enumerator can also move by an offset and report its position and count
 * as long values.
 */
using System.Collections;
using System.Collections.Generic;

namespace Quavozo.Data
{
    public interface IRandomAccessEnumerable<out T> : IReadOnlyList<T>
    {
        new IRandomAccessEnumerator<T> GetEnumerator();
    }

    public interface IRandomAccessEnumerator<out T> : IEnumerator<T>
    {
        bool Move(int offset);
        long Position { get; }
        long Count { get; }
    }
}
