/*
 * Adds IndexOfMatch, which returns the zero-based position of the first element the predicate
 * accepts, or -1 if none does.
 */
using System;
using System.Collections.Generic;

namespace WorldModel.Data
{
	public static class Extensions
    {
	    public static int IndexOfMatch<T>(this IEnumerable<T> enumerable, Func<T, bool> predicate)
	    {
		    int index = 0;
		    foreach (T element in enumerable)
		    {
			    if (predicate(element))
			    {
				    return index;
			    }

			    index++;
		    }

		    return -1;
	    }
    }
}
