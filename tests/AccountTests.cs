using System.IO;
using Xunit;

namespace DorviDor.Tests
{
    /// <summary>Start, login, version check, register, logout, quit, about and the errors they show.</summary>
    public class AccountTests
    {
        [Fact]
        public void FirstStartShowsLoginAboveMainPageAndBackAsksToQuit()
        {
            string output = Phone.Run(Phone.NewHome(), Phone.Server, "back", "Cancel", "back", "OK");
            Assert.StartsWith("==== Login ====", output);
            Assert.Contains("[txtUserName] \n密码\n[pbPassword] \n<btnLogin> 登录\n<hlbRegister> 注册新账号", output);
            Assert.Contains("[对话框] 退出程序: 确定要退出用药助手吗？", output);
            Assert.Contains("> Cancel\n==== Login ====", output);
            Assert.EndsWith("> OK\n[程序已退出]", output.Trim());
        }

        [Fact]
        public void LoginBringsMainPageBackAndRunsInit()
        {
            string output = Phone.Run(Phone.NewHome(), Phone.Server, "type txtUserName doctor", "key txtUserName Enter", "type pbPassword 123456", "tap btnLogin", "Cancel");
            Assert.Contains("*[pbPassword] \n", output);
            Assert.Contains("[对话框] 版本更新", output);
            Assert.StartsWith("==== MainPage ====", Phone.Last(output));
        }

        [Fact]
        public void LoginErrorsAreShown()
        {
            string output = Phone.Run(Phone.NewHome(), Phone.Server, "tap btnLogin", "OK", "type txtUserName doctor", "type pbPassword wrong", "tap btnLogin", "OK");
            Assert.Contains("[对话框] 请输入账号和密码。", output);
            Assert.Contains("[对话框] 账号或密码错误。", output);
            Assert.StartsWith("==== Login ====", Phone.Last(output));

            Assert.Contains("[对话框] 服务器暂时无法访问，请稍后再试。", Phone.Run(Phone.NewHome(), Phone.Down, Phone.Login("doctor", "OK")));
            Assert.Contains("[对话框] 网络不可用，请检查网络设置。", Phone.Run(Phone.NewHome(), Phone.Server, true, Phone.Login("doctor", "OK")));
        }

        [Fact]
        public void LoginIsKeptBetweenStartsUntilTheServerRefusesIt()
        {
            string home = Phone.NewHome();
            Phone.Run(home, Phone.Server, Phone.Login("doctor", "Cancel"));
            string output = Phone.Run(home, Phone.Server, "Cancel");
            Assert.Contains("==== MainPage ====", output);
            Assert.DoesNotContain("==== Login ====", output);
            Assert.Contains("[对话框] 版本更新", output);

            output = Phone.Run(home, Phone.OtherServer.Value, "OK", "OK");
            Assert.Contains("[对话框] 登录已失效，请重新登录。", output);
            Assert.StartsWith("==== Login ====", Phone.Last(output));
        }

        [Fact]
        public void VersionCheckOffersOnlyANewerVersion()
        {
            string output = Phone.Run(Phone.NewHome(), Phone.Server, Phone.Login("doctor", "OK"));
            Assert.Contains("[对话框] 版本更新: 用药助手出新版本啦！\n新版本1.1.0.0简要：\n新增医师评分和收藏同步。", output);
            Assert.Contains("[任务] 应用市场打开", output);

            output = Phone.Run(Phone.NewHome(), Phone.OtherServer.Value, Phone.Login("doctor"));
            Assert.DoesNotContain("版本更新", output);
            Assert.StartsWith("==== MainPage ====", Phone.Last(output));
        }

        [Fact]
        public void RegisterOpensTheBrowser()
        {
            Assert.Contains("[任务] 浏览器打开 https://auth.medref.example/account/register.do?app=drugs&source=wp7&uuid=",
                Phone.Run(Phone.NewHome(), Phone.Server, "tap hlbRegister"));
        }

        [Fact]
        public void LogoutAsksThenShowsLoginAndTheNextLoginClearsTheSearches()
        {
            string output = Phone.Run(Phone.NewHome(), Phone.Server, Phone.Login("doctor", "Cancel",
                "type DrugName/txtSelectKey ASPL", "key DrugName/txtSelectKey Enter", "menu 注销", "Cancel",
                "menu 注销", "OK", "type txtUserName doctor", "type pbPassword 123456", "tap btnLogin", "Cancel"));
            Assert.Contains("[对话框] 注销: 确定要注销吗？  (OK/Cancel)\n> Cancel\n==== MainPage ====", output);
            Assert.Contains("> OK\n==== Login ====", output);
            string last = Phone.Last(output);
            Assert.Contains("[DrugName/txtSelectKey] (药品名称或简称：阿司匹林 ASPL)", last);
            Assert.Contains("[Indication/txtSelectKey] (疾病名称：高血压、心衰)", last);
            Assert.DoesNotContain("阿司匹林\n", last);
        }

        [Fact]
        public void BackOnMainPageAsksThenQuits()
        {
            string output = Phone.Run(Phone.NewHome(), Phone.Server, Phone.Login("doctor", "Cancel", "back", "Cancel", "back", "OK"));
            Assert.Contains("> Cancel\n==== MainPage ====", output);
            Assert.EndsWith("> OK\n[程序已退出]", output.Trim());
        }

        [Fact]
        public void AboutPageTurnsNotificationsIntoTasks()
        {
            string output = Phone.Run(Phone.NewHome(), Phone.Server, Phone.Login("doctor", "Cancel", "menu 关于我们",
                "notify webBrowser http://www.medref.example", "notify webBrowser support@medref.example", "notify webBrowser 0571-88886666"));
            Assert.Contains("==== Web ====\n关于我们\n[webBrowser] /Html/about.html\n用药助手", output);
            Assert.Contains("[任务] 浏览器打开 http://www.medref.example/", output);
            Assert.Contains("[任务] 写邮件给 support@medref.example", output);
            Assert.Contains("[任务] 拨打电话 示例无线产品团队 0571-88886666", output);
        }
    }
}
