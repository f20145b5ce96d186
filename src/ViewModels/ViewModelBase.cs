using CommunityToolkit.Mvvm.ComponentModel;

namespace RENVENIA.ViewModels;

/// <summary>
/// The base of every view model: property change notification from the MVVM toolkit.
/// </summary>
public abstract class ViewModelBase : ObservableObject
{
}
