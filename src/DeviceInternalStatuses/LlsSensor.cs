using Jalterex.WPF.Base;

namespace NORBETRA.Configurator.DeviceInternalStatuses
{
    /// <summary>
    /// Identity of a level sensor. Id and Name are fixed after construction.
    /// </summary>
    public class LlsSensor : Model
    {
        private int _id;
        private string _name;

        public LlsSensor(int id, string name)
        {
            Id = id;
            Name = name;
        }

        public int Id
        {
            get => _id;
            private set => SetProperty(ref _id, value);
        }

        public string Name
        {
            get => _name;
            private set => SetProperty(ref _name, value);
        }
    }
}
