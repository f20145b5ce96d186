/*
 * Switches the main window's page. Each view model type is created once through the supplied
 * factory and then cached, so a page keeps its state between visits.
 */
using System;
using System.Collections.Generic;
using RENVENIA.ViewModels;

namespace RENVENIA.Infrastructure
{
    public class NavigationService
    {
        private readonly MainViewModel _main;
        private readonly Func<Type, ViewModelBase> _factory;
        private readonly Dictionary<Type, ViewModelBase> _cache = new();

        public NavigationService(MainViewModel main, Func<Type, ViewModelBase> factory)
        {
            _main = main;
            _factory = factory;
        }

        public void NavigateTo<TViewModel>() where TViewModel : ViewModelBase
        {
            var t = typeof(TViewModel);
            // The factory is called only on the first visit to a type; later visits reuse the
            // cached instance.
            if (!_cache.TryGetValue(t, out var vm))
                _cache[t] = vm = _factory(t);

            _main.CurrentPage = vm;
        }
    }
}
