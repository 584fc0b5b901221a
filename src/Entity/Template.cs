namespace FRS.Entity
{
    /// <summary>
    /// 添加档案请求
    /// </summary>
    public class AddTemplateRequest
    {
        /// <summary>档案ID</summary>
        public string CaseId { get; set; }
        /// <summary>分组</summary>
        public int GroupId { get; set; }
        /// <summary>图片</summary>
        public byte[] Img { get; set; }
    }

    /// <summary>
    /// 档案模板
    /// </summary>
    public class Template
    {
        /// <summary>档案ID</summary>
        public string CaseId { get; set; }
        /// <summary>分组</summary>
        public int GroupId { get; set; }
        /// <summary>特征</summary>
        public byte[] Feature { get; set; }
    }

    /// <summary>
    /// 范围条件
    /// </summary>
    public class CaseProperty
    {
        /// <summary>分组："*" 为全部，否则为逗号分隔的分组号</summary>
        public string GroupId { get; set; }
    }

    /// <summary>
    /// 档案所在计算节点
    /// </summary>
    public class KeyId
    {
        /// <summary>档案ID</summary>
        public string Id { get; set; }
        /// <summary>计算节点序号</summary>
        public string ServerIndex { get; set; }
    }
}
