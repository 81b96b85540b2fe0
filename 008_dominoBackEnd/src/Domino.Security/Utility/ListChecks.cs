/*
 * Tells whether a list has any items; a null list throws ArgumentNullException instead of counting
 * as empty.
 */
using System;
using System.Collections.Generic;

internal static class ListChecks
{
    internal static bool IsNonEmpty<T>(List<T> items)
    {
        if (items == null)
        {
            throw new ArgumentNullException();
        }

        return items.Count != 0;
    }
}
