/*
 * Writes named manifest resources of the Brand assembly to files in outputDir. Each file is named
 * after the text that follows Presets. in the resource name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace NORBETRA.Configurator.Branding
{
    public static class EmbeddedPresetManager
    {
        public static void Extract(string outputDir, IEnumerable<string> presetsLocations)
        {
            Directory.CreateDirectory(outputDir);
            foreach (var presetsLocation in presetsLocations)
            {
                // 8 is the length of Presets., so Brand.Presets.a.xml becomes a.xml.
                var outputFile = presetsLocation.Substring(presetsLocation.IndexOf("Presets.", StringComparison.Ordinal) + 8);
                var outputPath = Path.Combine(outputDir, outputFile);
                using (var stream = Assembly.Load("Brand").GetManifestResourceStream(presetsLocation))
                {
                    using (var fileStream = new FileStream(outputPath, FileMode.Create))
                    {
                        // A resource that isn't found yields a null stream, and the file is still
                        // created, empty.
                        stream?.CopyTo(fileStream);
                    }
                }
            }
        }
    }
}
