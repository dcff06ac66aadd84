/*
 * A view model that holds no properties and only declares PropertyChanged, marked for the
 * PropertyChanged weaver.
 */
using PropertyChanged;
using System.ComponentModel;

namespace GaldaRix.ThumbnailMaker.ViewModel
{
    [AddINotifyPropertyChangedInterface]
    internal class CreatePreviewImageVM : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
