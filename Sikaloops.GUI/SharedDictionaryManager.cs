/*
 * Loads the assembly's Resources.xaml into a ResourceDictionary on first access and hands back
 * that same cached instance on later reads.
 */
using System;
using System.Windows;

namespace Sikaloops.GUI
{
    static class SharedDictionaryManager
    {
        static ResourceDictionary _sharedDictionary;
        internal static ResourceDictionary SharedDictionary
        {
            get
            {
                if (_sharedDictionary == null)
                {
                    // A relative component URI that points at the Resources.xaml inside the
                    // Sikaloops.GUI assembly.
                    Uri resourceLocater = new Uri("/Sikaloops.GUI;component/Resources.xaml", UriKind.Relative);
                    _sharedDictionary =
                          (ResourceDictionary)Application.LoadComponent(resourceLocater);
                }
                return _sharedDictionary;
            }
        }
    }
}
