using System.Collections.Generic;

namespace Oblatix.ManicTime.Shared.Helpers;

public static class ListExtensions
{
    public static void RemoveRange<T>(this List<T> list, IEnumerable<T> items)
    {
        // Each item removes only its first equal element; items not in the list are skipped.
        foreach (var item in items)
            list.Remove(item);
    }
}
