using System.ComponentModel;

namespace TheNewEcMaintenanceSuite.ViewModel.Helpers
{
    /// <summary>
    /// This class provides an interface for display update notification for WPF
    /// using the MVVM Pattern.
    /// </summary>

    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        /// <summary>
        /// Declaration for the PropertyChanged event which
        /// occurs when a display update is required.
        /// </summary>

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Called when a display update is required.
        /// </summary>
        /// <param name="propertyName">Name of the property calling this function.</param>

        protected void OnPropertyChanged(string propertyName)
        {
            // Routes every notification through the args overload, so a subclass overriding it
            // sees all of them.
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Executes the propertychanged event.
        /// </summary>
        /// <param name="e">The PropertyChangedEventArgs instance.</param>
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            // Nothing is raised while there are no subscribers.
            if (PropertyChanged != null)
                PropertyChanged(this, e);
        }
    }
}
