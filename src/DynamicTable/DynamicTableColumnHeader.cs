namespace NORBETRA.Configurator.DynamicTable
{
    /// <summary>
    /// Header of a dynamic table column: the name of the table column it shows.
    /// </summary>
    public class DynamicTableColumnHeader
    {
        public DynamicTableColumnHeader(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public override string ToString() => Name;
    }
}
