// Stand-in for the configuration validator: loads each spec file of a folder and writes a report of what it checked.
using System;
using System.IO;
using System.Linq;
using Configuration.Generator.Exceptions;
using Configuration.Generator.Xml;
using Jalterex.Functional;

namespace ConfigurationParser
{
    public interface IReportWriter
    {
        /// <summary>
        /// Starts a new report file in directory.
        /// </summary>
        void Init(string directory);

        void Write(string line);
    }

    public interface IValidator
    {
        /// <summary>
        /// Reads one spec file; the success value says what it holds.
        /// </summary>
        Result<string> Validate(string specPath);
    }

    public interface IDirectoryRunner
    {
        /// <summary>
        /// Validates every spec file under directory (the .xml files of its Specs folders) into the report.
        /// </summary>
        void AnalyseDir(string directory);
    }

    public class ReportWriter : IReportWriter
    {
        public const string ReportFileName = "ValidationReport.txt";

        private string _reportPath;

        public void Init(string directory)
        {
            Directory.CreateDirectory(directory);
            _reportPath = Path.Combine(directory, ReportFileName);
            File.WriteAllText(_reportPath, $"Configuration validation report, {DateTime.Now:yyyy-MM-dd HH:mm:ss}{Environment.NewLine}");
        }

        public void Write(string line)
        {
            File.AppendAllText(_reportPath, line + Environment.NewLine);
        }
    }

    public class Validator : IValidator
    {
        public Result<string> Validate(string specPath)
        {
            try
            {
                var configuration = SpecReader.Read(new SpecSource(specPath, false));
                return Result.Ok($"hardware {configuration.HwVersion}, version {configuration.Version}, spec id {configuration.SpecId}, {configuration.GeneratedViewsList.Count} pages");
            }
            catch (InvalidConfigurationException exc)
            {
                return Result.Fail<string>(exc.HasInvalidElement ? $"{exc.Message} Invalid element: {exc.InvalidElement}" : exc.Message);
            }
            catch (IOException exc)
            {
                return Result.Fail<string>(exc.Message);
            }
        }
    }

    public class DirectoryRunner : IDirectoryRunner
    {
        private readonly IValidator _validator;
        private readonly IReportWriter _reportWriter;

        public DirectoryRunner(IValidator validator, IReportWriter reportWriter)
        {
            _validator = validator;
            _reportWriter = reportWriter;
        }

        public void AnalyseDir(string directory)
        {
            var specs = Directory.GetFiles(directory, "*.xml", SearchOption.AllDirectories)
                .Where(x => string.Equals(Path.GetFileName(Path.GetDirectoryName(x)), "Specs", StringComparison.OrdinalIgnoreCase))
                .OrderBy(x => x, StringComparer.Ordinal)
                .ToList();

            var failed = 0;
            foreach (var spec in specs)
            {
                var result = _validator.Validate(spec);
                if (result.IsFailure)
                    failed++;
                _reportWriter.Write(result.IsSuccess ? $"OK     {spec}: {result.Value}" : $"FAILED {result.Error}");
            }

            _reportWriter.Write($"{specs.Count} spec files checked in {directory}, {specs.Count - failed} valid, {failed} invalid.");
        }
    }
}
