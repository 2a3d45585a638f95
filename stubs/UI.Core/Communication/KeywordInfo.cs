// Stand-in for UI.Core's keyword reply: the device's keyword state after a keyword command.
namespace UI.Core.Communication
{
    public class KeywordInfo
    {
        /// <summary>Whether the command itself was accepted.</summary>
        public bool ResultSuccess { get; set; }

        public bool IsAuthorized { get; set; }

        public bool IsLocked { get; set; }

        /// <summary>Whether a keyword is set on the device.</summary>
        public bool IsSecured { get; set; }

        public int RetryLeft { get; set; }
    }
}
