using System.ComponentModel;

namespace SyteZo.ViewModel
{
    // Base de todos los view models: avisa a la vista de cada propiedad que cambia.
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
