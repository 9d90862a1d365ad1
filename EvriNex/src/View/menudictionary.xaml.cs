/*
 * Code-behind for a XAML resource dictionary; its constructor adds no logic of its own.
 */
using System.Windows;
using System.Windows.Controls;
using EvriNex.ViewModel;

namespace EvriNex.View
{
    /// <summary>
    /// MenuDictionary.xaml に対するインタラクション ロジック
    /// </summary>
    public partial class MenuDictionary : ResourceDictionary
    {
        public MenuDictionary()
        {
        }
    }
}
