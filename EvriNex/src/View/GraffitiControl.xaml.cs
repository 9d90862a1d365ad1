/*
 * Code-behind for a user control whose only logic is loading its XAML-defined layout through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using EvriNex.Model;

namespace EvriNex.View
{
    /// <summary>
    /// GraffitiControl.xaml の相互作用ロジック
    /// </summary>
    public partial class GraffitiControl : UserControl
    {
        #region コンストラクタ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public GraffitiControl()
        {
            InitializeComponent();
        }


        #endregion
    }
}
