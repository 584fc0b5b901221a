/*
 * Acts as a dispatcher between callers and two kinds of worker node. Images go to a feature node
 * through WcfClient.UseServiceFC to become face features. Storing, deleting, reading and scoring
 * features is done on compute nodes through WcfClient.UseServiceCN, and each call names its node
 * by an index string. Which compute node holds each stored CaseId is kept in the shared
 * ToolServer.Keys list: AddTemplate adds to it, while DeleteTemplate and VerifyToId read it to
 * route their calls. Every operation returns a response whose Code starts as Fail and is
 * overwritten on each exit path.
 */
using FRS.CN;
using FRS.Common;
using FRS.Entity;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
using FRS.FC;

namespace FRS.CC
{
    /// <summary>
    /// 调度中心接口
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall, UseSynchronizationContext = false, ConcurrencyMode = ConcurrencyMode.Multiple, AddressFilterMode = AddressFilterMode.Any)]
    public class CCService : ICCService
    {
        #region ICCService 成员

        /// <summary>
        /// 添加档案
        /// </summary>
        /// <param name="request">档案缓存</param>
        /// <returns>添加结果</returns>
        public AddTemplateResopnse AddTemplate(AddTemplateRequest request)
        {
            // Code is set to Fail before any check, so each return below must replace both Code
            // and ErrorMessage. The same pattern is used in every method here.
            AddTemplateResopnse response = new AddTemplateResopnse();
            response.Code = (int)CodeType.Fail;
            // The request needs a non-blank CaseId, a GroupId of at least 1 and a non-empty image.
            // Any one of these failing returns ParamError before any node is called.
            if (request == null || string.IsNullOrWhiteSpace(request.CaseId) || request.GroupId <= 0 || request.Img == null || request.Img.Length == 0)
            {
                response.Code = (int)CodeType.ParamError;
                response.ErrorMessage = "参数错误";
                return response;
            }
            // GetFcServerIndex is called before fcIndex is read, so the feature node used is
            // whatever index that call leaves in fcIndex.
            ToolServer.GetFcServerIndex();
            string fcServerIndex = ToolServer.fcIndex.ToString();
            byte[] feature = null;
            WcfClient.UseServiceFC<IFCService>(m =>
            {
                // The byte form of the feature is what the compute node stores. A null here is
                // read as no face in the image.
                feature = m.GetByteFeature(request.Img);
            }, fcServerIndex);
            if (feature == null)
            {
                response.Code = (int)CodeType.FaceError;
                response.ErrorMessage = "未找到人脸";
                return response;
            }
            Template template = new Template();
            template.CaseId = request.CaseId;
            template.GroupId = request.GroupId;
            template.Feature = feature;
            // A CaseId already in Keys goes back to the compute node recorded for it; any other
            // CaseId goes to the next compute node.
            ToolServer.GetCnServerIndex();
            string index = ToolServer.GetKeyServerIndex(request.CaseId) ?? ToolServer.cnIndex.ToString();
            // A false result or an exception from the node call turns into AddTimplateFail.
            bool result = false;
            try
            {
                WcfClient.UseServiceCN<ICNService>(m =>
                {
                    result = m.InsertTemplate(template);
                }, index);
            }
            catch
            {
                result = false;
                response.Code = (int)CodeType.AddTimplateFail;
                response.ErrorMessage = "计算节点添加失败";
                return response;
            }
            if (!result)
            {
                response.Code = (int)CodeType.AddTimplateFail;
                response.ErrorMessage = "计算节点添加失败";
                return response;
            }
            response.CaseId = request.CaseId;
            response.Code = (int)CodeType.Success;
            response.ErrorMessage = "建模成功";
            // Keys records which compute node holds each CaseId, and DeleteTemplate and VerifyToId
            // rely on it to route their calls. A repeated CaseId was sent to its recorded node.
            lock (ToolServer.Keys)
            {
                // The instance is per call with ConcurrencyMode.Multiple, so several AddTemplate
                // calls can reach this list at once. The lock plus the Any check keeps at most one
                // entry per CaseId, and the first recorded node wins.
                if (!ToolServer.Keys.Any(m => m.Id == response.CaseId))
                    ToolServer.Keys.Add(new KeyId() { Id = response.CaseId, ServerIndex = index });
            }
            return response;
        }
        /// <summary>
        /// 删除档案
        /// </summary>
        /// <param name="Id">档案ID</param>
        /// <returns>删除结果</returns>
        public DeleteTemplateResopnse DeleteTemplate(string Id)
        {
            DeleteTemplateResopnse response = new DeleteTemplateResopnse();
            response.Code = (int)CodeType.Fail;
            if (string.IsNullOrWhiteSpace(Id))
            {
                response.Code = (int)CodeType.ParamError;
                response.ErrorMessage = "参数错误";
                return response;
            }
            // GetKeyServerIndex gives null for an Id not in Keys. That case returns NotKeyId
            // without contacting any compute node.
            string serverIndex = ToolServer.GetKeyServerIndex(Id);
            if (serverIndex != null)
            {
                try
                {
                    bool result = false;
                    WcfClient.UseServiceCN<ICNService>(m =>
                    {
                        result = m.DeleteTemplate(Id);
                    }, serverIndex);
                    // A false result keeps the Keys entry and reports DeleteTimplateFail. On success
                    // the entry is removed, so the Id can be added again.
                    if (!result)
                    {
                        response.Code = (int)CodeType.DeleteTimplateFail;
                        response.ErrorMessage = "计算节点删除失败";
                        return response;
                    }
                    // The lock is taken here too, because AddTemplate may be changing the same
                    // list on another thread.
                    lock (ToolServer.Keys)
                        ToolServer.Keys.RemoveAll(m => m.Id == Id);
                    response.Code = (int)CodeType.Success;
                    response.ErrorMessage = "删除成功";
                    return response;
                }
                catch
                {
                    // An exception from the node call lands here and leaves Keys untouched, the
                    // same as a false result.
                    response.Code = (int)CodeType.DeleteTimplateFail;
                    response.ErrorMessage = "计算节点删除失败";
                    return response;
                }
            }
            else
            {
                response.Code = (int)CodeType.NotKeyId;
                response.ErrorMessage = "此ID不存在！";
                return response;
            }

        }
        /// <summary>
        /// 图片比对
        /// </summary>
        /// <param name="imgA">图片A</param>
        /// <param name="imgB">图片B</param>
        /// <returns>比对结果</returns>
        public VerifyResopnse Verify(byte[] imgA, byte[] imgB)
        {
            VerifyResopnse response = new VerifyResopnse();
            response.Code = (int)CodeType.Fail;
            if (imgA == null || imgA.Length == 0 || imgB == null || imgB.Length == 0)
            {
                response.Code = (int)CodeType.ParamError;
                response.ErrorMessage = "参数错误";
                return response;
            }
            // GetFcServerIndex is called once per image, so A and B can go to different feature
            // node indexes. Both host strings are read before the tasks start.
            ToolServer.GetFcServerIndex();
            string hostA = ToolServer.fcIndex.ToString();
            ToolServer.GetFcServerIndex();
            string hostB = ToolServer.fcIndex.ToString();
            float[] featureA = null;
            float[] featureB = null;
            // Each task writes only its own captured variable, and WaitAll is reached before
            // either is read. An exception inside either task comes out of WaitAll as an
            // AggregateException and is not caught in this method.
            Task taskA = Task.Factory.StartNew(() =>
            {
                WcfClient.UseServiceFC<IFCService>(m =>
                {
                    featureA = m.GetFloatFeature(imgA);
                }, hostA);
            });
            Task taskB = Task.Factory.StartNew(() =>
            {
                WcfClient.UseServiceFC<IFCService>(m =>
                {
                    featureB = m.GetFloatFeature(imgB);
                }, hostB);
            });
            Task.WaitAll(taskA, taskB);
            taskA.Dispose();
            taskB.Dispose();
            // A is checked first, so if neither image has a face the message names A.
            if (featureA == null)
            {
                response.Code = (int)CodeType.FaceError;
                response.ErrorMessage = "A未找到人脸";
                return response;
            }
            if (featureB == null)
            {
                response.Code = (int)CodeType.FaceError;
                response.ErrorMessage = "B未找到人脸";
                return response;
            }
            // Both features are passed in full, so the comparison does not depend on which compute
            // node stores what. Any index from GetCnServerIndex serves.
            ToolServer.GetCnServerIndex();
            string index = ToolServer.cnIndex.ToString();
            double score = 0;
            WcfClient.UseServiceCN<ICNService>(m =>
            {
                score = m.Verify(featureA, featureB);
            }, index);
            // Only a score of exactly 0 is reported as VerifyFail. Any other value is returned as
            // Score.
            if (score == 0)
            {
                response.Code = (int)CodeType.VerifyFail;
                response.ErrorMessage = "比对失败";
                return response;
            }
            response.Score = score;
            response.Code = (int)CodeType.Success;
            response.ErrorMessage = "比对成功";
            return response;
        }
        /// <summary>
        /// 1:N比对
        /// </summary>
        /// <param name="img">图片</param>
        /// <param name="threshold">最低分</param>
        /// <param name="maxMatches">结果集最大数量</param>
        /// <param name="dataAttributes">范围条件</param>
        /// <returns>1：N结果</returns>
        public IdentifyResopnse Identify(byte[] img, float threshold, int maxMatches, CaseProperty dataAttributes)
        {
            IdentifyResopnse response = new IdentifyResopnse();
            response.Code = (int)CodeType.Fail;
            // Only an upper bound is placed on threshold. maxMatches must lie in 1..50, and
            // dataAttributes must be present.
            if (img == null || img.Length == 0 || threshold > 1 || maxMatches < 1 || maxMatches > 50 || dataAttributes == null)
            {
                response.Code = (int)CodeType.ParamError;
                response.ErrorMessage = "参数错误";
                return response;
            }
            // "*" skips the group check. Any other value must be a comma list whose every item
            // converts to Int32: "3,7" passes, while "3,a" or "3,,7" throws and returns
            // ParamError. The converted array is discarded, so this step only validates.
            if (dataAttributes.GroupId != "*")
            {
                string[] groups = dataAttributes.GroupId.Split(',');
                try
                {
                    Array.ConvertAll(groups, m => Convert.ToInt32(m));
                }
                catch
                {
                    response.Code = (int)CodeType.ParamError;
                    response.ErrorMessage = "参数错误";
                    return response;
                }
            }
            ToolServer.GetFcServerIndex();
            string hostA = ToolServer.fcIndex.ToString();
            float[] feature = null;
            // Unlike AddTemplate, the search uses the float form of the feature, the same form
            // compute nodes take in Verify.
            WcfClient.UseServiceFC<IFCService>(m =>
            {
                feature = m.GetFloatFeature(img);
            }, hostA);
            if (feature == null)
            {
                response.Code = (int)CodeType.FaceError;
                response.ErrorMessage = "未找到人脸";
                return response;
            }
            ConcurrentBag<Matche> matches = new ConcurrentBag<Matche>();
            // Every compute node index from 1 to maxIndex inclusive is queried with the same
            // feature, threshold, maxMatches and filter. The bodies run on several threads, which
            // is why the results go into a ConcurrentBag.
            Parallel.For(1, ToolServer.maxIndex + 1, item =>
             {
                 IdentifyResopnse response_CN = null;
                 WcfClient.UseServiceCN<ICNService>(m =>
                 {
                     response_CN = m.Identify(feature, threshold, maxMatches, dataAttributes);

                 }, item.ToString());
                 // A node contributes only when its Code is Success and it returned at least one
                 // match. Any other node is skipped without failing the whole search.
                 if (response_CN.Code == (int)CodeType.Success && response_CN.Matches.Count > 0)
                 {
                     foreach (var match in response_CN.Matches)
                     {
                         matches.Add(match);
                     }
                 }
             });
            // Each node can return up to maxMatches, so the merged set is trimmed again. For
            // example, two nodes each returning 3 matches with maxMatches 3 give 6 candidates, and
            // the top 3 by score are kept and ranked 1, 2 and 3. The bag's order is arbitrary, so
            // among equal scores the order is not fixed.
            List<Matche> ms = matches.OrderByDescending(m => m.Score).Take(maxMatches).ToList();
            int rank = 1;
            foreach (var m in ms)
            {
                m.Rank = rank; rank++;
            }
            // When no node matched, the response still has Success with an empty Matches list.
            response.Matches = new List<Matche>();
            response.Matches.AddRange(ms);
            response.Code = (int)CodeType.Success;
            response.ErrorMessage = "比对成功";
            return response;
        }
        /// <summary>
        /// 图片与ID比对
        /// </summary>
        /// <param name="img">图片</param>
        /// <param name="Id">库ID</param>
        /// <returns>比对结果</returns>
        public VerifyResopnse VerifyToId(byte[] img, string Id)
        {
            VerifyResopnse response = new VerifyResopnse();
            response.Code = (int)CodeType.Fail;
            // Id must be non-blank, but it is not checked against Keys here. An unknown Id is
            // still sent to a compute node.
            if (img == null || img.Length == 0 || string.IsNullOrWhiteSpace(Id))
            {
                response.Code = (int)CodeType.ParamError;
                response.ErrorMessage = "参数错误";
                return response;
            }
            // Only hostA is used for a feature node. hostB is the compute node that Keys records
            // for Id; an Id not in Keys goes to the compute node the next feature node index names.
            ToolServer.GetFcServerIndex();
            string hostA = ToolServer.fcIndex.ToString();
            ToolServer.GetFcServerIndex();
            string hostB = ToolServer.GetKeyServerIndex(Id) ?? ToolServer.fcIndex.ToString();
            float[] featureA = null;
            float[] featureB = null;
            Task taskA = Task.Factory.StartNew(() =>
            {
                WcfClient.UseServiceFC<IFCService>(m =>
                {
                    featureA = m.GetFloatFeature(img);
                }, hostA);
            });
            // The stored feature for Id is read from hostB in parallel with extracting the image's
            // feature on hostA. A null from GetFeature is reported below with the B message.
            Task taskB = Task.Factory.StartNew(() =>
            {
                WcfClient.UseServiceCN<ICNService>(m =>
                {
                    featureB = m.GetFeature(Id);
                }, hostB);
            });
            Task.WaitAll(taskA, taskB);
            taskA.Dispose();
            taskB.Dispose();
            if (featureA == null)
            {
                response.Code = (int)CodeType.FaceError;
                response.ErrorMessage = "A未找到人脸";
                return response;
            }
            if (featureB == null)
            {
                response.Code = (int)CodeType.FaceError;
                response.ErrorMessage = "B未找到人脸";
                return response;
            }
            // Scoring goes to the compute node from GetCnServerIndex, which may differ from the
            // node that supplied featureB. It follows the same zero-score rule as Verify.
            ToolServer.GetCnServerIndex();
            string index = ToolServer.cnIndex.ToString();
            double score = 0;
            WcfClient.UseServiceCN<ICNService>(m =>
            {
                score = m.Verify(featureA, featureB);
            }, index);
            if (score == 0)
            {
                response.Code = (int)CodeType.VerifyFail;
                response.ErrorMessage = "比对失败";
                return response;
            }
            response.Score = score;
            response.Code = (int)CodeType.Success;
            response.ErrorMessage = "比对成功";
            return response;
        }

        #endregion
    }
}
