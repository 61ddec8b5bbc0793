using System.Linq;
using Xunit;

namespace DorviDor.Tests
{
    /// <summary>A drug's brief and detail, rating and favourites.</summary>
    public class DrugTests
    {
        static string[] Open(string abbreviation, params string[] more) =>
            Phone.Login("doctor", "Cancel", "type DrugName/txtSelectKey " + abbreviation, "key DrugName/txtSelectKey Enter", "select DrugName/listBox 0")
                .Concat(more).ToArray();

        [Fact]
        public void BriefShowsTheSectionsAsText()
        {
            string output = Phone.Last(Phone.Run(Phone.NewHome(), Phone.Server, Open("ASPL")));
            Assert.StartsWith("==== DrugInfo ====\n阿司匹林\n  [0] 通用名 | 乙酰水杨酸\n  [1] 适应症 | 用于发热、头痛、关节痛；小剂量用于预防 血栓。\n  [2] 是否OTC | 是\n  [3] FDA妊娠药物分级 | 调查或市场经验等研究显示", output);
            Assert.Contains("[appbar 0] 添加收藏\n[appbar 1] 药品评分", output);
        }

        [Fact]
        public void DetailIsDecryptedAndScrolledToTheTappedSection()
        {
            string output = Phone.Last(Phone.Run(Phone.NewHome(), Phone.Server, Open("ASPL", "select listBox 1")));
            Assert.Contains("阿司匹林\n(滚动到第1项)\n  成分 | 本品主要成分为乙酰水杨酸。\n  适应症 | 用于普通感冒", output);
            Assert.Contains("  用法用量 | 解热镇痛 | 一次0.3～0.6g，一日3次。 | 抗血栓 | 一日75～100mg。\n  不良反应 | 胃肠道反应<常见>，可见出血倾向。", output);
        }

        [Fact]
        public void DetailThatWillNotDecryptGoesBack()
        {
            string output = Phone.Run(Phone.NewHome(), Phone.OtherServer.Value, Phone.Login("doctor",
                "type DrugName/txtSelectKey ASPL", "key DrugName/txtSelectKey Enter", "select DrugName/listBox 0", "select listBox 1", "OK"));
            Assert.Contains("[对话框] 解密失败。", output);
            Assert.StartsWith("==== DrugInfo ====\n阿司匹林\n  [0] 通用名", Phone.Last(output));
        }

        [Fact]
        public void PhysicianRatesADrugOnce()
        {
            string home = Phone.NewHome();
            string output = Phone.Run(home, Phone.Server, Open("BLF", "appbar 药品评分", "tap 确定", "appbar 药品评分", "back",
                "appbar 药品评分", "tap starMark/star4", "tap 确定", "OK"));
            Assert.Contains("> tap 确定\n==== DrugInfo ====\n布洛芬\n  [0] 英文名", output);
            Assert.Contains("> back\n==== DrugInfo ====", output);
            Assert.Contains("药品评分\n<starMark/star1> ★\n<starMark/star2> ★\n<starMark/star3> ★\n<starMark/star4> ★\n<starMark/star5> ☆", output);
            Assert.Contains("[对话框] 药品评分: 确定要将布洛芬评为4分吗？\n注意：评分后将无法更改和再次评分。", output);
            string last = Phone.Last(output);
            Assert.Contains("  [2] 医师评分（满分5） | 4\n", last);
            Assert.DoesNotContain("[appbar 1]", last);

            // The rating cleared the cached one, so the drug opened again knows it is rated.
            output = Phone.Run(home, Phone.Server, "Cancel", "type DrugName/txtSelectKey BLF", "key DrugName/txtSelectKey Enter", "select DrugName/listBox 0", "select listBox 2", "OK");
            Assert.Contains("[对话框] 您已对该药品进行过评分。", output);
        }

        [Fact]
        public void ARatingTheServerRefusesIsReported()
        {
            string output = Phone.Run(Phone.NewHome(), Phone.Answering("/api/set-rate", "{\"success\":false}"),
                Open("ASPL", "appbar 药品评分", "tap starMark/star4", "tap 确定", "OK", "OK"));
            Assert.Contains("[对话框] 评分失败", output);
            Assert.Contains("[appbar 1] 药品评分", Phone.Last(output));
        }

        [Fact]
        public void OnlyAnIdentifiedPhysicianMayRate()
        {
            Phone.Run(Phone.NewHome(), Phone.Server, Open("DYXAJF", "appbar 药品评分", "tap starMark/star2", "tap 确定", "OK"));
            string output = Phone.Run(Phone.NewHome(), Phone.Server, Phone.Login("patient", "Cancel",
                "type DrugName/txtSelectKey DYXAJF", "key DrugName/txtSelectKey Enter", "select DrugName/listBox 0", "select listBox 2", "OK"));
            Assert.Contains("  [2] 医师评分（满分5） | 2\n", output);
            Assert.Contains("[对话框] 需要通过医师认证才能对药品进行评分。", output);
            Assert.DoesNotContain("[appbar 1]", output);
        }

        [Fact]
        public void FavouritesAreKeptAndComeBackOnTheNextLogin()
        {
            string output = Phone.Run(Phone.NewHome(), Phone.Server, Open("DGX", "appbar 0", "back", "menu 我的收藏", "select listBox 0",
                "back", "back", "back", "OK"));
            Assert.Contains("> appbar 0\n==== DrugInfo ====\n地高辛", output);
            Assert.Contains("==== DrugCollection ====\n我的收藏\n  [0] 地高辛", output);
            Assert.Contains("> select listBox 0\n==== DrugInfo ====\n地高辛", output);
            Assert.Contains("[appbar 0] 取消收藏\n", output);
            Assert.EndsWith("[程序已退出]", output.Trim());

            output = Phone.Run(Phone.NewHome(), Phone.Server, Phone.Login("doctor", "Cancel", "menu 我的收藏", "select listBox 0", "appbar 0", "back"));
            Assert.Contains("==== DrugCollection ====\n我的收藏\n  [0] 地高辛", output);
            Assert.Contains("[appbar 0] 添加收藏\n", output);
            Assert.Equal("==== DrugCollection ====\n我的收藏", Phone.Last(output).Trim());
        }
    }
}
