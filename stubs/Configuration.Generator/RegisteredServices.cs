// Stand-in for the configuration engine's generator services: the program only registers them in its
// container, so each is an empty class behind its empty interface.
namespace Configuration.Generator
{
    public interface IConfigurationVariationInheritor { }
    public class ConfigurationVariationInheritor : IConfigurationVariationInheritor { }

    public interface IConfigurationVariationGenerator { }
    public class ConfigurationVariationGenerator : IConfigurationVariationGenerator { }

    public interface IConfigurationParser { }
    public class ConfigurationParser : IConfigurationParser { }

    public interface IConfigurationCompiler { }
    public class ConfigurationCompiler : IConfigurationCompiler { }
}

namespace Configuration.Generator.Shared
{
    public interface IConfigurationFormatter { }
    public class ConfigurationFormatter : IConfigurationFormatter { }

    public interface IXElementParser { }
    public class XElementParser : IXElementParser { }
}

namespace Configuration.Generator.Shared.Services
{
    public interface IHardwareConfigurationProvider { }
    public class HardwareConfigurationProvider : IHardwareConfigurationProvider { }

    public interface IExtensionsService { }
    public class ExtensionsService : IExtensionsService { }
}

namespace Configuration.Generator.Shared.Filters
{
    public interface IConfigurationFilter { }
    public class ConfigurationFilter : IConfigurationFilter { }
}

namespace Configuration.Generator.Shared.Mappers
{
    public interface IConfigurationMapper { }
    public class ConfigurationMapper : IConfigurationMapper { }
}

namespace Configuration.Generator.Factories
{
    public interface ISpecFactory { }
    public class SpecFactory : ISpecFactory { }

    public interface IHardwareFactory { }
    public class HardwareFactory : IHardwareFactory { }

    public interface ISoftwareFactory { }
    public class SoftwareFactory : ISoftwareFactory { }

    public interface IBaseExtensionFactory { }
    public class BaseExtensionFactory : IBaseExtensionFactory { }
}

namespace Configuration.Generator.Validation
{
    public interface IConfigurationValidation { }
    public class ConfigurationValidation : IConfigurationValidation { }
}

namespace Configuration.Generator.Interpreters
{
    public interface IHardwareVersionInterpreter { }
    public class HardwareVersionInterpreter : IHardwareVersionInterpreter { }
}

namespace Configuration.Generator.Families
{
    public interface IConfigurationFamilyCreator { }
    public class ConfigurationFamilyCreator : IConfigurationFamilyCreator { }
}
