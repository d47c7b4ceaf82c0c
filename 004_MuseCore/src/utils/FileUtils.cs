/*
 * Joins two path fragments with exactly one slash at the join after trimming whitespace, returning
 * whichever fragment is present when the other is null, empty or blank.
 */
using System;

namespace MuseCore.utils
{
    public class FileUtils
    {
        public static string ConcatPaths(string p1, string p2) {
            // Trimming only non-empty values avoids calling Trim on null, and a whitespace-only
            // fragment becomes empty so it counts as missing.
            if (!string.IsNullOrEmpty(p1)) p1 = p1.Trim();
            if (!string.IsNullOrEmpty(p2)) p2 = p2.Trim();
            bool isP1NullOrEmpty = string.IsNullOrEmpty(p1);
            bool isP2NullOrEmpty = string.IsNullOrEmpty(p2);
            if (isP1NullOrEmpty && isP2NullOrEmpty)
            {
                return string.Empty;
            }
            if (isP1NullOrEmpty) {
                return p2;
            }
            if (isP2NullOrEmpty) {
                return p1;
            }
            // TrimEnd and TrimStart remove every slash at the join, while inner slashes stay: "
            // a// " and "/b/c" give "a" + "/" + "b/c" = "a/b/c".
            return p1.TrimEnd('/') + "/" + p2.TrimStart('/');
        }
    }
}
