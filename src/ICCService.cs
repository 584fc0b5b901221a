using FRS.Entity;
using System.ServiceModel;

namespace FRS.CC
{
    /// <summary>
    /// 调度中心接口
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Allowed)]
    public interface ICCService
    {
        /// <summary>
        /// 添加档案
        /// </summary>
        /// <param name="template">档案缓存</param>
        /// <returns>添加结果</returns>
        [OperationContract]
        AddTemplateResopnse AddTemplate(AddTemplateRequest template);
        /// <summary>
        /// 删除档案
        /// </summary>
        /// <param name="Id">档案ID</param>
        /// <returns>删除结果</returns>
        [OperationContract]
        DeleteTemplateResopnse DeleteTemplate(string Id);
        /// <summary>
        /// 图片比对
        /// </summary>
        /// <param name="imgA">图片A</param>
        /// <param name="imgB">图片B</param>
        /// <returns>比对结果</returns>
        [OperationContract]
        VerifyResopnse Verify(byte[] imgA, byte[] imgB);
        /// <summary>
        /// 图片与ID比对
        /// </summary>
        /// <param name="img">图片</param>
        /// <param name="Id">库ID</param>
        /// <returns>比对结果</returns>
        [OperationContract]
        VerifyResopnse VerifyToId(byte[] img, string Id);
        /// <summary>
        /// 1:N比对
        /// </summary>
        /// <param name="img">图片</param>
        /// <param name="threshold">最低分</param>
        /// <param name="maxMatches">结果集最大数量</param>
        /// <param name="dataAttributes">范围条件</param>
        /// <returns>1：N结果</returns>
        [OperationContract]
        IdentifyResopnse Identify(byte[] img, float threshold, int maxMatches, CaseProperty dataAttributes);
    }
}
