using FRS.Entity;
using System.ServiceModel;

namespace FRS.CN
{
    /// <summary>
    /// 计算节点接口
    /// </summary>
    [ServiceContract]
    public interface ICNService
    {
        /// <summary>
        /// 添加模板
        /// </summary>
        /// <param name="template">模板</param>
        /// <returns>是否成功</returns>
        [OperationContract]
        bool InsertTemplate(Template template);
        /// <summary>
        /// 删除模板
        /// </summary>
        /// <param name="Id">档案ID</param>
        /// <returns>是否存在并已删除</returns>
        [OperationContract]
        bool DeleteTemplate(string Id);
        /// <summary>
        /// 特征比对
        /// </summary>
        /// <param name="featureA">特征A</param>
        /// <param name="featureB">特征B</param>
        /// <returns>分数</returns>
        [OperationContract]
        double Verify(float[] featureA, float[] featureB);
        /// <summary>
        /// 1:N比对
        /// </summary>
        /// <param name="feature">特征</param>
        /// <param name="threshold">最低分</param>
        /// <param name="maxMatches">结果集最大数量</param>
        /// <param name="dataAttributes">范围条件</param>
        /// <returns>1：N结果</returns>
        [OperationContract]
        IdentifyResopnse Identify(float[] feature, float threshold, int maxMatches, CaseProperty dataAttributes);
        /// <summary>
        /// 获取库中特征
        /// </summary>
        /// <param name="Id">档案ID</param>
        /// <returns>特征，不存在时为null</returns>
        [OperationContract]
        float[] GetFeature(string Id);
    }
}
