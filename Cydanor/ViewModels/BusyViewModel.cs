/*
 * Holds two bindable properties, a busy flag and a background image path, and raises
 * PropertyChanged on every assignment so bound views update.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Cydanor.ViewModels
{
    public class BusyViewModel : INotifyPropertyChanged
    {
        // INotifyPropertyChanged Members

        private bool _isBusy;

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                // Raised even when the value is unchanged, so bindings refresh on every set.
                _isBusy = value;
                OnPropertyChanged();
            }
        }

        private string _backgroundImage;
        public string BackgroundImage
        {
            get { return _backgroundImage; }
            set
            {
                _backgroundImage = value;
                OnPropertyChanged();
            }
        }

         
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property, e.g. "IsBusy" from that setter.
        /// </summary>
        public virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Copying to a local keeps a handler removed after the null check from causing a null
            // call.
            var changed = PropertyChanged;
            if (changed == null)
                return;

            changed(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
