using System.Collections.Generic;

namespace FRS.Entity
{
    /// <summary>
    /// 添加档案结果
    /// </summary>
    public class AddTemplateResopnse
    {
        /// <summary>返回码</summary>
        public int Code { get; set; }
        /// <summary>错误信息</summary>
        public string ErrorMessage { get; set; }
        /// <summary>档案ID</summary>
        public string CaseId { get; set; }
    }

    /// <summary>
    /// 删除档案结果
    /// </summary>
    public class DeleteTemplateResopnse
    {
        /// <summary>返回码</summary>
        public int Code { get; set; }
        /// <summary>错误信息</summary>
        public string ErrorMessage { get; set; }
    }

    /// <summary>
    /// 比对结果
    /// </summary>
    public class VerifyResopnse
    {
        /// <summary>返回码</summary>
        public int Code { get; set; }
        /// <summary>错误信息</summary>
        public string ErrorMessage { get; set; }
        /// <summary>分数</summary>
        public double Score { get; set; }
    }

    /// <summary>
    /// 1:N结果
    /// </summary>
    public class IdentifyResopnse
    {
        /// <summary>返回码</summary>
        public int Code { get; set; }
        /// <summary>错误信息</summary>
        public string ErrorMessage { get; set; }
        /// <summary>命中列表</summary>
        public List<Matche> Matches { get; set; }
    }

    /// <summary>
    /// 1:N命中
    /// </summary>
    public class Matche
    {
        /// <summary>命中档案ID</summary>
        public string CaseId { get; set; }
        /// <summary>分数</summary>
        public double Score { get; set; }
        /// <summary>名次</summary>
        public int Rank { get; set; }
    }
}
