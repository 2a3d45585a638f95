// Stand-in for UI.Core's resource locator: finds shared objects by key, first among registered instances, then in the application's resources.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;

namespace UI.Core
{
    public static class ResourceLocator
    {
        private static readonly Dictionary<string, object> Registered = new Dictionary<string, object>();

        /// <summary>Makes an instance findable under the key without application resources (used where no WPF application runs).</summary>
        public static void Register(string key, object instance) => Registered[key] = instance;

        /// <summary>Returns the object under the key; when it is missing, throws if <paramref name="throwIfMissing"/> is set, otherwise returns null.</summary>
        public static T Find<T>(string key, bool throwIfMissing = false)
        {
            if (Registered.TryGetValue(key, out object instance) || (instance = FindInApplication(key)) != null)
                return (T)instance;
            if (throwIfMissing)
                throw new KeyNotFoundException($"Resource '{key}' not found");
            return default(T);
        }

        // Kept apart so that WPF is touched only when no registered instance answers.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static object FindInApplication(string key) => Application.Current?.TryFindResource(key);
    }
}
