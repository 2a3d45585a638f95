// Stand-in for the Jalterex paste-error provider: passes a failed paste's message to its listeners.
using System;

namespace Jalterex.WPF.Base.Providers
{
    public static class PasteExceptionProvider
    {
        public static event Action<string> OnPasteException;
    }
}
