namespace NORBETRA.Configurator.Events
{
    /// <summary>
    /// The floating panels the bottom menu opens; None closes the open one.
    /// </summary>
    public enum FloatingComponentType
    {
        None,
        Settings,
        Language,
        Info
    }

    /// <summary>
    /// Sent through the Messenger to show a floating panel.
    /// </summary>
    public class FloatingViewChangeEvent
    {
        public FloatingViewChangeEvent(FloatingComponentType componentType)
        {
            ComponentType = componentType;
        }

        public FloatingComponentType ComponentType { get; }
    }
}
