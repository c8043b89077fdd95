/*
 * Keeps one Windows service running through WMI. Once watching starts, it fetches the service
 * every second and starts it again whenever it is found stopped while m_bEnable is true. The lock
 * on m_oService makes the timer callback, the start and stop of the watch, and restarts in
 * subclasses run one at a time.
 */
using System;
using System.Management;
using System.Threading;

namespace ServiceClass
{
    public class BaseServiceClass
    {
        public bool m_bEnable = true;
        protected ManagementObject m_oService;
        string m_strName;
        Timer m_tmWatch;

        public BaseServiceClass(string strName)
        {
            m_strName = strName;
            // Backslashes and single quotes are escaped so the name stays inside the quoted key;
            // for example a'b becomes a\'b.
            m_oService = new ManagementObject(new ManagementPath(string.Format("Win32_Service.Name='{0}'", strName.Replace("\\", "\\\\").Replace("'", "\\'"))));
            try
            {
                m_oService.Get();
            }
            catch (ManagementException)
            {
                m_oService.Dispose();
                // The object is disposed before rethrowing, since the caller never gets an
                // instance it could release.
                throw;
            }
        }

        public string GetServiceName
        {
            get { return m_strName; }
        }

        public void StartWatchService()
        {
            lock (m_oService)
            {
                if (m_tmWatch == null)
                    m_tmWatch = new Timer(CheckService, null, 0, 1000);
            }
        }

        public void StopWatchService()
        {
            lock (m_oService)
            {
                if (m_tmWatch != null)
                    m_tmWatch.Dispose();
                m_tmWatch = null;
            }
        }

        void CheckService(object oState)
        {
            lock (m_oService)
            {
                try
                {
                    m_oService.Get();
                    // m_tmWatch is checked again because a callback already queued can run after
                    // StopWatchService. Errors only go to the trace, and the next tick tries
                    // again.
                    if (m_tmWatch != null && m_bEnable && Convert.ToString(m_oService["State"]) == "Stopped")
                        m_oService.InvokeMethod("StartService", null, null);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine(ex.Message);
                }
            }
        }

        public virtual void Release()
        {
            // The watch stops first, so no tick uses the WMI object after it is disposed.
            StopWatchService();
            m_oService.Dispose();
        }
    }
}
