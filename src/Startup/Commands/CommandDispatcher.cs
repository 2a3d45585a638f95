/*
 * Runs one console command chosen from a set. With a single command, it runs as is and the
 * arguments are not parsed. With several, the first argument picks a command by name or alias, and
 * the remaining arguments are parsed into its options. Required arguments are checked before the
 * command runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ManyConsole;

namespace NORBETRA.Configurator.Startup.Commands
{
    public static class CommandDispatcher
    {
        public static void DispatchCommand(IEnumerable<ConsoleCommand> commands, string[] arguments)
        {
            // Reuses the sequence if it is already an array, so the checks below do not enumerate
            // it more than once.
            var consoleCommands = commands as ConsoleCommand[] ?? commands.ToArray();
            if (!consoleCommands.Any())
            {
                return;
            }

            ConsoleCommand command;
            // A lone command ignores the arguments, so its options keep whatever values they
            // already hold.
            if (consoleCommands.Count() == 1)
            {
                command = consoleCommands.First();
            }
            else
            {
                if (!arguments.Any())
                {
                    return;
                }
                // Returns the first command in array order whose name or alias matches, ignoring
                // letter case. An unknown name throws a help exception.
                command = GetMatchingCommand(consoleCommands, arguments.First());

                if (command == null)
                {
                    throw new ConsoleHelpAsException("Command name not recognized.");
                }

                command.GetActualOptions().Parse(arguments.Skip(1));
            }
            command.CheckRequiredArguments();
            // Run gets an empty array because the options were already parsed from the arguments
            // above.
            command.Run(new string[0]);
        }

        private static ConsoleCommand GetMatchingCommand(IEnumerable<ConsoleCommand> commands, string name)
        {
            return commands.FirstOrDefault(c => CommandMatchesArgument(c,
                name));
        }
        
        private static bool CommandMatchesArgument(ConsoleCommand command, string arg)
        {
            // A null or empty first argument matches no command.
            if (string.IsNullOrEmpty(arg))
            {
                return false;
            }
            if (arg.Equals(command.Command, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            if (command.Aliases != null && command.Aliases.Count > 0)
            {
                foreach (var alias in command.Aliases)
                {
                    if (arg.Equals(alias, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
