using System.ServiceModel;

namespace FRS.FC
{
    /// <summary>
    /// 特征节点接口
    /// </summary>
    [ServiceContract]
    public interface IFCService
    {
        /// <summary>
        /// 提取特征（字节形式）
        /// </summary>
        /// <param name="img">图片</param>
        /// <returns>特征，未找到人脸时为null</returns>
        [OperationContract]
        byte[] GetByteFeature(byte[] img);
        /// <summary>
        /// 提取特征
        /// </summary>
        /// <param name="img">图片</param>
        /// <returns>特征，未找到人脸时为null</returns>
        [OperationContract]
        float[] GetFloatFeature(byte[] img);
    }
}
