// Stand-in for the configuration engine's error for a spec that cannot be read.
using System;

namespace Configuration.Generator.Exceptions
{
    public class InvalidConfigurationException : Exception
    {
        public InvalidConfigurationException(string message, Exception innerException = null)
            : base(message, innerException)
        {
        }

        public InvalidConfigurationException(string message, string invalidElement)
            : base(message)
        {
            InvalidElement = invalidElement;
        }

        /// <summary>
        /// The element or attribute at fault, when known.
        /// </summary>
        public string InvalidElement { get; }

        public bool HasInvalidElement => !string.IsNullOrEmpty(InvalidElement);
    }
}
