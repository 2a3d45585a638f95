// Stand-in for the configuration engine's hardware model description: a device type the catalogue holds specs for.
namespace Configuration.Generator.Configuration.ModelConfiguration
{
    public class HardwareType
    {
        public HardwareType(string fmType, string wikiUrl)
        {
            FmType = fmType;
            WikiUrl = wikiUrl;
        }

        public string FmType { get; }
        public string WikiUrl { get; }
    }
}
