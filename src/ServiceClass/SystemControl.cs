/*
 * Builds the list of services to watch from the semicolon-separated Services app setting.
 * MediaGateway gets its subclass and every other name the base class.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Management;
using ServiceClass.SSM.MediaGateway;

namespace ServiceClass
{
    public class SystemControl
    {
        public static List<BaseServiceClass> GetInstalledServices()
        {
            List<BaseServiceClass> lstService = new List<BaseServiceClass>();
            string strServices = ConfigurationManager.AppSettings["Services"] ?? "";

            // Empty entries are dropped and names trimmed, so " A; ;B " yields A and B. A missing
            // setting gives an empty list. A name whose service cannot be fetched is left out.
            foreach (string strEntry in strServices.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string strName = strEntry.Trim();
                try
                {
                    if (strName == MediaGatewayService.SERVICE_NAME)
                        lstService.Add(new MediaGatewayService());
                    else
                        lstService.Add(new BaseServiceClass(strName));
                }
                catch (ManagementException)
                {
                    // 未安装的服务不在监视之列
                }
            }
            return lstService;
        }
    }
}
