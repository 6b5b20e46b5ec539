using DorraTro.ViewModel;
using System.Windows;

namespace DorraTro.View
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            // The view model reloads this WebView2 when a file is rendered again to the same page.
            DataContext = new MainViewModel { WebView = webView };
        }

        private void EmailSetting_Click(object sender, RoutedEventArgs e)
        {
            new EmailSettingWindow().ShowDialog();
        }
    }
}
