/*
 * log4net pattern converter that writes the value of the environment variable named by its option,
 * checking process, then user, then machine scope.
 */
using System;
using System.IO;
using log4net.Util;

namespace NORBETRA.Configurator.Logging
{
    public sealed class EnvironmentVariableConverter : PatternConverter
    {
        protected override void Convert(TextWriter writer, object state)
        {
            EnvironmentVariableTarget[] targets =
            {
                EnvironmentVariableTarget.Process,
                EnvironmentVariableTarget.User,
                EnvironmentVariableTarget.Machine
            };
            var key = Option;

            foreach (var target in targets)
            {
                var value = Environment.GetEnvironmentVariable(key, target);
                // The first non-empty value wins; if no scope has one, nothing is written.
                if (!string.IsNullOrEmpty(value))
                {
                    writer.Write(value);
                    break;
                }
            }
        }
    }
}
