/*
 * Drives CCService through real WCF calls to stub feature and compute nodes. Node contents and
 * ToolServer.Keys persist across tests in one process, so each test uses its own case IDs, image
 * texts and groups. Expected scores follow from the stub's byte histogram and cosine similarity.
 */
using FRS.Common;
using FRS.Entity;
using FRS.Stubs;
using System.Linq;
using System.Text;
using Xunit;

namespace FRS.CC.Tests
{
    /// <summary>
    /// 经替身节点与真实 WCF 调用测试调度中心
    /// </summary>
    public class CCServiceTests
    {
        /// <summary>
        /// Runs once before the first test of this class, so each configured client endpoint gets
        /// one stub node per process.
        /// </summary>
        static CCServiceTests()
        {
            Nodes.Start();
        }

        /// <summary>
        /// 以 PNG 文件头开头的测试图片，内容不同则特征不同
        /// </summary>
        private static byte[] Image(string content)
        {
            // The PNG signature lets the stub feature node accept the bytes; identical text gives
            // identical histograms and a score of 1.
            return new byte[] { 0x89, 0x50, 0x4E, 0x47 }.Concat(Encoding.UTF8.GetBytes(content)).ToArray();
        }

        private static AddTemplateResopnse Add(string caseId, int groupId, byte[] img)
        {
            return new CCService().AddTemplate(new AddTemplateRequest() { CaseId = caseId, GroupId = groupId, Img = img });
        }

        [Fact]
        public void AddTemplate_EnrolsOnComputeNodesInTurn()
        {
            // Both adds must succeed and be recorded in ToolServer.Keys against different compute
            // node indices.
            AddTemplateResopnse first = Add("add-1", 1, Image("add one"));
            AddTemplateResopnse second = Add("add-2", 1, Image("add two"));

            Assert.Equal((int)CodeType.Success, first.Code);
            Assert.Equal("add-2", second.CaseId);
            Assert.NotEqual(ToolServer.Keys.Single(m => m.Id == "add-1").ServerIndex, ToolServer.Keys.Single(m => m.Id == "add-2").ServerIndex);
        }

        [Fact]
        public void DeleteTemplate_RemovesFromItsNode()
        {
            // Re-adding del-1 must still succeed; a copy left on any node would score 1 against
            // the same image and make the later 0.999 Identify find it.
            Add("del-1", 2, Image("delete me"));
            Assert.Equal((int)CodeType.Success, Add("del-1", 2, Image("delete me")).Code);

            Assert.Equal((int)CodeType.Success, new CCService().DeleteTemplate("del-1").Code);
            IdentifyResopnse after = new CCService().Identify(Image("delete me"), 0.999f, 50, new CaseProperty() { GroupId = "*" });
            Assert.DoesNotContain(after.Matches, m => m.CaseId == "del-1");
            Assert.Equal((int)CodeType.NotKeyId, new CCService().DeleteTemplate("del-1").Code);
        }

        [Fact]
        public void Verify_ScoresTwoImages()
        {
            VerifyResopnse same = new CCService().Verify(Image("verify a"), Image("verify a"));
            VerifyResopnse other = new CCService().Verify(Image("verify a"), Image("something else entirely"));

            Assert.Equal((int)CodeType.Success, same.Code);
            // Equal bytes give equal histograms, so the score must be 1 to five decimals.
            Assert.Equal(1, same.Score, 5);
            Assert.Equal((int)CodeType.Success, other.Code);
            // Histograms are nonnegative and both share the four PNG header bytes, so the cosine
            // is above 0; different texts keep it below 1.
            Assert.InRange(other.Score, 0.01, 0.99);
        }

        [Fact]
        public void VerifyToId_ScoresImageAgainstEnrolledCase()
        {
            Add("vid-1", 3, Image("enrolled face"));
            Add("vid-2", 3, Image("enrolled on the next node"));

            VerifyResopnse same = new CCService().VerifyToId(Image("enrolled face"), "vid-1");
            VerifyResopnse other = new CCService().VerifyToId(Image("enrolled face"), "vid-2");

            Assert.Equal((int)CodeType.Success, same.Code);
            Assert.Equal(1, same.Score, 5);
            Assert.Equal((int)CodeType.Success, other.Code);
            Assert.InRange(other.Score, 0.01, 0.99);
        }

