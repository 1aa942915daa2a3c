/*
 * Message window showing the text passed to its constructor. It closes from its dismiss handler or
 * on any mouse press over the window, whichever button is used.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Bridge_signalhound;

public partial class Popup : Window
{
    public Popup(string text)
    {
        InitializeComponent();
        this.text_dialog.Text = text;
    }

    public void OnClickDismiss(Object Sender, RoutedEventArgs e)
    {
        this.Close();
    }

    private void Window_MouseDown(object sender, MouseButtonEventArgs e)
    {
        this.Close();
    }
}
