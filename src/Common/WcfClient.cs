/*
 * Opens a single-use WCF channel to the client endpoint whose configured name is the node kind
 * plus its index, runs the caller's action on it and closes it, so every call builds and tears
 * down its own ChannelFactory.
 */
using System;
using System.ServiceModel;

namespace FRS.Common
{
    /// <summary>
    /// 节点调用
    /// </summary>
    public static class WcfClient
    {
        /// <summary>
        /// 调用特征节点
        /// </summary>
        /// <param name="action">调用内容</param>
        /// <param name="index">节点序号</param>
        public static void UseServiceFC<T>(Action<T> action, string index)
        {
            // Index "2" selects the endpoint named FC2.
            UseService(action, "FC" + index);
        }

        /// <summary>
        /// 调用计算节点
        /// </summary>
        /// <param name="action">调用内容</param>
        /// <param name="index">节点序号</param>
        public static void UseServiceCN<T>(Action<T> action, string index)
        {
            UseService(action, "CN" + index);
        }

        /// <summary>
        /// 按 App.config 的客户端终结点打开通道、调用并关闭；出错时中止通道并抛出
        /// </summary>
        private static void UseService<T>(Action<T> action, string endpointName)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(endpointName);
            T channel = factory.CreateChannel();
            try
            {
                // If the action or either Close throws, the catch aborts channel and factory and
                // rethrows the same exception to the caller.
                action(channel);
                ((IClientChannel)channel).Close();
                factory.Close();
            }
            catch
            {
                ((IClientChannel)channel).Abort();
                factory.Abort();
                throw;
            }
        }
    }
}
