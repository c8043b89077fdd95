/*
 * Registers the service with Windows during installation. RunInstaller marks this class for
 * discovery by the install tools. The constructor adds a process installer that runs the service
 * as LocalSystem and a service installer that sets the names and start mode.
 */
using System.Configuration.Install;
using System.ServiceProcess;
using System.ComponentModel;

namespace WatchServices
{
    [RunInstaller(true)]
    public class WatchServiceInstaller : Installer
    {
        private System.ComponentModel.IContainer components;

        public WatchServiceInstaller()
        {
            ServiceProcessInstaller serviceProcessInstaller =
                               new ServiceProcessInstaller();
            ServiceInstaller serviceInstaller = new ServiceInstaller();

            //#1 Access
            serviceProcessInstaller.Account = ServiceAccount.LocalSystem;

            //#2 Info
            serviceInstaller.DisplayName = "SSM Watch Services Manager";
            // Manual start means the service does not run at boot until it is started or its start
            // mode is changed.
            serviceInstaller.StartType = ServiceStartMode.Manual;
            // ServiceName is the key the service control manager uses to identify the registered
            // service.
            serviceInstaller.ServiceName = "SSM Watch Services Manager";

            // Both installers are needed: the process installer supplies the account for the
            // executable, and the service installer supplies the per-service settings.
            Installers.Add(serviceProcessInstaller);
            Installers.Add(serviceInstaller);
        }
        /// <summary>
        /// 清除正在使用的所有资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region 组件设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }

        #endregion
    }
}
