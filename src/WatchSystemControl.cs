/*
 * Coordinates the watched services and the command listener. StartServer loads the
 * installed-service list, starts the file watcher on media gateway entries, registers
 * GetMsgFromOutSide as the TCP callback, starts the listener and then starts watching every listed
 * service. Commands arrive on the listener thread and start or stop watching for one named service
 * or for all of them. StopServer must follow StartServer, because it uses the listener created
 * there. Test and SetServiceStartMode read or change Windows services through WMI's Win32_Service
 * class.
 */
using System;
using System.Collections.Generic;
using ServiceClass;
using System.Diagnostics;
using System.Net.Sockets;
using System.ServiceProcess;

namespace WatchServices
{
    public class WatchSystemControl
    {
        /// <summary>
        /// init replaces this list with the installed services, and both the caller's thread and
        /// the listener thread then read it.
        /// </summary>
        List<BaseServiceClass> m_lstBaseServie = new List<BaseServiceClass>();
        TCPConnection m_TcpConnection;
        
        void init()
        {
            m_lstBaseServie = SystemControl.GetInstalledServices();

            for (int iIdx = 0; iIdx < m_lstBaseServie.Count; iIdx++)
            {
                // The check is an exact type match, so a subclass of MediaGatewayService would not
                // get the file watcher.
                if (m_lstBaseServie[iIdx].GetType() == typeof(ServiceClass.SSM.MediaGateway.MediaGatewayService))
                {
                    ((ServiceClass.SSM.MediaGateway.MediaGatewayService)m_lstBaseServie[iIdx]).StartFileSysWatcher();
                }
            }

            // The callback is registered before the listener thread starts, so no message can
            // reach an unset delegate.
            m_TcpConnection = new TCPConnection();
            m_TcpConnection.RegisterCallback(GetMsgFromOutSide);
            m_TcpConnection.StartServer();
        }

        public void StartServer()
        {
            init();

            // Watching starts after the listener is running, so a command can arrive before every
            // service is being watched.
            for (int iIdx = 0; iIdx < m_lstBaseServie.Count; iIdx++)
            {
                m_lstBaseServie[iIdx].StartWatchService();
            }
        }

        public void StopServer()
        {
            // The listener stops first, so no command can restart a service while the list is
            // being torn down.
            m_TcpConnection.StopServer();

            for (int iIdx = 0; iIdx < m_lstBaseServie.Count; iIdx++)
            {
                m_lstBaseServie[iIdx].StopWatchService();
                // Release follows StopWatchService for each entry.
                m_lstBaseServie[iIdx].Release();
            }
        }

        public void Test()
        {
            // Looks up the service's WMI instance by name. ProcessId is 0 when the service is not
            // running, and then no process is killed.
            System.Management.ManagementObject oManObject = new System.Management.ManagementObject(new System.Management.ManagementPath(string.Format("Win32_Service.Name='{0}'", ServiceClass.SSM.MediaGateway.MediaGatewayService.SERVICE_NAME)));
            int iProcessId = Convert.ToInt32(oManObject["ProcessId"]);
            oManObject.Dispose();
            if (iProcessId != 0)
                Process.GetProcessById(iProcessId).Kill();
        }

