// Stand-in for the configuration engine's provider: reads the spec files the settings list and hands out the chosen one.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Configuration.Generator.Configuration.ModelConfiguration;
using Configuration.Generator.Exceptions;
using Configuration.Generator.Xml;
using Jalterex.Functional;
using XmlConfiguration = Configuration.Generator.Shared.XmlModels.Configuration;

namespace Configuration.Generator
{
    public interface IConfigurationSettings
    {
        List<FamilySettings> FamiliesSettings { get; }
    }

    /// <summary>
    /// A family's spec files: Brand resource names when loaded from the assembly, else file paths.
    /// </summary>
    public class FamilySettings
    {
        public FamilySettings(string familyName, string[] specs, bool loadedFromAssembly)
        {
            FamilyName = familyName;
            Specs = specs;
            LoadedFromAssembly = loadedFromAssembly;
        }

        public string FamilyName { get; }
        public string[] Specs { get; }
        public bool LoadedFromAssembly { get; }
        /// <summary>The family folder's "Presets" subfolder; families read from the assembly have none.</summary>
        public string PresetsPath => LoadedFromAssembly ? null : System.IO.Path.Combine(FamilyName, "Presets");
    }

    public interface IConfigurationProvider
    {
        IEnumerable<ExistingConfigurationVersion> ExistingConfigurationVersions { get; }
        IEnumerable<HardwareType> AvailableHardwareTypes { get; }
        void InitializeExistingConfigurations(bool reload = true, bool keepCurrent = false);
        Result<XmlConfiguration> Provide();
        Result<ExistingConfigurationVersion> SetCurrentConfigurationByIdentity(Guid identity, object fwHwFeatures, object hardwareInfo);
        Result<ExistingConfigurationVersion> GetSupportedConfigurationVersion(string configurationVersion, string hwVersion, int specId);
        void UnSelectAllConfigurations();
    }

    public class ConfigurationProviderFactory
    {
        private readonly IConfigurationSettings _settings;

        public ConfigurationProviderFactory(IConfigurationSettings settings)
        {
            _settings = settings;
        }

        public IConfigurationProvider Create() => new ConfigurationProvider(_settings);
    }

    public class ConfigurationProvider : IConfigurationProvider
    {
        private readonly IConfigurationSettings _settings;
        private readonly Dictionary<Guid, SpecSource> _sources = new Dictionary<Guid, SpecSource>();
        private List<ExistingConfigurationVersion> _versions = new List<ExistingConfigurationVersion>();
        private XmlConfiguration _current;

        public ConfigurationProvider(IConfigurationSettings settings)
        {
            _settings = settings;
        }

        public IEnumerable<ExistingConfigurationVersion> ExistingConfigurationVersions => _versions;

        public IEnumerable<HardwareType> AvailableHardwareTypes { get; private set; } = new List<HardwareType>();

        /// <summary>
        /// Reads the header of every listed spec into the catalogue. Without reload an already
        /// read catalogue is kept. Without keepCurrent the current configuration is dropped. A spec
        /// that cannot be read throws InvalidConfigurationException.
        /// </summary>
        public void InitializeExistingConfigurations(bool reload = true, bool keepCurrent = false)
        {
            if (!keepCurrent)
                _current = null;
            if (!reload && _versions.Count > 0)
                return;

            _sources.Clear();
            var versions = new List<ExistingConfigurationVersion>();
            foreach (var family in _settings.FamiliesSettings)
            {
                foreach (var spec in family.Specs)
                {
                    var source = new SpecSource(spec, family.LoadedFromAssembly);
                    var configuration = SpecReader.Read(source);
                    var version = CreateVersion(configuration);
                    if (_sources.ContainsKey(version.Identity))
                        throw new InvalidConfigurationException($"{spec}: a spec for hardware {configuration.HwVersion}, version {configuration.Version}, spec id {configuration.SpecId} is already listed.");
                    _sources.Add(version.Identity, source);
                    versions.Add(version);
                }
            }

            _versions = versions;
            AvailableHardwareTypes = versions.GroupBy(x => x.FmType)
                .Select(g => new HardwareType(g.Key, g.Select(x => x.WikiUrl).FirstOrDefault(u => !string.IsNullOrEmpty(u))))
                .ToList();
        }

        public Result<XmlConfiguration> Provide()
        {
            return _current == null
                ? Result.Fail<XmlConfiguration>("No configuration selected.")
                : Result.Ok(_current);
        }

        /// <summary>
        /// Reads the spec afresh and makes it current. Device features and hardware info are taken
        /// as the callers pass them; this stand-in offers every page of the spec whatever they are.
        /// </summary>
        public Result<ExistingConfigurationVersion> SetCurrentConfigurationByIdentity(Guid identity, object fwHwFeatures, object hardwareInfo)
        {
            var version = _versions.FirstOrDefault(x => x.Identity == identity);
            if (version == null || !_sources.TryGetValue(identity, out var source))
                return Result.Fail<ExistingConfigurationVersion>($"No configuration with identity {identity}.");

            _current = SpecReader.Read(source);
            return Result.Ok(version);
        }

        /// <summary>
        /// The spec for this hardware and spec id whose version is the device's, or else the
        /// newest one older than it.
        /// </summary>
        public Result<ExistingConfigurationVersion> GetSupportedConfigurationVersion(string configurationVersion, string hwVersion, int specId)
        {
            if (!Version.TryParse(configurationVersion, out var deviceVersion))
                return Result.Fail<ExistingConfigurationVersion>($"Invalid configuration version '{configurationVersion}'.");

            var supported = _versions
                .Where(x => string.Equals(x.HardwareVersion.Version, hwVersion, StringComparison.OrdinalIgnoreCase))
                .Where(x => specId <= 1 ? x.Key == null : x.Key != null && x.Key.SpecId == specId)
                .Where(x => Version.Parse(x.SoftwareVersion) <= deviceVersion)
                .OrderByDescending(x => Version.Parse(x.SoftwareVersion))
                .FirstOrDefault();

            return supported == null
                ? Result.Fail<ExistingConfigurationVersion>($"No configuration for hardware {hwVersion}, version {configurationVersion}, spec id {specId}.")
                : Result.Ok(supported);
        }

        public void UnSelectAllConfigurations()
        {
            _current = null;
        }

        private static ExistingConfigurationVersion CreateVersion(XmlConfiguration configuration)
        {
            return new ExistingConfigurationVersion
            {
                Identity = CreateIdentity(configuration.HwVersion, configuration.Version, configuration.SpecId),
                HardwareVersion = new HardwareVersion(configuration.HwVersion),
                SoftwareVersion = configuration.Version,
                FmType = configuration.FmType,
                Title = string.IsNullOrEmpty(configuration.Title) ? $"{configuration.FmType} {configuration.Version}" : configuration.Title,
                WikiUrl = configuration.WikiUrl,
                Key = configuration.SpecId > 1 ? new ConfigurationKey(configuration.SpecName, configuration.SpecId) : null
            };
        }

        private static Guid CreateIdentity(string hwVersion, string version, int specId)
        {
            var hash = MD5.HashData(Encoding.UTF8.GetBytes($"{hwVersion?.ToUpperInvariant()}|{version}|{specId}"));
            return new Guid(hash);
        }
    }
}
