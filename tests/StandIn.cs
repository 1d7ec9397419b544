using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using BrilaRa.Api;
using ServerStub;
using Xunit;

// The tests share AppContext.Setting, the data/ folder and the stand-in, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BrilaRa.Tests
{
    [CollectionDefinition("StandIn")]
    public class StandInCollection : ICollectionFixture<StandIn>
    {
    }

    /// <summary>
    /// Starts the stand-in of stubs/ at the address of test.config, with an account of 120
    /// followers (one unsubscribed) that pages by 50, and an account whose whitelist lacks this
    /// machine.
    /// </summary>
    public class StandIn
    {
        public const string Username = "测试 账号";
        public const string Password = "p@ss 密码";
        public const string AppSecret = "0f1e2d3c4b5a69788796a5b4c3d2e1f0";
        public const string TemplateJson = "{\"touser\":\"${{openid}}\",\"template_id\":\"tpl-1\",\"data\":{\"first\":{\"value\":\"#昵称#，您好\"}}}";

        [ModuleInitializer]
        internal static void UseTestConfig()
        {
            System.AppDomain.CurrentDomain.SetData("APP_CONFIG_FILE", Path.Combine(System.AppContext.BaseDirectory, "test.config"));
        }

        public StubAccount Account { get; }

        public StubServer Server { get; }

        public StandIn()
        {
            Directory.CreateDirectory("data");
            Account = new StubAccount
            {
                Username = Username,
                Password = Password,
                Name = "测试公众号",
                AppId = "wx-test-0001",
                AppSecret = AppSecret,
                Whitelist = { "127.0.0.1" },
                Templates =
                {
                    new StubTemplate { Name = "活动", JsonData = TemplateJson, CreatedTime = new System.DateTime(2026, 1, 2), UpdatedTime = new System.DateTime(2026, 3, 4) },
                    new StubTemplate { Name = "通知", JsonData = TemplateJson.Replace("tpl-1", "tpl-2"), CreatedTime = new System.DateTime(2026, 5, 6) }
                },
                Tags = { new StubTag { id = 2, name = "会员" }, new StubTag { id = 3, name = "老客户" } },
                Followers = Enumerable.Range(0, 120).Select(i => new StubFollower
                {
                    openid = "oTestFollower" + i.ToString("D4"),
                    nickname = "粉丝" + i,
                    subscribe = i == 37 ? 0 : 1,
                    tagid_list = i % 3 == 0 ? new List<int> { 2 } : new List<int>(),
                    country = "中国",
                    province = "广东",
                    city = "深圳"
                }).ToList()
            };
            var data = new StubData { PageSize = 50, Accounts = { Account } };
            data.Accounts.Add(new StubAccount { Username = "外网", Password = "x", Name = "外网号", AppId = "wx-test-0002", AppSecret = AppSecret, Whitelist = { "10.0.0.1" } });
            Server = new StubServer(AppContext.Host + "/", data);
            Server.Start();
        }

        /// <summary>
        /// Logs in in AppSecret mode as BtnLogin_OnClick does, and leaves AppContext, settings.config
        /// and data/&lt;user name&gt;/ as it leaves them.
        /// </summary>
        public void LogIn()
        {
            AppContext.Account = LorvavikApi.GetLoginAk(Username, Password);
            var setting = new Setting { Username = Username, Password = Password, IsAppSecret = true, Ak = AppSecret };
            AppContext.Setting = setting;
            AppContext.AccessToken = WeixinApi.GetAccessToken(AppContext.Account.AppId, setting.Ak).Access_Token;
            setting.Save();
        }
    }
}
