// Stand-in for ManyConsole: a named console command whose options are parsed by Mono.Options.
using System;
using System.Collections.Generic;
using System.Linq;
using Mono.Options;

namespace ManyConsole
{
    public abstract class ConsoleCommand
    {
        private readonly OptionSet _options = new OptionSet();
        private readonly List<RequiredOption> _requiredOptions = new List<RequiredOption>();

        public string Command { get; private set; }

        public List<string> Aliases { get; } = new List<string>();

        /// <summary>
        /// Unlike ManyConsole's IsCommand, which also takes a one-line description for the help
        /// text, this stub stores only the command name.
        /// </summary>
        public ConsoleCommand IsCommand(string command)
        {
            Command = command;
            return this;
        }

        public ConsoleCommand HasOption(string prototype, string description, Action<string> action)
        {
            _options.Add(prototype, description, action);
            return this;
        }

        /// <summary>An option that CheckRequiredArguments demands once the arguments are parsed.</summary>
        public ConsoleCommand HasRequiredOption(string prototype, string description, Action<string> action)
        {
            var requiredOption = new RequiredOption(prototype.TrimEnd('=', ':'));
            _requiredOptions.Add(requiredOption);
            _options.Add(prototype, description, value =>
            {
                requiredOption.WasIncluded = true;
                action(value);
            });
            return this;
        }

        public OptionSet GetActualOptions() => _options;

        public void CheckRequiredArguments()
        {
            // Only the first missing option is named here, while ManyConsole names every missing
            // required option in one message, joined with commas.
            var missing = _requiredOptions.FirstOrDefault(o => !o.WasIncluded);
            if (missing != null)
            {
                throw new ConsoleHelpAsException("Missing option: " + missing.Name);
            }
        }

        public abstract int Run(string[] remainingArguments);

        private class RequiredOption
        {
            public RequiredOption(string name)
            {
                Name = name;
            }

            public string Name { get; }

            public bool WasIncluded { get; set; }
        }
    }

    /// <summary>A command-line error to be shown to the user with the command's help.</summary>
    public class ConsoleHelpAsException : Exception
    {
        public ConsoleHelpAsException(string message) : base(message)
        {
        }
    }
}
