namespace NORBETRA.Portation
{
    /// <summary>
    /// One parameter of a settings file: its parameter id and its value as text.
    /// </summary>
    public class ConfigurationPortationItem
    {
        public int Id { get; set; }
        public string Value { get; set; }
    }
}
