using System;
using System.IO;
using Xunit;

namespace DorviDor.Tests
{
    /// <summary>Search by name and by indication, paging, the category browser and the reply cache.</summary>
    public class SearchTests
    {
        [Fact]
        public void SearchByNameOrAbbreviationAfterAPauseOrEnter()
        {
            string output = Phone.Run(Phone.NewHome(), Phone.Server, Phone.Login("doctor", "Cancel",
                "type DrugName/txtSelectKey 阿", "wait 2", "type DrugName/txtSelectKey aspl", "wait 2",
                "type DrugName/txtSelectKey 卡托普利", "key DrugName/txtSelectKey Enter", "select DrugName/listBox 0"));
            Assert.Contains("*[DrugName/txtSelectKey] 阿\n适应症搜索", output);
            Assert.Contains("> wait 2\n[托盘] 加载中\n==== MainPage ====", output);
            Assert.Contains("*[DrugName/txtSelectKey] aspl\n  [0] 阿司匹林\n适应症搜索", output);
            Assert.Contains("[DrugName/txtSelectKey] 卡托普利\n  [0] 卡托普利\n适应症搜索", output);
            Assert.StartsWith("==== DrugInfo ====\n卡托普利", Phone.Last(output));
        }

        [Fact]
        public void ABodyThatIsNotTheServersJsonIsShownAsTheServerFailing()
        {
            foreach (string reply in new[] { "<html><body>502 Bad Gateway</body></html>", "{\"error\":\"busy\",\"message\":\"稍后\"}" })
            {
                string output = Phone.Run(Phone.NewHome(), Phone.Answering("/api/search-drugs", reply), Phone.Login("doctor", "Cancel",
                    "type DrugName/txtSelectKey ASPL", "key DrugName/txtSelectKey Enter", "OK"));
                Assert.Contains("[对话框] 服务器暂时无法访问，请稍后再试。", output);
                Assert.DoesNotContain("[托盘]", Phone.Last(output));
            }
        }

        [Fact]
        public void TooLongTextIsNotSearched()
        {
            string output = Phone.Run(Phone.NewHome(), Phone.Server, Phone.Login("doctor", "Cancel",
                "type Indication/txtSelectKey 高血压高血压高血压高血压高血压高血", "key Indication/txtSelectKey Enter"));
            Assert.DoesNotContain("[0]", output);
        }

        [Fact]
        public void SearchByIndicationPagesOnScrollAndANewSearchReplacesTheList()
        {
            string output = Phone.Run(Phone.NewHome(), Phone.Server, Phone.Login("doctor", "Cancel",
                "type Indication/txtSelectKey 高血压", "key Indication/txtSelectKey Enter", "scroll Indication/listBox",
                "scroll Indication/listBox", "type Indication/txtSelectKey 心衰", "key Indication/txtSelectKey Enter"));
            string[] screens = output.Split("> scroll");
            Assert.Contains("[19] 比索洛尔", screens[0]);
            Assert.DoesNotContain("[20]", screens[0]);
            Assert.Contains("[20] 阿替洛尔", screens[1]);
            Assert.Contains("[25] 螺内酯\n[menu 0]", screens[2]);
            Assert.Contains("[7] 螺内酯", Phone.Last(output));
            Assert.DoesNotContain("[8]", Phone.Last(output));
        }

        [Fact]
        public void BrowseCategoriesDownToTheDrugs()
        {
            string output = Phone.Run(Phone.NewHome(), Phone.Server, Phone.Login("doctor", "Cancel",
                "tap hlbCategory", "select listBox 0", "select listBox 0", "scroll listBox", "select listBox 24"));
            Assert.Contains("==== CategoryFormItem ====\n药品分类\n  [0] 心血管系统药物\n  [1] 解热镇痛药", output);
            Assert.Contains("==== CategoryFormItem ====\n心血管系统药物\n  [0] 抗高血压药\n  [1] 抗心力衰竭药", output);
            Assert.Contains("==== CategoryFormItem ====\n抗高血压药\n  [0] 卡托普利", output);
            Assert.Contains("  [24] 吲达帕胺\n", output);
            Assert.StartsWith("==== DrugInfo ====\n吲达帕胺", Phone.Last(output));
        }

        [Fact]
        public void ACategoryWithNoEntriesListsItsDrugs()
        {
            string output = Phone.Run(Phone.NewHome(), Phone.Answering("/api/get-category", "{\"data\":[]}"), Phone.Login("doctor", "Cancel", "tap hlbCategory"));
            Assert.StartsWith("==== CategoryFormItem ====\n药品分类\n  [0] 阿司匹林\n  [1] 布洛芬", Phone.Last(output));
        }

        [Fact]
        public void CategoryErrorGoesBack()
        {
            string home = Phone.NewHome();
            Phone.Run(home, Phone.Server, Phone.Login("doctor", "Cancel"));
            string output = Phone.Run(home, Phone.Down, "OK", "OK", "tap hlbCategory", "OK");
            Assert.Contains("> tap hlbCategory\n[对话框] 服务器暂时无法访问，请稍后再试。", output);
            Assert.StartsWith("==== MainPage ====", Phone.Last(output));
        }

        [Fact]
        public void RepliesAreServedFromTheCacheForADay()
        {
            string home = Phone.NewHome();
            Phone.Run(home, Phone.Server, Phone.Login("doctor", "Cancel", "tap hlbCategory"));
            string output = Phone.Run(home, Phone.Down, "OK", "OK", "tap hlbCategory");
            Assert.Contains("==== CategoryFormItem ====\n药品分类\n  [0] 心血管系统药物", output);

            foreach (string file in Directory.GetFiles(home, "*", SearchOption.AllDirectories))
                if (Path.GetFileName(Path.GetDirectoryName(file)) == "Cache")
                    File.SetCreationTime(file, DateTime.Now.AddDays(-1));
            output = Phone.Run(home, Phone.Down, "OK", "OK", "tap hlbCategory", "OK");
            Assert.DoesNotContain("心血管系统药物", output);
        }
    }
}
