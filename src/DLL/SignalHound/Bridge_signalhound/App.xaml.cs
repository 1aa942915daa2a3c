using System.Windows;

namespace Bridge_signalhound;

/// <summary>
/// Interaction logic for App.xaml
/// </summary>
public partial class App : Application
{
    
}
