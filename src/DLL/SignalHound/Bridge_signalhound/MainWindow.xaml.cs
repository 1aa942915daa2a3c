/*
 * Main window that drives the device through one SignalHound wrapper, which it shares with a
 * BackGroundThread. On load it restores the saved ini path, parses that preset and shows its sweep
 * settings. Connect opens the device and, if the sweep is small enough, starts the thread. The
 * thread's StateUpdate events recolour the status box and show a local IPv4 address. Stop and
 * close tear things down, and close also saves the ini path and ends the process.
 */
using Bridge_signalhound.background;
using Bridge_signalhound.utils;
using Bridge_signalhound.wrapper;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Net.Http.Headers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using static Bridge_signalhound.background.BackGroundThread;

namespace Bridge_signalhound;


public partial class MainWindow : Window
{
    private SignalHound signalHound;
    private BackGroundThread backGroundThread;
    /// <summary>
    /// Null when no help window is open; Help_Click creates one only then, and OnHelpClosed resets
    /// it on Closing.
    /// </summary>
    private HelpWindow? helpWindow;
    /// <summary>
    /// Non-null while a popup is shown; CreatePopup drops new messages until OnPopupClosed clears
    /// it.
    /// </summary>
    private Popup? popup;

    public MainWindow()
    {
        InitializeComponent();
        
        signalHound = new SignalHound();
        backGroundThread = new BackGroundThread();
        // Assigned before any Start call, so the thread and this window share one wrapper and thus
        // the device handle that Connect opens.
        backGroundThread.signalHound = signalHound;
        backGroundThread.StateUpdate += HandleStateUpdate;
    }

    public static void Log(string text)
    {
        Console.WriteLine(text);
    }

    public void Connect_Click(object Sender, RoutedEventArgs e)
    {
        // Both buttons stay disabled while connected; each failure path below goes through
        // Stop_Click, which re-enables them.
        button_connect.IsEnabled = false;
        button_load.IsEnabled = false;

        if (signalHound.Connect())
        {
            text_nbpts.Text = signalHound.GetNumberOfPoints().ToString();

            // Sweeps over 1500 points are refused: Connect has already opened the device, so
            // Stop_Click closes it again and the thread is never started. With 1501 points the
            // popup shows; with 1500 the thread starts.
            if (signalHound.GetNumberOfPoints() > 1500) 
            {
                CreatePopup("Too many points per sweep, increase the RBW on Spike.");
                Stop_Click(Sender, e);
            }
            else
                backGroundThread.Start();
        }
        else
        {
            CreatePopup("Device is already connected or not plugged.");
            Stop_Click(Sender, e);
        }
    }

    /// <summary>
    /// Frequency getters return unit-scaled text such as 106.6MHz. If ReadIni returns early, the
    /// wrapper's previous values are shown again.
    /// </summary>
    private void LoadIni()
    {
        signalHound.ReadIni();
        text_start.Text = signalHound.GetStart();
        text_stop.Text = signalHound.GetStop();
        text_span.Text = signalHound.GetSpan();
        text_center.Text = signalHound.GetCenter();
        text_RBW.Text = signalHound.GetRBW();
        text_VBW.Text = signalHound.GetVBW();
        text_att.Text = signalHound.GetAtt();
    }

    public void Load_Click(object Sender, RoutedEventArgs e)
    {
        string filename = OpenFileIniDialog();
        if (filename == null || filename.Trim().Length == 0)
            return;
        signalHound.inipath = filename.Trim();

        text_path_box.Text = signalHound.inipath;

        // To show the end of a long path, reset the scroll, put the caret after the last
        // character, then scroll to that caret's right edge.
        text_path_box.ScrollToHorizontalOffset(0);
        text_path_box.CaretIndex = text_path_box.Text.Length;
        var rect = text_path_box.GetRectFromCharacterIndex(text_path_box.CaretIndex);
        text_path_box.ScrollToHorizontalOffset(rect.Right);

        LoadIni();
    }

    /// <summary>
    /// Disconnect does nothing when no handle is open, so this also serves as the reset after a
    /// failed Connect.
    /// </summary>
    public void Stop_Click(object Sender, RoutedEventArgs e)
    {
        button_stop.IsEnabled = false;
        button_connect.IsEnabled = true;
        button_load.IsEnabled = true;
        output_ip.Background = Brushes.Red;

        signalHound.Disconnect();
    }

