// Stand-in for UI.Core's small extensions: null-guarded actions and dotted version comparison.
using System;
using System.Linq;

namespace UI.Core.Helpers.Extensions
{
    public static class ObjectExtensions
    {
        /// <summary>Runs the action on the value unless it is null.</summary>
        public static void IfNotNull<T>(this T value, Action<T> action) where T : class
        {
            if (value != null)
                action(value);
        }
    }

    public static class VersionExtensions
    {
        /// <summary>
        /// Whether dotted version <paramref name="version"/> is not above <paramref name="other"/>,
        /// comparing the numeric parts in order; with <paramref name="ignoreRevision"/> and
        /// <paramref name="ignoreBuild"/> the fourth and third parts are left out.
        /// </summary>
        public static bool IsLowerOrEqualThan(string version, string other, bool ignoreRevision, bool ignoreBuild)
        {
            int parts = ignoreBuild ? 2 : ignoreRevision ? 3 : 4;
            int[] a = Parse(version, parts), b = Parse(other, parts);
            for (int i = 0; i < parts; i++)
                if (a[i] != b[i])
                    return a[i] < b[i];
            return true;
        }

        /// <summary>Whether two dotted versions are the same, missing parts counting as 0.</summary>
        public static bool IsEqual(this string version, string other)
            => IsLowerOrEqualThan(version, other, false, false) && IsLowerOrEqualThan(other, version, false, false);

        private static int[] Parse(string version, int parts)
            => (version ?? string.Empty).Split('.').Select(p => int.TryParse(p, out int n) ? n : 0).Concat(Enumerable.Repeat(0, parts)).Take(parts).ToArray();
    }
}
