// Stand-in for the Jalterex MVVM base: a view model with its construction and page-change hooks.
namespace Jalterex.WPF.Base
{
    public abstract class ViewModel : Model
    {
        protected ViewModel()
        {
            RunTimeConstructor();
        }

        /// <summary>Runs when the view model is created at run time.</summary>
        public virtual void RunTimeConstructor()
        {
        }

        /// <summary>Fills sample data for a designer; not called at run time.</summary>
        public virtual void DesignTimeConstructor()
        {
        }

        /// <summary>Runs when the view model becomes the shown one.</summary>
        public virtual void OnChangedInit()
        {
        }

        /// <summary>Runs when another view model replaces this one.</summary>
        public virtual void OnChangeCleanup()
        {
        }

        /// <summary>True when an input of the view model holds an invalid value.</summary>
        public virtual bool HasErrors => false;
    }
}
