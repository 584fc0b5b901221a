/*
 * Hosts CCService on the endpoints App.config gives it, prints each address, then parks the main
 * thread forever so the host stays open.
 */
using System;
using System.ServiceModel;
using System.Threading;

namespace FRS.CC
{
    /// <summary>
    /// 调度中心宿主
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// 按 App.config 启动调度中心服务，直到进程被结束
        /// </summary>
        public static void Main()
        {
            ServiceHost host = new ServiceHost(typeof(CCService));
            host.Open();
            foreach (var endpoint in host.Description.Endpoints)
            {
                Console.WriteLine("调度中心已启动：" + endpoint.Address);
            }
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
