/*
 * log4net pattern converter that writes the UTC time captured once at type initialization,
 * formatted with the pattern's option string.
 */
using System;
using System.IO;
using log4net.Util;

namespace NORBETRA.Configurator.Logging
{
    public sealed class DateTimeConverter : PatternConverter
    {
        private static readonly DateTime StartTime = DateTime.UtcNow;

        protected override void Convert(TextWriter writer, object state)
        {
            writer.Write(StartTime.ToString(Option));
        }
    }
}
