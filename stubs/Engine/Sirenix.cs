// Engine stand-in: the one Odin (Sirenix) extension the game uses.
using System;
using System.Collections.Generic;

namespace Sirenix.Utilities {

public static class LinqExtensions {
    public static IEnumerable<T> ForEach<T>(this IEnumerable<T> source, Action<T> action) {
        foreach (T item in source) action(item);
        return source;
    }
}

}
