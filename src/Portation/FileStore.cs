using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Xml.Serialization;
using Jalterex.Functional;
using log4net;
using Newtonsoft.Json.Linq;

namespace NORBETRA.Portation
{
    /// <summary>
    /// Reads and writes the program's files: XML, semicolon-separated settings files (.cfg), the
    /// HTML status export, zip archives and plain text.
    /// </summary>
    public class FileStore
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static FileStore Instance { get; } = new FileStore();

        private FileStore()
        {
        }

        public Result<T> XmlDeserialize<T>(string path, bool logErrors = false)
        {
            try
            {
                using (var stream = File.OpenRead(path))
                {
                    return Result.Ok((T)new XmlSerializer(typeof(T)).Deserialize(stream));
                }
            }
            catch (Exception e)
            {
                return Fail<T>($"Failed to read {path}: {e.Message}", e, logErrors);
            }
        }

        public Result XmlSerialize(object value, string path, bool logErrors = true)
        {
            try
            {
                using (var stream = File.Create(path))
                {
                    new XmlSerializer(value.GetType()).Serialize(stream, value);
                }
                return Result.Ok();
            }
            catch (Exception e)
            {
                if (logErrors)
                    Log.Error($"Failed to write {path}", e);
                return Result.Fail($"Failed to write {path}: {e.Message}");
            }
        }

        /// <summary>
        /// Reads a .cfg file: "name:value" pairs separated by ';' (line breaks around them are
        /// allowed). The names HwVersion, Version and SpecId give the configuration; every other
        /// name is a parameter id. A value runs to the next ';' and may itself hold ':'.
        /// </summary>
        public Result<ConfigurationPortation> SemiColonSeparatedDeserialize(string path, bool logErrors = false)
        {
            try
            {
                var portation = new ConfigurationPortation();
                foreach (var pair in File.ReadAllText(path).Split(';').Select(x => x.Trim('\r', '\n')).Where(x => x.Length > 0))
                {
                    var separator = pair.IndexOf(':');
                    var name = pair.Substring(0, separator).Trim();
                    var value = pair.Substring(separator + 1);
                    switch (name)
                    {
                        case nameof(ConfigurationPortation.HwVersion):
                            portation.HwVersion = value;
                            break;
                        case nameof(ConfigurationPortation.Version):
                            portation.Version = value;
                            break;
                        case nameof(ConfigurationPortation.SpecId):
                            portation.SpecId = int.Parse(value);
                            break;
                        default:
                            portation.ConfigurationPortationItems.Add(new ConfigurationPortationItem { Id = int.Parse(name), Value = value });
                            break;
                    }
                }
                return Result.Ok(portation);
            }
            catch (Exception e)
            {
                return Fail<ConfigurationPortation>($"Failed to read {path}: {e.Message}", e, logErrors);
            }
        }

        /// <summary>
        /// Writes the object as an HTML page: each top-level property is a heading over a table of
        /// its contents, nested objects and lists become nested tables, and key/value pairs
        /// become rows.
        /// </summary>
        public Result HtmlSerialize(object value, string path)
        {
            try
            {
                var html = new StringBuilder();
                html.Append("<!DOCTYPE html>\n<html>\n<head><meta charset=\"utf-8\"><title>")
                    .Append(WebUtility.HtmlEncode(Path.GetFileNameWithoutExtension(path)))
                    .Append("</title></head>\n<body>\n");
                foreach (var section in JObject.FromObject(value).Properties())
                {
                    html.Append("<h2>").Append(WebUtility.HtmlEncode(section.Name)).Append("</h2>\n")
                        .Append(ToHtml(section.Value)).Append('\n');
                }
                html.Append("</body>\n</html>\n");
                File.WriteAllText(path, html.ToString());
                return Result.Ok();
            }
            catch (Exception e)
            {
                Log.Error($"Failed to write {path}", e);
                return Result.Fail($"Failed to write {path}: {e.Message}");
            }
        }

        /// <summary>
        /// Zips the files of a folder and its subfolders, with their paths relative to it, into
        /// zipPath; a null pattern takes every file.
        /// </summary>
        public void CompressFolder(string zipPath, string searchPattern, string folder)
        {
            using (var zip = new ZipArchive(File.Create(zipPath), ZipArchiveMode.Create))
            {
                foreach (var file in Directory.GetFiles(folder, searchPattern ?? "*", SearchOption.AllDirectories))
                {
                    zip.CreateEntryFromFile(file, Path.GetRelativePath(folder, file));
                }
            }
        }

        public bool Save(string path, StringBuilder text)
        {
            try
            {
                File.WriteAllText(path, text.ToString());
                return true;
            }
            catch (Exception e)
            {
                Log.Error($"Failed to write {path}", e);
                return false;
            }
        }

        private static string ToHtml(JToken token)
        {
            switch (token)
            {
                case JObject obj:
                    return Table(obj.Properties().Select(x => (x.Name, x.Value)));
                case JArray array when array.All(IsKeyValuePair):
                    return Table(array.Select(x => (x["Key"].ToString(), x["Value"])));
                case JArray array:
                    return string.Concat(array.Select(ToHtml));
                default:
                    return WebUtility.HtmlEncode(token.ToString());
            }
        }

        private static bool IsKeyValuePair(JToken token)
        {
            return token is JObject obj && obj.Count == 2 && obj["Key"] != null && obj.ContainsKey("Value");
        }

        private static string Table(IEnumerable<(string Name, JToken Value)> rows)
        {
            return "<table>" + string.Concat(rows.Select(x => $"<tr><th>{WebUtility.HtmlEncode(x.Name)}</th><td>{ToHtml(x.Value)}</td></tr>")) + "</table>";
        }

        private static Result<T> Fail<T>(string error, Exception e, bool logErrors)
        {
            if (logErrors)
                Log.Error(error, e);
            return Result.Fail<T>(error);
        }
    }
}
