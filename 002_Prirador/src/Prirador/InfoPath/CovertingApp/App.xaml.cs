using System.Windows;

namespace Prirador.InfoPath.CovertingApp {
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application {
    }
}
