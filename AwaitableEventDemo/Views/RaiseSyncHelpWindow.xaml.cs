/*
 * Code-behind for a help window that only loads its XAML-defined content; MainWindow opens it as a
 * dialog.
 */
using System.Windows;
using System.Windows.Controls;

namespace AwaitableEventDemo.Views
{
    /// <summary>
    /// RaiseSyncHelpWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class RaiseSyncHelpWindow : Window
    {
        public RaiseSyncHelpWindow()
        {
            InitializeComponent();
        }
    }
}
