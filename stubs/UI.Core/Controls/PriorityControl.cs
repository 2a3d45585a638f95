// Stand-in for UI.Core's I/O priority switch (a state switch over the priority choices).
using Configuration.Generator.Shared.XmlModels;
using UI.Core.Factory.Controls;
using UI.Core.Factory.DynamicProperties;

namespace UI.Core.Controls
{
    public class PriorityControl : StateSwitchControl
    {
        public PriorityControl(UiControl configuration, DynamicPropertyBase property) : base(configuration, property) { }
    }
}
