/*
 * The base for a page shown by the Wizard, which assigns its Source and IsCurrentPage and calls
 * its validation, navigation checks and open and close hooks.
 */
namespace PointMap.Wpf.Controls
{
    public abstract class WizardPage : ViewModelBase
    {
        public object Source { get; set;  }

        public abstract string Title { get; }

        public abstract bool IsValid();

        /// <summary>
        /// Set by the Wizard's CurrentPage setter just before OnOpen and before OnClose.
        /// </summary>
        public bool IsCurrentPage { get; set; }

        public virtual bool CanGoBack() { return true; }

        public virtual bool CanGoNext() { return true; }

        public virtual bool CanFinish() { return true; }

        public abstract void OnOpen();

        public abstract void OnClose();
    }
}
