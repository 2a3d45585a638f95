// Stand-in for the Jalterex state-switch item: one state of a switch, checked or not.
namespace Jalterex.WPF.Base.UserControls.StateSwitch
{
    public class StateItemBase : Model
    {
        private int _state;
        private bool _isChecked;

        /// <summary>The value the switch takes when this item is checked.</summary>
        public int State
        {
            get => _state;
            set => SetProperty(ref _state, value);
        }

        public bool IsChecked
        {
            get => _isChecked;
            set => SetProperty(ref _isChecked, value);
        }

        /// <summary>Checks the item; a click only asks for this, so the owner may confirm first.</summary>
        public void SetIsChecked() => IsChecked = true;
    }
}
