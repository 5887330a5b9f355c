/*
 * Reports whether a URI's local path matches one of the allowed paths, ignoring case. A null or
 * empty list, a null URI or an empty path gives false.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EFR_Lib
{
    public class UriUtility
    {
        public static bool IsValidPathSource(IReadOnlyList<string> pathSources, Uri uri)
        {
            if (pathSources == null || !pathSources.Any() || uri == null || string.IsNullOrEmpty(uri.LocalPath))
            {
                return false;
            }

            return pathSources.Contains(uri.LocalPath, StringComparer.OrdinalIgnoreCase);
        }
    }
}
