/*
 * Runs a background thread that listens on TCP port 5025 and serves one client at a time while the
 * device stays connected. It answers each newline-terminated query with a device value. Start goes
 * through Close so that any earlier thread has finished before a new one begins. Run, Serve and
 * Answer all execute on that thread and recheck IsRunning between waits of 100 ms, so Close or a
 * device disconnect ends them. StateUpdate is raised from that thread in three forms: running with
 * no client, running with a client, and not running once the listener stops.
 */
using Bridge_signalhound.wrapper;
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Bridge_signalhound.background;

/// <summary>
/// The bridge: a SCPI-style server on TCP port 5025 that answers a client's queries with the
/// settings and the trace of the Signal Hound, for as long as the device is connected.
/// </summary>
public class BackGroundThread
{
    private const int Port = 5025;

    public SignalHound? signalHound;
    public event EventHandler<StateEventArgs>? StateUpdate;

    private Thread? thread;
    /// <summary>
    /// Volatile so that the worker thread sees the flag Close sets from another thread.
    /// </summary>
    private volatile Boolean closing;

    public class StateEventArgs : EventArgs
    {
        public Boolean isRunning;
        public Boolean isConnectedToClient;
    }

    public void Start()
    {
        // The earlier worker must exit and release the port before the new listener binds it.
        Close();
        this.closing = false;
        this.thread = new Thread(Run) { IsBackground = true };
        this.thread.Start();
    }

    public void Close()
    {
        this.closing = true;
        this.thread?.Join();
    }

    private Boolean IsRunning()
    {
        return !this.closing && this.signalHound != null && this.signalHound.IsConnect();
    }

    private void Run()
    {
        var listener = new TcpListener(IPAddress.Any, Port);
        try
        {
            // A SocketException, such as the port already being bound, ends Run quietly; finally
            // still stops the listener and reports not running.
            listener.Start();
            // Without a connected device the loop is skipped, and the only report is the
            // not-running one from finally.
            if (IsRunning())
                Report(true, false);
            while (IsRunning())
            {
                // Checking Pending keeps AcceptTcpClient from blocking, so the closing flag is
                // seen within 100 ms. A client is served inline, so no other client is accepted
                // until it leaves.
                if (listener.Pending())
                    Serve(listener.AcceptTcpClient());
                else
                    Thread.Sleep(100);
            }
        }
        catch (SocketException)
        {
        }
        finally
        {
            listener.Stop();
            Report(false, false);
        }
    }

    private void Serve(TcpClient client)
    {
        Report(true, true);
        var socket = client.Client;
        var buffer = new byte[1024];
        var line = new StringBuilder();
        try
        {
            while (IsRunning())
            {
                // Poll waits up to 100000 microseconds (100 ms), so IsRunning is rechecked even
                // while the client is silent.
                if (!socket.Poll(100000, SelectMode.SelectRead))
                    continue;
                int length = socket.Receive(buffer);
                // Receiving zero bytes means the client closed its side.
                if (length == 0)
                    break;
                foreach (char c in Encoding.ASCII.GetString(buffer, 0, length))
                {
                    // Text is split on '\n', and a partial line stays in the builder across
                    // receives. A '\r' before the '\n' is kept here and later removed by Trim in
                    // Answer.
                    if (c != '\n')
                    {
                        line.Append(c);
                        continue;
                    }
                    var answer = Answer(line.ToString());
                    line.Clear();
                    if (answer != null)
                        socket.Send(answer);
                }
            }
        }
        catch (SocketException)
        {
        }
        client.Close();
        // Only a still-running bridge goes back to waiting; otherwise Run's finally reports the
        // stop.
        if (IsRunning())
            Report(true, false);
    }

    private byte[]? Answer(string line)
    {
        // Only the first word counts, leading colons are dropped and case is ignored, so
        // ":freq:cent? 1\r" becomes "FREQ:CENT?".
        var query = line.Trim().Split(' ')[0].TrimStart(':').ToUpperInvariant();
        // The trace bytes are sent exactly as returned, with no newline added.
        if (query == "TRAC?" || query == "TRAC:DATA?")
            return this.signalHound!.GetTrace();

        string? text = query switch
        {
            "FREQ:STAR?" => this.signalHound!.GetStart(true),
            "FREQ:STOP?" => this.signalHound!.GetStop(true),
            "FREQ:CENT?" => this.signalHound!.GetCenter(true),
            "FREQ:SPAN?" => this.signalHound!.GetSpan(true),
            "BAND?" => this.signalHound!.GetRBW(true),
            "BAND:VID?" => this.signalHound!.GetVBW(true),
            "INP:ATT?" => this.signalHound!.GetAtt(),
            "SWE:POIN?" => this.signalHound!.GetNumberOfPoints().ToString(),
            _ => null
        };
        // An unknown query yields null, so Serve sends nothing back for it.
        return text == null ? null : Encoding.ASCII.GetBytes(text + "\n");
    }

    private void Report(Boolean isRunning, Boolean isConnectedToClient)
    {
        StateUpdate?.Invoke(this, new StateEventArgs { isRunning = isRunning, isConnectedToClient = isConnectedToClient });
    }
}
