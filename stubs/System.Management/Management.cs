// Stand-in for Windows Management Instrumentation's Win32_Service, which this machine lacks.
// Its services are the executable files in the folder that the environment variable WMI_SERVICE_DIR
// names, a file's name being its service's name; it runs them as programs of this process.
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementException : Exception
    {
        public ManagementException(string strMessage) : base(strMessage) { }
    }

    public class InvokeMethodOptions
    {
    }

    public class ManagementPath
    {
        internal string m_strName;

        public ManagementPath(string strPath)
        {
            m_strName = Regex.Replace(Regex.Match(strPath, @"Name='((?:[^'\\]|\\.)*)'").Groups[1].Value, @"\\(.)", "$1");
        }
    }

    public class PropertyData
    {
        public object Value { get; set; }
    }

    public class ManagementBaseObject : IDisposable
    {
        public Dictionary<string, PropertyData> Properties { get; } = new Dictionary<string, PropertyData>();

        public virtual object this[string strName]
        {
            get { return Properties[strName].Value; }
            set { Properties[strName] = new PropertyData { Value = value }; }
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        static Dictionary<string, Process> s_dicProcess = new Dictionary<string, Process>();
        static Dictionary<string, object> s_dicStartMode = new Dictionary<string, object>();
        string m_strName;
        string m_strPath;

        public ManagementObject(ManagementPath oPath)
        {
            m_strName = oPath.m_strName;
            m_strPath = Path.GetFullPath(Path.Combine(Environment.GetEnvironmentVariable("WMI_SERVICE_DIR") ?? ".", m_strName));
        }

        public void Get()
        {
            if (m_strName == "" || Path.GetFileName(m_strName) != m_strName || !File.Exists(m_strPath))
                throw new ManagementException("Not found");
        }

        // The service's process while it runs, else null; callers hold the lock on s_dicProcess.
        Process GetRunningProcess()
        {
            Process oProcess;
            return s_dicProcess.TryGetValue(m_strPath, out oProcess) && !oProcess.HasExited ? oProcess : null;
        }

        public override object this[string strName]
        {
            // In this stub each read checks the process again. In WMI on Windows, properties keep
            // the values of the last Get until Get is called again. State here is only Running or
            // Stopped, never a pending state.
            get
            {
                Get();
                lock (s_dicProcess)
                {
                    Process oProcess = GetRunningProcess();
                    object oStartMode;
                    switch (strName)
                    {
                        case "State": return oProcess != null ? "Running" : "Stopped";
                        case "ProcessId": return oProcess != null ? (uint)oProcess.Id : 0u;
                        case "PathName": return m_strPath;
                        case "StartMode": return s_dicStartMode.TryGetValue(m_strPath, out oStartMode) ? oStartMode : "Manual";
                        default: return base[strName];
                    }
                }
            }
        }

        public ManagementBaseObject GetMethodParameters(string strMethod)
        {
            Get();
            return new ManagementBaseObject();
        }

        /// <summary>
        /// In this stub the reply always carries ReturnValue 0, even for starting a service that
        /// already runs. WMI on Windows reports a nonzero code there.
        /// </summary>
        public ManagementBaseObject InvokeMethod(string strMethod, ManagementBaseObject oInPar, InvokeMethodOptions oOptions)
        {
            Get();
            lock (s_dicProcess)
            {
                Process oProcess = GetRunningProcess();
                if (strMethod == "StartService" && oProcess == null)
                    s_dicProcess[m_strPath] = Process.Start(new ProcessStartInfo(m_strPath) { UseShellExecute = false });
                else if (strMethod == "StopService" && oProcess != null)
                {
                    oProcess.Kill();
                    oProcess.WaitForExit();
                }
                else if (strMethod == "Change")
                    s_dicStartMode[m_strPath] = oInPar["StartMode"];
            }
            ManagementBaseObject oOutPar = new ManagementBaseObject();
            oOutPar["ReturnValue"] = 0u;
            return oOutPar;
        }
    }
}