        public bool SetServiceStartMode(string strServiceName, ServiceStartMode svcStartMode)
        {
            System.Management.ManagementObject oManObject = null;
            try
            {
                // Backslashes and single quotes are escaped because the key value sits inside
                // single quotes in the WMI path. For example, a'b becomes a\'b, and null becomes
                // an empty name.
                string strEscapedName = (strServiceName ?? "").Replace("\\", "\\\\").Replace("'", "\\'");
                System.Management.ManagementPath oPath = new System.Management.ManagementPath(string.Format("Win32_Service.Name='{0}'", strEscapedName));
                if(oPath != null)
                {
                    oManObject = new System.Management.ManagementObject(oPath);
                    // Only StartMode is filled in among Change's parameters, so the service's
                    // other settings are left as they are.
                    System.Management.ManagementBaseObject oInPar = oManObject.GetMethodParameters("Change");
                    if(svcStartMode == ServiceStartMode.Automatic)
                        oInPar["StartMode"] = "Automatic";
                    else if(svcStartMode == ServiceStartMode.Disabled)
                        oInPar["StartMode"] = "Disabled";
                    else if(svcStartMode == ServiceStartMode.Manual)
                        oInPar["StartMode"] = "Manual";
                    else
                        System.Diagnostics.Debug.Assert(false, "SetServiceStartMode : ServiceStartMode Type is incorrect InputType");
                    // For any mode other than these three, StartMode stays unset and Change is
                    // still invoked.
                    System.Management.ManagementBaseObject oOutPar = oManObject.InvokeMethod("Change", oInPar, null);
                    // Win32_Service.Change returns 0 on success, and any other code makes this
                    // method return false.
                    if (Convert.ToInt32(oOutPar.Properties["ReturnValue"].Value) != 0)
                    {
                        oManObject.Dispose();
                        return false;
                    }
                    oManObject.Dispose();
                    return true;
                }
            }
            catch (Exception)
            {
                // Any WMI failure, such as an unknown service name, is reported as false rather
                // than thrown.
                if (oManObject != null)
                    oManObject.Dispose();
                return false;
            }
            return false;
        }

        void GetMsgFromOutSide(string strCmd)
        {
            // Commands are matched by substring in this order, so a message that contains both
            // /StopService and /StartService is treated as a stop.
            Trace.WriteLine(strCmd);

            if (strCmd.IndexOf("/StopService") >= 0)
            {
                // For example, "/StopService #Foo#x" becomes "Foo#x" and is split into "Foo" and
                // "x". Only "Foo" is compared, exactly, against each service name.
                string strTmp = strCmd.Replace("/StopService #", "").Trim();
                string[] strResult = strTmp.Split('#');
                if (strResult[0] == null)
                    return;

                for (int iIdx = 0; iIdx < m_lstBaseServie.Count; iIdx++)
                {
                    if (m_lstBaseServie[iIdx].GetServiceName == strResult[0])
                    {
                        // Clearing m_bEnable comes before stopping, and every listed entry with
                        // that name is affected.
                        m_lstBaseServie[iIdx].m_bEnable = false;
                        m_lstBaseServie[iIdx].StopWatchService();
                    }
                }

                return;
            }
            else if (strCmd.IndexOf("/StartService") >= 0)
            {
                string strTmp = strCmd.Replace("/StartService #", "").Trim();
                string[] strResult = strTmp.Split('#');
                if (strResult[0] == null)
                    return;

                for (int iIdx = 0; iIdx < m_lstBaseServie.Count; iIdx++)
                {
                    if (m_lstBaseServie[iIdx].GetServiceName == strResult[0])
                    {
                        // m_bEnable is set before starting, which reverses a previous /StopService
                        // for that name.
                        m_lstBaseServie[iIdx].m_bEnable = true;
                        m_lstBaseServie[iIdx].StartWatchService();
                    }
                }
                return;
            }
            else if (strCmd.IndexOf("/start_iPOLiS") >= 0)
            {
                // This command starts watching every listed service and leaves m_bEnable
                // unchanged.
                for (int iIdx = 0; iIdx < m_lstBaseServie.Count; iIdx++)
                {
                    m_lstBaseServie[iIdx].StartWatchService();
                }
                return;
            }
            else if (strCmd.IndexOf("/stop_iPOLiS") >= 0)
            {
                for (int iIdx = 0; iIdx < m_lstBaseServie.Count; iIdx++)
                {
                    // Stops watching every listed service without clearing m_bEnable, so a later
                    // start-all command resumes them.
                    m_lstBaseServie[iIdx].StopWatchService();
                }
                return;
            }            
        }
    }
}
