// Stand-in for UI.Core's XML language dictionary, extending the Jalterex dictionary: texts and tooltips read from a culture's XML file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml.Linq;
using Jalterex.Wpf.Localization;

namespace UI.Core.Localization
{
    /// <summary>
    /// Reads a file of the form
    /// &lt;Dictionary&gt;&lt;Value Id="key" Text="text" ToolTip="tooltip body" Description="help text" /&gt;&lt;/Dictionary&gt;
    /// (ToolTip and Description are optional), from disk or, when loadedFromAssembly, from the
    /// "Brand" assembly's resource of that name.
    /// </summary>
    public class XmlLanguageDictionary : LanguageDictionary
    {
        private readonly Dictionary<string, string> _toolTips = new Dictionary<string, string>();
        private readonly Dictionary<string, string> _descriptions = new Dictionary<string, string>();

        public XmlLanguageDictionary(CultureInfo culture, string path, bool loadedFromAssembly) : base(culture)
        {
            using (var stream = loadedFromAssembly ? Assembly.Load("Brand").GetManifestResourceStream(path) : File.OpenRead(path))
            {
                foreach (var value in XDocument.Load(stream).Root.Elements("Value"))
                {
                    var id = (string)value.Attribute("Id");
                    Texts[id] = (string)value.Attribute("Text");
                    AddIfSet(_toolTips, id, (string)value.Attribute("ToolTip"));
                    AddIfSet(_descriptions, id, (string)value.Attribute("Description"));
                }
            }
        }

        /// <summary>
        /// A tooltip: the key's text (or the default) as header, its ToolTip as body and its
        /// Description as help; the first parameter is the id shown with it.
        /// </summary>
        protected override object TranslateTo(Type type, string key, string defaultValue, object[] parameters)
        {
            if (type != typeof(ToolTipObject))
            {
                return base.TranslateTo(type, key, defaultValue, parameters);
            }
            var header = Translate(key, null, defaultValue);
            var body = Find(d => d._toolTips, key);
            var description = Find(d => d._descriptions, key);
            return new ToolTipObject
            {
                Id = parameters != null && parameters.Length > 0 ? Convert.ToString(parameters[0], CultureInfo.InvariantCulture) : null,
                ToolTipHeader = header,
                ToolTipBody = body,
                Description = description,
                HelpObject = new HelpObject { Header = header, Body = description ?? body }
            };
        }

        private string Find(Func<XmlLanguageDictionary, Dictionary<string, string>> entries, string key)
        {
            if (key != null && entries(this).TryGetValue(key, out var text))
            {
                return text;
            }
            return Fallback is XmlLanguageDictionary fallback && fallback != this && key != null && entries(fallback).TryGetValue(key, out text) ? text : null;
        }

        private static void AddIfSet(Dictionary<string, string> entries, string id, string text)
        {
            if (text != null)
            {
                entries[id] = text;
            }
        }
    }
}
