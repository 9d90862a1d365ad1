/*
 * Options dialog whose logic lives in an OptionViewModel set as DataContext and called through a
 * dynamic property. The view model loads the XmlSettings when the window loads, and saves only if
 * the dialog closes after OK set DialogResult to true.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.IO;
using EvriNex.ViewModel;

namespace EvriNex.View
{
    /// <summary>
    /// OptionWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class OptionWindow : Window
    {
        XmlSettings Settings;

        public OptionWindow()
        {
            DataContext = new OptionViewModel();
            InitializeComponent();
            Settings = new XmlSettings(new Model.tbpArgs());
        }

        /// <summary>
        /// Chains to the parameterless constructor so the view model and controls exist first, then
        /// replaces its default settings with the caller's.
        /// </summary>
        public OptionWindow(XmlSettings _settings)
            : this()
        {
            Settings = _settings;
        }

        private dynamic viewmodel { get { return DataContext; } }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            viewmodel.OptionLoad(Settings);
        }

        private void AssociationButton_Click(object sender, RoutedEventArgs e)
        {
            // The Windows Default Programs control panel page opens only when RegistryCheck, given
            // the owner window, returns true.
            if (viewmodel.RegistryCheck(Owner))
            {
                using (Process p = new Process())
                {
                    p.StartInfo = new ProcessStartInfo(
                        Path.Combine(Environment.SystemDirectory, "control.exe"),
                        "/name Microsoft.DefaultPrograms /page pageDefaultProgram");
                    p.Start();
                }
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing any other way leaves DialogResult unset, so nothing is saved.
            if (DialogResult == true)
                viewmodel.OptionSave();
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            this.Close();
        }
    }
}
