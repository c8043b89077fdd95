/*
 * Wraps the watch logic as a Windows service. Starting the service starts the command listener and
 * the service watchers of one control object, and stopping the service stops them.
 */
using System.ComponentModel;
using System.ServiceProcess;

namespace WatchServices
{
    public class Service1 : System.ServiceProcess.ServiceBase
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// The control object is created once with the service object, so OnStop stops exactly what
        /// OnStart started.
        /// </summary>
        private WatchSystemControl m_sysCtrl = new WatchSystemControl();

        public Service1()
        {
            // 该调用是设计器所必需的。
            InitializeComponent();           
        }

        /// <summary>
        /// 设置具体的操作，以便服务可以执行它的工作。
        /// </summary>
        protected override void OnStart(string[] args)
        {
            // The TCP listener runs on its own thread, so this call does not wait for incoming
            // commands.
            m_sysCtrl.StartServer();         
        }

        /// <summary>
        /// 停止此服务。
        /// </summary>
        protected override void OnStop()
        {
            m_sysCtrl.StopServer();
           
        }

        /// <summary> 
        /// 清理所有正在使用的资源。
        /// </summary>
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
            this.ServiceName = "SSM Watch Service";
        }
        #endregion
    }
}
