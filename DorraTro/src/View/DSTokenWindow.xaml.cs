/*
 * Code-behind for the token window: once its XAML is loaded, a new DSTokenModel becomes the source
 * for its bindings.
 */
using DorraTro.ViewModel;
using System.Windows;

namespace DorraTro.View
{
    /// <summary>
    /// Interaction logic for DSTokenWindow.xaml
    /// </summary>
    public partial class DSTokenWindow : Window
    {
        public DSTokenWindow()
        {
            InitializeComponent();
            DataContext = new DSTokenModel();
        }
    }
}
