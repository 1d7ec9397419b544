/*
 * Drives SyncManager and SendManager against the server StandIn started, after a fresh LogIn for
 * each test. A sync reports once through OnCompleted; a send reports each user through
 * OnOneCompleted and the end through OnAllCompleted. The managers call back from their own
 * threads, so reports land in concurrent queues that the tests poll with Wait. The server's
 * message list, cleared in the constructor, shows what actually reached each follower.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using BrilaRa.Api;
using BrilaRa.Data;
using BrilaRa.Services;
using Xunit;

namespace BrilaRa.Tests
{
    [Collection("StandIn")]
    public class SyncSendTests
    {
        private readonly StandIn _standIn;
        private readonly ConcurrentQueue<(bool Success, string Message)> _syncReports = new ConcurrentQueue<(bool, string)>();
        private readonly ConcurrentQueue<(WeixinUser User, string Error)> _sent = new ConcurrentQueue<(WeixinUser, string)>();
        /// <summary>
        /// Incremented with Interlocked in the send callback and read by the polling thread; tests
        /// assert it ends at 1 to show OnAllCompleted fires once.
        /// </summary>
        private int _allCompleted;

        public SyncSendTests(StandIn standIn)
        {
            _standIn = standIn;
            // xUnit builds a new instance for each test, so each test logs in again, which
            // replaces the stub's token, and starts with no recorded messages.
            _standIn.LogIn();
            _standIn.Server.Messages.Clear();
        }

        private SyncManager Sync(bool replaceTokenAfterTags = false)
        {
            var manager = new SyncManager(AppContext.AccessToken);
            manager.OnProgress = msg =>
            {
                // Asking for a new token once OnProgress reports 完成 replaces the token the manager
                // holds, so its next call gets error 40001.
                if (replaceTokenAfterTags && msg == "完成")
                {
                    WeixinApi.GetAccessToken(AppContext.Account.AppId, StandIn.AppSecret);
                }
            };
            manager.OnCompleted = (success, msg) => _syncReports.Enqueue((success, msg));
            manager.Start();
            Wait(() => _syncReports.Count > 0);
            return manager;
        }

        private SendManager Send(List<WeixinUser> users, string json)
        {
            var manager = new SendManager(users.ToList(), json, 3);
            manager.OnOneCompleted = (user, error) => _sent.Enqueue((user, error));
            manager.OnAllCompleted = () => Interlocked.Increment(ref _allCompleted);
            manager.Start();
            return manager;
        }

        private List<string> MessagesTo(WeixinUser user)
        {
            return _standIn.Server.Messages.Where(x => (string)x["touser"] == user.Id).Select(x => (string)x["data"]["first"]["value"]).ToList();
        }

        private static void Wait(System.Func<bool> done)
        {
            // Polls every 100 ms for up to 600 tries, about a minute, then asserts, so a timeout
            // fails the test instead of hanging it.
            for (var i = 0; i < 600 && !done(); i++)
            {
                Thread.Sleep(100);
            }
            Assert.True(done());
        }

        [Fact]
        public void SyncGathersEverySubscribedFollowerAndTheTags()
        {
            var manager = Sync();

            Assert.Equal(new[] { (true, "同步完成") }, _syncReports);
            var subscribed = _standIn.Account.Followers.Where(x => x.subscribe == 1).ToList();
            // Follower 37 is unsubscribed, so 119 ids are expected; sorting both sides makes the
            // check independent of the order of the 50-id pages (50, 50, 20, then an empty page).
            Assert.Equal(subscribed.Select(x => x.openid).OrderBy(x => x), manager.WeixinUsers.Select(x => x.Id).OrderBy(x => x));
            var user = manager.WeixinUsers.Single(x => x.Id == "oTestFollower0003");
            Assert.Equal("粉丝3", user.Name);
            // Followers whose index is a multiple of 3 carry tag 2, so 0003 has exactly that tag.
            Assert.Equal(new[] { 2 }, user.TagIds);
            Assert.Equal(new[] { "会员", "老客户" }, manager.WeixinTags.Select(x => x.Name));
            Assert.Equal(new[] { "会员", "老客户" }, WeixinTag.LoadAll().Select(x => x.Name));
            Assert.Contains("老客户", File.ReadAllText("data/" + StandIn.Username + "/tags.json"));
        }

        [Fact]
        public void SyncStopsWithOneFailureWhenTheTokenIsReplaced()
        {
            Sync(replaceTokenAfterTags: true);
            // A second report would come within a second or two.
            Thread.Sleep(2000);

            // Later calls would also fail with the replaced token, yet only one report may arrive.
            var report = Assert.Single(_syncReports);
            Assert.False(report.Success);
            Assert.Equal("出错啦：AppSecret 输入错误，或者未设置白名单IP，请退出程序后重新登陆", report.Message);
        }

        [Fact]
        public void SendGivesEveryUserOneMessageWithTheirIdAndNickname()
        {
            var users = Sync().WeixinUsers;

            Send(users, StandIn.TemplateJson);
            Wait(() => _allCompleted > 0);
            // The short sleep lets late callbacks arrive, so the counts below would catch a second
            // OnAllCompleted or extra reports.
            Thread.Sleep(300);

            Assert.Equal(1, _allCompleted);
            Assert.Equal(users.Count, _sent.Count);
            Assert.All(_sent, x => Assert.Null(x.Error));
            Assert.All(users, x => Assert.Equal(new[] { x.Name + "，您好" }, MessagesTo(x)));
        }

        [Fact]
        public void SendWithADeletedTemplateFailsForEveryUser()
        {
            var users = Sync().WeixinUsers.Take(5).ToList();

            Send(users, StandIn.TemplateJson.Replace("tpl-1", "tpl-deleted"));
            Wait(() => _allCompleted > 0);

            Assert.Equal(5, _sent.Count);
            // tpl-deleted matches no template of the account, so the stub answers 40037 for each
            // user and records nothing.
            Assert.All(_sent, x => Assert.StartsWith("该模板已经被你们某个管理员删除了", x.Error));
            Assert.Empty(_standIn.Server.Messages);
        }

        [Fact]
        public void PausedSendResumesWhereItStopped()
        {
            var users = Sync().WeixinUsers;

            var manager = Send(users, StandIn.TemplateJson);
            Wait(() => _sent.Count >= 10);
            manager.Pause();
            var count = -1;
            // Waits until the server's message count holds still across 500 ms, meaning sends
            // already under way when Pause was called have finished.
            Wait(() =>
            {
                var before = count;
                Thread.Sleep(500);
                count = _standIn.Server.Messages.Count;
                return before == count;
            });
            Assert.True(count < users.Count);
            manager.Restart();
            // Resuming at once, while the workers still send or sleep, adds no second set of workers.
            Wait(() => _sent.Count >= count + 10);
            manager.Pause();
            manager.Restart();
            Wait(() => _allCompleted > 0);
            Thread.Sleep(300);

            Assert.Equal(1, _allCompleted);
            // Across two pauses each user got exactly one message, so resuming neither skipped nor
            // repeated anyone.
            Assert.All(users, x => Assert.Single(MessagesTo(x)));
        }
    }
}