        [Fact]
        public void Identify_MergesBestOfAllNodesWithinGroups()
        {
            // The query's byte counts are 1 for each of the 4 header bytes plus
            // 2,1,2,1,3,1,1,1,1,1,1 for identify target, squares summing to 29; idf-2 and idf-3
            // each add one byte the query lacks, scoring sqrt(29/30) ≈ 0.983, idf-1 and idf-5
            // score 1, and idf-5 is excluded by its group 43.
            Add("idf-1", 41, Image("identify target"));
            Add("idf-2", 41, Image("identify target!"));
            Add("idf-3", 42, Image("identify targets"));
            Add("idf-4", 42, Image("unrelated person"));
            Add("idf-5", 43, Image("identify target"));
            CaseProperty groups = new CaseProperty() { GroupId = "41,42" };

            IdentifyResopnse response = new CCService().Identify(Image("identify target"), 0, 3, groups);

            Assert.Equal((int)CodeType.Success, response.Code);
            Assert.Equal(new[] { "idf-1", "idf-2", "idf-3" }, response.Matches.Select(m => m.CaseId).OrderBy(m => m));
            Assert.Equal("idf-1", response.Matches[0].CaseId);
            // The stub compute node leaves Rank at 0, so ranks 1 to 3 must be assigned after node
            // results are merged.
            Assert.Equal(new[] { 1, 2, 3 }, response.Matches.Select(m => m.Rank));
            Assert.True(response.Matches[1].Score >= response.Matches[2].Score);
            // At 0.999 only the exact copies idf-1 and idf-5 pass, across all groups.
            IdentifyResopnse all = new CCService().Identify(Image("identify target"), 0.999f, 50, new CaseProperty() { GroupId = "*" });
            Assert.Equal(new[] { "idf-1", "idf-5" }, all.Matches.Select(m => m.CaseId).OrderBy(m => m));
        }

        [Fact]
        public void ParameterErrors_AreRejectedBeforeAnyNode()
        {
            CCService service = new CCService();
            byte[] img = Image("param");
            CaseProperty all = new CaseProperty() { GroupId = "*" };

            // Each case must give ParamError: null request, blank ID, group 0, empty image, null
            // second image, empty ID.
            Assert.Equal((int)CodeType.ParamError, service.AddTemplate(null).Code);
            Assert.Equal((int)CodeType.ParamError, Add(" ", 1, img).Code);
            Assert.Equal((int)CodeType.ParamError, Add("p", 0, img).Code);
            Assert.Equal((int)CodeType.ParamError, Add("p", 1, new byte[0]).Code);
            Assert.Equal((int)CodeType.ParamError, service.DeleteTemplate(" ").Code);
            Assert.Equal((int)CodeType.ParamError, service.Verify(img, null).Code);
            Assert.Equal((int)CodeType.ParamError, service.VerifyToId(img, "").Code);
            // Threshold 1.5 and maxMatches 0 or 51 are rejected, while other tests pass 50; a null
            // CaseProperty or a non-numeric group also fails.
            Assert.Equal((int)CodeType.ParamError, service.Identify(img, 1.5f, 5, all).Code);
            Assert.Equal((int)CodeType.ParamError, service.Identify(img, 0, 0, all).Code);
            Assert.Equal((int)CodeType.ParamError, service.Identify(img, 0, 51, all).Code);
            Assert.Equal((int)CodeType.ParamError, service.Identify(img, 0, 5, null).Code);
            Assert.Equal((int)CodeType.ParamError, service.Identify(img, 0, 5, new CaseProperty() { GroupId = "1,x" }).Code);
        }

        [Fact]
        public void ImageWithoutFace_IsFaceError()
        {
            CCService service = new CCService();
            // These bytes carry no JPEG, PNG or BMP header, so the stub feature node returns null,
            // which must map to FaceError.
            byte[] noFace = Encoding.UTF8.GetBytes("not an image");

            Assert.Equal((int)CodeType.FaceError, Add("nf-1", 1, noFace).Code);
            Assert.DoesNotContain(ToolServer.Keys, m => m.Id == "nf-1");
            Assert.Equal("A未找到人脸", service.Verify(noFace, Image("b")).ErrorMessage);
            Assert.Equal("B未找到人脸", service.Verify(Image("a"), noFace).ErrorMessage);
            Assert.Equal((int)CodeType.FaceError, service.Identify(noFace, 0, 5, new CaseProperty() { GroupId = "*" }).Code);
        }

        [Fact]
        public void DeleteTemplate_OfUnknownId_IsNotKeyId()
        {
            Assert.Equal((int)CodeType.NotKeyId, new CCService().DeleteTemplate("never-added").Code);
        }
    }
}
