/*
 * Code-behind for the e-mail settings window: it loads its XAML, then makes a new
 * EmailSettingViewModel the source for its bindings.
 */
using DorraTro.ViewModel;
using System.Windows;

namespace DorraTro.View
{
    /// <summary>
    /// Interaction logic for EmailSettingWindow.xaml
    /// </summary>
    public partial class EmailSettingWindow : Window
    {
        public EmailSettingWindow()
        {
            InitializeComponent();
            DataContext = new EmailSettingViewModel();
        }
    }
}
