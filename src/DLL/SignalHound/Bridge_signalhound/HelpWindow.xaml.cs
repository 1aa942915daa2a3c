/*
 * Help window that closes from its dismiss handler and can be dragged by pressing the left mouse
 * button anywhere on it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Bridge_signalhound;

public partial class HelpWindow : Window
{
    public HelpWindow()
    {
        InitializeComponent();
    }

    public void OnClickDismiss(object Sender, RoutedEventArgs e)
    {
        Close();
    }

    private void Window_MouseDown(object sender, MouseButtonEventArgs e)
    {
        if (e.ChangedButton == MouseButton.Left)
            this.DragMove();
    }
}
