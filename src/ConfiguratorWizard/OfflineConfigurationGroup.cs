using System.Collections.Generic;
using System.Linq;
using Configuration.Generator;

namespace NORBETRA.Configurator.ConfiguratorWizard
{
    /// <summary>
    /// One entry of the offline catalogue: a hardware type (or "HOME", the entry with no versions
    /// that leads back to the home page), its wiki link and its configuration versions.
    /// </summary>
    public class OfflineConfigurationGroup
    {
        public OfflineConfigurationGroup(string type, string wikiUrl, IEnumerable<ExistingConfigurationVersion> offlineCollection)
        {
            Type = type;
            WikiUrl = wikiUrl;
            OfflineCollection = offlineCollection.ToList();
        }

        public string Type { get; }

        public string WikiUrl { get; }

        public IReadOnlyList<ExistingConfigurationVersion> OfflineCollection { get; }
    }
}
