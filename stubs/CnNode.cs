// 替身（stand-in）：代替真实的计算节点。在内存中保存插入本节点的模板，按余弦相似度比对。
using FRS.CN;
using FRS.Entity;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;

namespace FRS.Stubs
{
    /// <summary>
    /// 替身计算节点
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class CnNode : ICNService
    {
        private readonly ConcurrentDictionary<string, Template> templates = new ConcurrentDictionary<string, Template>();

        /// <summary>
        /// 添加模板
        /// </summary>
        public bool InsertTemplate(Template template)
        {
            templates[template.CaseId] = template;
            return true;
        }

        /// <summary>
        /// 删除模板，返回是否存在
        /// </summary>
        public bool DeleteTemplate(string Id)
        {
            Template removed;
            return templates.TryRemove(Id, out removed);
        }

        /// <summary>
        /// 余弦相似度
        /// </summary>
        public double Verify(float[] featureA, float[] featureB)
        {
            double dot = 0, normA = 0, normB = 0;
            for (int i = 0; i < featureA.Length; i++)
            {
                dot += featureA[i] * featureB[i];
                normA += featureA[i] * featureA[i];
                normB += featureB[i] * featureB[i];
            }
            return normA == 0 || normB == 0 ? 0 : dot / Math.Sqrt(normA * normB);
        }

        /// <summary>
        /// 在本节点的模板中按分组检索，分数不低于 threshold，由高到低取前 maxMatches 个
        /// </summary>
        public IdentifyResopnse Identify(float[] feature, float threshold, int maxMatches, CaseProperty dataAttributes)
        {
            string[] groups = dataAttributes.GroupId.Split(',');
            List<Matche> matches = templates.Values
                .Where(m => dataAttributes.GroupId == "*" || groups.Contains(m.GroupId.ToString()))
                .Select(m => new Matche() { CaseId = m.CaseId, Score = Verify(feature, ToFloat(m.Feature)) })
                .Where(m => m.Score >= threshold)
                .OrderByDescending(m => m.Score)
                .Take(maxMatches)
                .ToList();
            return new IdentifyResopnse() { Code = (int)CodeType.Success, Matches = matches };
        }

        /// <summary>
        /// 从本节点取档案特征，不存在时返回null
        /// </summary>
        public float[] GetFeature(string Id)
        {
            Template template;
            return templates.TryGetValue(Id, out template) ? ToFloat(template.Feature) : null;
        }

        private static float[] ToFloat(byte[] bytes)
        {
            float[] feature = new float[bytes.Length / sizeof(float)];
            Buffer.BlockCopy(bytes, 0, feature, 0, bytes.Length);
            return feature;
        }
    }
}
