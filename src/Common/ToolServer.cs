/*
 * Static dispatch state shared by all callers: the node count from the maxIndex app setting,
 * round-robin cursors for feature and compute nodes, and Keys, which maps each case ID to the
 * compute node holding it. The two cursor methods return nothing; callers read fcIndex or cnIndex
 * after calling them.
 */
using FRS.Entity;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;

namespace FRS.Common
{
    /// <summary>
    /// 节点调度状态
    /// </summary>
    public static class ToolServer
    {
        /// <summary>节点数量（App.config 的 maxIndex）</summary>
        public static int maxIndex = Convert.ToInt32(ConfigurationManager.AppSettings["maxIndex"]);
        /// <summary>当前特征节点序号</summary>
        public static int fcIndex;
        /// <summary>当前计算节点序号</summary>
        public static int cnIndex;
        /// <summary>档案所在计算节点</summary>
        public static List<KeyId> Keys = new List<KeyId>();

        /// <summary>
        /// 档案所在计算节点序号，未记录时返回null
        /// </summary>
        public static string GetKeyServerIndex(string id)
        {
            lock (Keys)
            {
                // If an ID appears twice, the first entry wins.
                KeyId key = Keys.FirstOrDefault(m => m.Id == id);
                return key == null ? null : key.ServerIndex;
            }
        }

        /// <summary>
        /// 轮询下一个特征节点（1..maxIndex）
        /// </summary>
        public static void GetFcServerIndex()
        {
            // Cycles through 1..maxIndex: with maxIndex 3 the field goes 0→1→2→3→1, and a maxIndex
            // of 0 throws DivideByZeroException.
            fcIndex = fcIndex % maxIndex + 1;
        }

        /// <summary>
        /// 轮询下一个计算节点（1..maxIndex）
        /// </summary>
        public static void GetCnServerIndex()
        {
            cnIndex = cnIndex % maxIndex + 1;
        }
    }
}
