/*
 * log4net pattern converter that writes the path of the special folder named by its option,
 * matched case-insensitively, e.g. "localapplicationdata"; an unknown name makes Enum.Parse throw.
 */
using System;
using System.IO;
using log4net.Util;

namespace NORBETRA.Configurator.Logging
{
    public sealed class SpecialFolderConverter : PatternConverter
    {
        protected override void Convert(TextWriter writer, object state)
        {
            var specialFolder = (Environment.SpecialFolder)Enum.Parse(typeof(Environment.SpecialFolder), Option, true);
            var path = Environment.GetFolderPath(specialFolder);

            writer.Write(path);
        }
    }
}
