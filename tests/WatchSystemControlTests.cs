/*
 * Tests WatchSystemControl against the System.Management classes that run files of WMI_SERVICE_DIR
 * as services. Each test gets a fresh temporary folder holding MediaGateway and Watched scripts
 * and an empty MediaGateway.config. The tests see a service only through its process id: they kill
 * processes and wait for a new id to show a restart, or for zero to show none. Parallel runs are
 * disabled because the environment variable, the process table and port 4686 are shared by the
 * whole process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Net.Sockets;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using WatchServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class WatchSystemControlTests : IDisposable
{
    static string[] s_strServices = new string[] { "MediaGateway", "Watched" };
    string m_strDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
    WatchSystemControl m_sysCtrl = new WatchSystemControl();

    public WatchSystemControlTests()
    {
        Directory.CreateDirectory(m_strDir);
        foreach (string strName in s_strServices)
        {
            // exec replaces the shell with sleep, so killing the recorded process really ends the
            // service.
            File.WriteAllText(Path.Combine(m_strDir, strName), "#!/bin/sh\nexec sleep 600\n");
            Process.Start("chmod", "+x " + Path.Combine(m_strDir, strName)).WaitForExit();
        }
        File.WriteAllText(Path.Combine(m_strDir, "MediaGateway.config"), "");
        Environment.SetEnvironmentVariable("WMI_SERVICE_DIR", m_strDir);
    }

    public void Dispose()
    {
        // The server stops before the services do, so its watch cannot start them again while the
        // folder is being deleted.
        m_sysCtrl.StopServer();
        foreach (string strName in s_strServices)
            Service(strName).InvokeMethod("StopService", null, null);
        Directory.Delete(m_strDir, true);
    }

    static ManagementObject Service(string strName)
    {
        return new ManagementObject(new ManagementPath("Win32_Service.Name='" + strName + "'"));
    }

    static uint GetPid(string strName)
    {
        return (uint)Service(strName)["ProcessId"];
    }

    // Waits for the service to run under a process id other than iOldPid, and returns that id.
    static uint WaitForNewPid(string strName, uint iOldPid)
    {
        for (int iTry = 0; iTry < 50; iTry++)
        {
            uint iPid = GetPid(strName);
            // Comparing with iOldPid tells a restart apart from the old process still being seen.
            // Fifty tries of 100 ms allow about five seconds.
            if (iPid != 0 && iPid != iOldPid)
                return iPid;
            Thread.Sleep(100);
        }
        throw new System.TimeoutException(strName + " was not started");
    }

    static void Kill(string strName)
    {
        Process oProcess = Process.GetProcessById((int)GetPid(strName));
        oProcess.Kill();
        oProcess.WaitForExit();
    }

    // Sends a command to port 4686 and waits until the service has handled it and closed the connection.
    static void Send(string strCmd)
    {
        // A refused connection is retried every 100 ms while the server may still be opening the
        // port. After 50 retries the exception filter lets the SocketException escape.
        for (int iTry = 0; ; iTry++)
        {
            try
            {
                using (TcpClient oClient = new TcpClient("127.0.0.1", 4686))
                {
                    byte[] byCmd = Encoding.UTF8.GetBytes(strCmd);
                    oClient.GetStream().Write(byCmd, 0, byCmd.Length);
                    oClient.GetStream().Read(new byte[1], 0, 1);
                    return;
                }
            }
            catch (SocketException) when (iTry < 50)
            {
                Thread.Sleep(100);
            }
        }
    }

    [Fact]
    public void WatchStartsStoppedServicesAgain()
    {
        m_sysCtrl.StartServer();
        WaitForNewPid("MediaGateway", 0);
        uint iPid = WaitForNewPid("Watched", 0);
        Kill("Watched");
        WaitForNewPid("Watched", iPid);
    }

    [Fact]
    public void TestKillsMediaGatewayAndWatchStartsItAgain()
    {
        m_sysCtrl.StartServer();
        uint iPid = WaitForNewPid("MediaGateway", 0);
        // Test is expected to kill MediaGateway, and the watch then brings it back under a new id.
        m_sysCtrl.Test();
        WaitForNewPid("MediaGateway", iPid);
    }

    [Fact]
    public void TcpCommandsStopAndStartTheWatch()
    {
        m_sysCtrl.StartServer();
        uint iPid = WaitForNewPid("MediaGateway", 0);
        WaitForNewPid("Watched", 0);

        // The watch is stopped for Watched only, so after both are killed just MediaGateway comes
        // back. A name that is not installed must not break the server.
        Send("/StopService #Watched");
        Send("/StopService #NotInstalled");
        // Commands are taken from this machine alone: the port is not open on its other addresses.
        Assert.Throws<SocketException>(() => new TcpClient("127.0.0.2", 4686).Close());
        Kill("Watched");
        Kill("MediaGateway");
        WaitForNewPid("MediaGateway", iPid);
        Assert.Equal(0u, GetPid("Watched"));

        Send("/StartService #Watched");
        WaitForNewPid("Watched", 0);

        // These two commands turn the watch off and on for all services at once. The off state is
        // checked two seconds after both are killed.
        Send("/stop_iPOLiS");
        Kill("Watched");
        Kill("MediaGateway");
        Thread.Sleep(2000);
        Assert.Equal(0u, GetPid("MediaGateway"));
        Assert.Equal(0u, GetPid("Watched"));

        Send("/start_iPOLiS");
        WaitForNewPid("MediaGateway", 0);
        WaitForNewPid("Watched", 0);
    }

    [Fact]
    public void SettingsChangeRestartsMediaGatewayWhileEnabled()
    {
        m_sysCtrl.StartServer();
        uint iPid = WaitForNewPid("MediaGateway", 0);
        File.AppendAllText(Path.Combine(m_strDir, "MediaGateway.config"), "<configuration/>");
        iPid = WaitForNewPid("MediaGateway", iPid);

        // With its watch stopped, a config change must leave the same process id running.
        Send("/StopService #MediaGateway");
        File.AppendAllText(Path.Combine(m_strDir, "MediaGateway.config"), "<configuration/>");
        Thread.Sleep(2000);
        Assert.Equal(iPid, GetPid("MediaGateway"));
    }

    [Fact]
    public void SetServiceStartModeRecordsTheMode()
    {
        m_sysCtrl.StartServer();
        Assert.True(m_sysCtrl.SetServiceStartMode("MediaGateway", ServiceStartMode.Disabled));
        Assert.Equal("Disabled", Service("MediaGateway")["StartMode"]);
        // A service that is not installed gives false.
        Assert.False(m_sysCtrl.SetServiceStartMode("NotInstalled", ServiceStartMode.Automatic));
    }
}
