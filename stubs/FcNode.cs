// 替身（stand-in）：代替真实的人脸特征节点。不做人脸检测，只按图片字节计算特征，供调度中心运行与测试。
using FRS.FC;
using System;
using System.ServiceModel;

namespace FRS.Stubs
{
    /// <summary>
    /// 替身特征节点：特征为图片字节值的归一化直方图
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class FcNode : IFCService
    {
        /// <summary>
        /// 提取特征（字节形式）
        /// </summary>
        public byte[] GetByteFeature(byte[] img)
        {
            float[] feature = GetFloatFeature(img);
            if (feature == null)
                return null;
            byte[] bytes = new byte[feature.Length * sizeof(float)];
            Buffer.BlockCopy(feature, 0, bytes, 0, bytes.Length);
            return bytes;
        }

        /// <summary>
        /// 提取特征；不是 JPEG、PNG、BMP 图片时视为未找到人脸，返回null
        /// </summary>
        public float[] GetFloatFeature(byte[] img)
        {
            // No face is sought, unlike IFCService's contract: any JPEG, PNG or BMP header yields
            // a feature; only other bytes get null.
            if (!IsImage(img))
                return null;
            float[] feature = new float[256];
            foreach (byte b in img)
                feature[b]++;
            for (int i = 0; i < feature.Length; i++)
                feature[i] /= img.Length;
            return feature;
        }

        /// <summary>
        /// 按文件头判断是否为 JPEG、PNG、BMP
        /// </summary>
        private static bool IsImage(byte[] img)
        {
            if (img == null || img.Length < 4)
                return false;
            return (img[0] == 0xFF && img[1] == 0xD8 && img[2] == 0xFF)
                || (img[0] == 0x89 && img[1] == 0x50 && img[2] == 0x4E && img[3] == 0x47)
                || (img[0] == 0x42 && img[1] == 0x4D);
        }
    }
}
