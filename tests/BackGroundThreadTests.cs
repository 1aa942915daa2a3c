/*
 * Starts the bridge with a freshly created SignalHound and expects the first reported state,
 * within three seconds, to be not running. It then closes the bridge and binds port 5025 itself to
 * show that the worker released the port.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Bridge_signalhound.background;
using Bridge_signalhound.wrapper;
using Xunit;

namespace Bridge_signalhound.Tests;

public class BackGroundThreadTests
{
    [Fact]
    public async Task Start_WithoutAConnectedDevice_ReportsNotRunningAndLetsGoOfThePort()
    {
        var reported = new TaskCompletionSource<BackGroundThread.StateEventArgs>();
        var bridge = new BackGroundThread { signalHound = new SignalHound() };
        // TrySetResult keeps only the first state reported and ignores later ones.
        bridge.StateUpdate += (sender, state) => reported.TrySetResult(state);

        bridge.Start();

        Assert.False((await reported.Task.WaitAsync(TimeSpan.FromSeconds(3))).isRunning);
        bridge.Close();
        var listener = new TcpListener(IPAddress.Any, 5025);
        listener.Start();
        listener.Stop();
    }
}