    private string OpenFileIniDialog()
    {
        OpenFileDialog openFileDialog = new OpenFileDialog();
        openFileDialog.DefaultExt = ".ini";
        openFileDialog.Filter = "Spike User Presets (*.ini)|*.ini";
        bool? result = openFileDialog.ShowDialog();
        if (result == true)
        {
            return openFileDialog.FileName;
        }
        return "";
    }

    public void HandleStateUpdate(Object Sender, StateEventArgs eventArgs)
    {
        // UI controls may only be touched on the window's dispatcher, so the update is posted
        // there. Status is green while running and red when not; yellow overrides both when a
        // client is connected.
        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
            new System.Threading.SendOrPostCallback(
            delegate (object data)
            {
                if (eventArgs.isRunning)
                {
                    button_stop.IsEnabled = true;
                    output_ip.Background = Brushes.Green;

                    // Keeps the last IPv4 address whose final octet is not exactly 1: one ending
                    // in .1 is skipped, while .10 or .21 is kept. If none qualifies, the text is
                    // left as it was.
                    var host = System.Net.Dns.GetHostEntry(System.Net.Dns.GetHostName());
                    string? ipadress = null;
                    foreach (var addr in host.AddressList)
                    {
                        if (addr.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                        {
                            var ipStr = addr.ToString();
                            var lastone = ipStr.LastIndexOf(".");
                            var end = ipStr.Substring(lastone + 1);

                            if (end.Length != 1 || !end.Equals("1")) //ignore the first ip, often not the correct one.
                                ipadress = ipStr;
                        }
                    }
                    if (ipadress != null)
                        output_ip.Text = ipadress;
                }
                else
                {
                    button_stop.IsEnabled = false;
                    button_connect.IsEnabled = true;
                    output_ip.Background = Brushes.Red;
                }

                if (eventArgs.isConnectedToClient)
                    output_ip.Background = Brushes.Yellow;

            }), null);
    }

    private void Window_KeyUp(object sender, KeyEventArgs e)
    {
  
    }

    private void Load_MouseUp(object sender, MouseButtonEventArgs e)
    {
        if (e.ChangedButton == MouseButton.Left)
            this.Load_Click(sender, e);
    }

    private void Window_MouseDown(object sender, MouseButtonEventArgs e)
    {
        if(e.ChangedButton == MouseButton.Left)
            this.DragMove();
    }

    /// <summary>
    /// Closes the thread, then the device, then saves the ini path under the key ReadSettings reads
    /// back. Environment.Exit ends the process, taking any open popup or help window with it.
    /// </summary>
    public void OnClosed(object sender, EventArgs e)
    {
        backGroundThread.Close();
        signalHound.Disconnect();
        Save.WriteSettings(new Dictionary<string, string>()
        {
            ["ini_path"] = signalHound.inipath
        });

        Environment.Exit(Environment.ExitCode);
    }

    public void OnClickDismiss(object Sender, RoutedEventArgs e)
    {
        this.OnClosed(Sender, e);
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        
        // ReadSettings always includes ini_path, defaulting to the executable's folder, so this
        // lookup cannot miss. A folder fails ReadIni's File.Exists check, leaving the built-in
        // values displayed.
        Dictionary<string, string> dict = Save.ReadSettings();
        signalHound.inipath = dict["ini_path"];

        text_path_box.Text = signalHound.inipath;

        text_path_box.ScrollToHorizontalOffset(0);
        text_path_box.CaretIndex = text_path_box.Text.Length;
        var rect = text_path_box.GetRectFromCharacterIndex(text_path_box.CaretIndex);
        Log(rect.ToString() + " " + text_path_box.CaretIndex);
        text_path_box.ScrollToHorizontalOffset(rect.Right);

        LoadIni();
    }

    public void CreatePopup(string text)
    {
        if (this.popup != null)
            return;

        this.popup = new Popup(text);
        // Anchors the popup at the connect button's top-left corner in screen coordinates.
        var point = button_connect.PointToScreen(new Point(0, 0));
        this.popup.Left = point.X;
        this.popup.Top = point.Y;
        this.popup.Closing += OnPopupClosed;
        this.popup.Show();
    }

    public void OnPopupClosed(object sender, EventArgs e)
    {
        this.popup = null;
    }

    public void Help_Click(object Sender, RoutedEventArgs e)
    {
        if(helpWindow == null)
        {
            helpWindow = new HelpWindow();
            helpWindow.Closing += OnHelpClosed;
            helpWindow.Show();
        }
    }

    public void OnHelpClosed(object sender, EventArgs e)
    {
        helpWindow = null;
    }
}
