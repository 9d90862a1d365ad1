/*
 * Base for view models: implements INotifyPropertyChanged and lets subclasses raise change events
 * for several property names in one call, in the order given, with nothing raised when no handler
 * is attached.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;

namespace EvriNex.ViewModel
{
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        internal void RaisePropertyChanged(params string[] names)
        {
            if (PropertyChanged != null)
            {
                foreach (var name in names)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(name));
                }
            }
        }


        /// <summary>
        /// Calls are removed at compile time unless DEBUG is defined; a name matching no public
        /// property throws ArgumentException.
        /// </summary>
        [Conditional("DEBUG")]
        private void CheckPropertyName(params string[] names)
        {
            var properties = GetType().GetProperties();
            foreach (var name in names)
            {
                if (properties.Where(p => p.Name == name).SingleOrDefault() == null)
                {
                    throw new ArgumentException(name);
                }
            }
        }

    }
}
