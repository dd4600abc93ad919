/*
 * Two view model contracts. One carries a title, a parent and a progress animation flag; the other
 * wraps a typed model and exposes change notification publicly.
 */
using System.ComponentModel;
using NORVOTRO.Interface.Util;

namespace NORVOTRO.Interface.ViewModel
{
    public interface IBaseViewModel : INotifyPropertyChanged, IProgressAnimationNotifier
    {
        string Title { get; set; }
        object Parent { get; set; }
    }

    public interface IBaseViewModel<TModel> : INotifyPropertyChanged
    {
        TModel Model { get; set; }
        void NotifyPropertyChanged(string propertyName);
    }
}
