// Stand-in for the configuration engine's spec reader: a spec file is a Configuration serialized with XmlSerializer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using Configuration.Generator.Exceptions;
using XmlConfiguration = Configuration.Generator.Shared.XmlModels.Configuration;

namespace Configuration.Generator.Xml
{
    /// <summary>
    /// Where a spec lives: a Brand resource name or a file path.
    /// </summary>
    public class SpecSource
    {
        public SpecSource(string name, bool inBrandAssembly)
        {
            Name = name;
            InBrandAssembly = inBrandAssembly;
        }

        public string Name { get; }
        public bool InBrandAssembly { get; }

        public Stream Open()
        {
            if (!InBrandAssembly)
                return File.OpenRead(Name);
            return Assembly.Load("Brand").GetManifestResourceStream(Name)
                   ?? throw new InvalidConfigurationException($"{Name}: no such resource in the Brand assembly.");
        }
    }

    public static class SpecReader
    {
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(XmlConfiguration));

        /// <summary>
        /// Reads a whole spec. Malformed XML, an element or attribute the model does not know, or
        /// a header without hardware version or with an unparsable version throws
        /// InvalidConfigurationException naming the spec.
        /// </summary>
        public static XmlConfiguration Read(SpecSource source)
        {
            var unknown = new List<string>();
            var events = new XmlDeserializationEvents
            {
                OnUnknownElement = (s, e) => unknown.Add($"<{e.Element.Name}> (line {e.LineNumber})"),
                OnUnknownAttribute = (s, e) => unknown.Add($"{e.Attr.Name}=\"{e.Attr.Value}\" (line {e.LineNumber})")
            };

            XmlConfiguration configuration;
            try
            {
                using (var stream = source.Open())
                using (var reader = XmlReader.Create(stream))
                {
                    configuration = (XmlConfiguration)Serializer.Deserialize(reader, events);
                }
            }
            catch (InvalidOperationException exc)
            {
                throw new InvalidConfigurationException($"{source.Name}: {exc.Message} {exc.InnerException?.Message}", exc);
            }

            if (unknown.Count > 0)
                throw new InvalidConfigurationException($"{source.Name}: unknown element or attribute.", string.Join(", ", unknown));
            if (string.IsNullOrEmpty(configuration.HwVersion))
                throw new InvalidConfigurationException($"{source.Name}: HwVersion is missing.", "HwVersion");
            if (!Version.TryParse(configuration.Version, out _))
                throw new InvalidConfigurationException($"{source.Name}: Version '{configuration.Version}' is not a version number.", "Version");

            return configuration;
        }
    }
}
