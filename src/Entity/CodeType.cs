namespace FRS.Entity
{
    /// <summary>
    /// 返回码
    /// </summary>
    public enum CodeType
    {
        /// <summary>成功</summary>
        Success,
        /// <summary>失败</summary>
        Fail,
        /// <summary>参数错误</summary>
        ParamError,
        /// <summary>未找到人脸</summary>
        FaceError,
        /// <summary>计算节点添加失败</summary>
        AddTimplateFail,
        /// <summary>计算节点删除失败</summary>
        DeleteTimplateFail,
        /// <summary>ID不存在</summary>
        NotKeyId,
        /// <summary>比对失败</summary>
        VerifyFail
    }
}
