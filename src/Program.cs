/*
 * Starts either a desktop test window, when the first argument is "/test", or the Windows service
 * that hosts the watch logic.
 */
using System.ServiceProcess;
using System.Windows.Forms;

namespace WatchServices
{
    static class Program
    {
        /// <summary>
        /// 该应用程序的主入口点。
        /// </summary>
        static void Main(string[] args)
        {
            if (args.Length > 0 && args[0] == "/test")
            {
                Application.Run(new TestForm());
                return;
            }
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[] 
			{ 
				new Service1()
			};
            // Blocks until the service control manager stops the service.
            ServiceBase.Run(ServicesToRun);
        }
    }
}
