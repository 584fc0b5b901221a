// 替身（stand-in）：在 src/App.config 列出的每个特征节点、计算节点客户端终结点上启动替身节点。
using FRS.CN;
using FRS.FC;
using System;
using System.Configuration;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using System.Threading;

namespace FRS.Stubs
{
    /// <summary>
    /// 替身节点宿主
    /// </summary>
    public static class Nodes
    {
        /// <summary>
        /// 按客户端终结点逐个启动替身节点
        /// </summary>
        public static void Start()
        {
            ClientSection client = (ClientSection)ConfigurationManager.GetSection("system.serviceModel/client");
            foreach (ChannelEndpointElement endpoint in client.Endpoints)
            {
                ServiceHost host;
                Type contract;
                if (endpoint.Contract == typeof(IFCService).FullName)
                {
                    host = new ServiceHost(new FcNode());
                    contract = typeof(IFCService);
                }
                else
                {
                    host = new ServiceHost(new CnNode());
                    contract = typeof(ICNService);
                }
                host.AddServiceEndpoint(contract, new BasicHttpBinding(endpoint.BindingConfiguration), endpoint.Address);
                host.Open();
                Console.WriteLine(endpoint.Name + " 替身节点已启动：" + endpoint.Address);
            }
        }

        /// <summary>
        /// 启动替身节点，直到进程被结束
        /// </summary>
        public static void Main()
        {
            Start();
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
