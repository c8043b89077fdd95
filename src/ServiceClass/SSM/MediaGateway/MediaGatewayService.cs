/*
 * Adds to the base watch a restart of MediaGateway whenever its config file changes, unless
 * m_bEnable is false. The file is the service's executable path with .config appended.
 */
using System;
using System.IO;

namespace ServiceClass.SSM.MediaGateway
{
    public class MediaGatewayService : BaseServiceClass
    {
        public const string SERVICE_NAME = "MediaGateway";
        FileSystemWatcher m_fsWatcher;

        public MediaGatewayService() : base(SERVICE_NAME)
        {
        }

        public void StartFileSysWatcher()
        {
            // PathName may be quoted, so quotes are trimmed before appending; "C:\x\mg.exe" gives
            // C:\x\mg.exe.config.
            string strConfig = Convert.ToString(m_oService["PathName"]).Trim('"') + ".config";
            m_fsWatcher = new FileSystemWatcher(Path.GetDirectoryName(strConfig), Path.GetFileName(strConfig));
            m_fsWatcher.Changed += OnConfigChanged;
            m_fsWatcher.EnableRaisingEvents = true;
        }

        void OnConfigChanged(object sender, FileSystemEventArgs e)
        {
            // Holding the base lock keeps a watch tick from running between the stop and the
            // start.
            lock (m_oService)
            {
                if (!m_bEnable)
                    return;
                m_oService.InvokeMethod("StopService", null, null);
                m_oService.InvokeMethod("StartService", null, null);
            }
        }

        public override void Release()
        {
            if (m_fsWatcher != null)
                m_fsWatcher.Dispose();
            base.Release();
        }
    }
}
