/*
 * Checks sign-in against the StubServer that StandIn starts: the vendor login gives the account
 * name and app id, the token call accepts the secret only for a whitelisted app id, and each
 * refusal reaches the user as its own message.
 */
using System.Linq;
using BrilaRa.Api;
using Xunit;

namespace BrilaRa.Tests
{
    [Collection("StandIn")]
    public class LoginTests
    {
        private readonly StandIn _standIn;

        public LoginTests(StandIn standIn)
        {
            _standIn = standIn;
        }

        [Fact]
        public void LoginGivesTheAccountAndATokenForItsAppId()
        {
            var account = LorvavikApi.GetLoginAk(StandIn.Username, StandIn.Password);
            Assert.Equal("测试公众号", account.Name);
            var token = WeixinApi.GetAccessToken(account.AppId, StandIn.AppSecret);
            Assert.True(token.IsSuccess());
            // The stub's tokens are three Guids in N format, 96 characters, so this length shows a
            // real token was issued rather than an empty or short value.
            Assert.True(token.Access_Token.Length > 32);
        }

        [Fact]
        public void LoginRefusalsGiveTheirMessages()
        {
            var refused = Assert.Throws<KnownException>(() => LorvavikApi.GetLoginAk(StandIn.Username, "wrong"));
            Assert.Equal("登陆账号或密码错误", refused.Message);

            AppContext.Setting = new Setting { Username = StandIn.Username, Password = StandIn.Password, IsAppSecret = true, Ak = "wrong" };
            var wrongSecret = WeixinApi.GetAccessToken(_standIn.Account.AppId, "wrong");
            Assert.False(wrongSecret.IsSuccess());
            Assert.Equal("AppSecret 输入错误，或者未设置白名单IP，请退出程序后重新登陆", wrongSecret.GetError());

            // wx-test-0002 has the right secret but a whitelist without this machine, so the stub
            // answers 40164, and GetInvalidIp reads the caller's address out of that error text.
            var notWhitelisted = WeixinApi.GetAccessToken("wx-test-0002", StandIn.AppSecret);
            Assert.True(notWhitelisted.IsInvalidIp());
            Assert.Equal("127.0.0.1", notWhitelisted.GetInvalidIp());
        }

        [Fact]
        public void TemplatesAreNamedByTheirLastChange()
        {
            var templates = LorvavikApi.GetAllMessageConfigs(StandIn.Username, StandIn.Password);
            templates.ForEach(x => x.UpdateDisplayName());
            // The first template has an update time and the second only a creation time, so the
            // expected names show DisplayName taking the last change when there is one and the
            // creation time otherwise.
            Assert.Equal(new[] { "[2026/03/04] 活动", "[2026/05/06] 通知" }, templates.Select(x => x.DisplayName));
        }
    }
}
