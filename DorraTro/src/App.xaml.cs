using DorraTro.ViewModel;
using System.Windows;

namespace DorraTro
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            View.MainWindow window = new View.MainWindow();
            window.Show();
            // A file handed to the program, as by opening it from Explorer, goes straight to the viewer.
            if (e.Args.Length > 0)
            {
                ((MainViewModel)window.DataContext).OpenXML(e.Args[0]);
            }
        }
    }
}
