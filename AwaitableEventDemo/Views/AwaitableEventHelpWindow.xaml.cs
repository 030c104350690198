/*
 * Code-behind for a help window that only loads its XAML-defined content; MainWindow opens it as a
 * dialog.
 */
using System.Windows;
using System.Windows.Controls;

namespace AwaitableEventDemo.Views
{
    /// <summary>
    /// AwaitableEventHelpWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class AwaitableEventHelpWindow : Window
    {
        public AwaitableEventHelpWindow()
        {
            InitializeComponent();
        }
    }
}
