using System.Windows.Controls;

namespace EvriNex.View
{
    /// <summary>
    /// MenuBar.xaml の相互作用ロジック
    /// 各項目は MainWindow のコマンドを発行する。
    /// </summary>
    public partial class MenuBar : UserControl
    {
        public MenuBar()
        {
            InitializeComponent();
        }
    }
}
