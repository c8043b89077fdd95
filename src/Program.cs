using System.ServiceProcess;

namespace WatchServices
{
    static class Program
    {
        /// <summary>
        /// 该应用程序的主入口点。
        /// </summary>
        static void Main()
        {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[] 
			{ 
				new Service1()
			};
            ServiceBase.Run(ServicesToRun);
        }
    }
}
