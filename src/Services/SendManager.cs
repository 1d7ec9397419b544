using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using BrilaRa.Api;
using BrilaRa.Data;

namespace BrilaRa.Services
{
    /// <summary>
    /// Sends one message per user from a shared queue on several worker threads. The list passed in
    /// is consumed, so the caller's list ends up empty.
    /// </summary>
    public class SendManager
    {
        private readonly List<WeixinUser> _users;
        private readonly string _json;
        private readonly int _threads;
        private int _completedThreads;

        public SendManager(List<WeixinUser> users, string json, int threads)
        {
            _users = users;
            _json = json;
            _threads = threads;
        }

        public Action OnAllCompleted { get; set; }
        public Action<WeixinUser, string> OnOneCompleted { get; set; } 

        public void Start()
        {
            // Reset on every start so that OnAllCompleted fires when the count reaches _threads
            // again after a restart.
            _completedThreads = 0;
            var generation = ++_generation;

            for (var i = 0; i < _threads; i++)
            {
                var t = new Thread(() => GetOneOpenIdToSend(generation));
                t.Start();
            }
        }

        /// <summary>
        /// Worker loop that takes one user at a time under the lock, sends outside it, and sleeps
        /// 100 ms between users. Pausing, or a later Start, makes each worker return before it takes
        /// its next user.
        /// </summary>
        private void GetOneOpenIdToSend(int generation)
        {
            while (true)
            {
                if (_paused || generation != _generation)
                {
                    return;
                }
                try
                {
                    WeixinUser user = null;
                    lock (this)
                    {
                        // Only the last worker to find the queue empty raises OnAllCompleted. With
                        // 4 threads, the fourth empty check fires it.
                        if (_users.Count == 0)
                        {
                            _completedThreads++;

                            if (_completedThreads >= _threads)
                            {
                                OnAllCompleted();
                            }
                            break;
                        }
                        user = _users.FirstOrDefault();
                        // Removing under the same lock keeps two workers from taking the same
                        // user.
                        _users.RemoveAt(0);
                    }

                    TrySendMessage(user);
                }
                catch (Exception)
                {

                }
                Thread.Sleep(100);
            }
        }

        private void TrySendMessage(WeixinUser user)
        {
            try
            {
                // Both placeholders are replaced for each user. Replace returns a new string, so
                // the shared _json template is unchanged.
                var r = WeixinApi.SendMessage(_json.Replace("${{openid}}", user.Id).Replace("#昵称#", user.Name), AppContext.AccessToken);
                if (r.IsSuccess())
                {
                    OnOneCompleted(user, null);
                }
                else
                {
                    // Error 40037 gets a fixed message about the deleted template. Other errors
                    // pass on the API's own text.
                    if (r.ErrCode == 40037)
                    {
                        throw new KnownException("该模板已经被你们某个管理员删除了，请登录官方后台（http://mp.weixin.qq.com）重新添加模板，并重新在微小助里面设置模板");
                    }

                    throw new KnownException(r.GetError());
                }
            }
            catch (Exception ex)
            {
                // Failures are reported with a non-null message, and success is reported with
                // null.
                OnOneCompleted(user, ex.Message ?? "未知错误");
            }
        }

        private bool _paused;
        private int _generation;

        public void Pause()
        {
            _paused = true;
        }

        /// <summary>
        /// Clears the pause flag and starts a new set of workers over the users still queued. Workers
        /// of the earlier start that are still sending or sleeping then stop.
        /// </summary>
        public void Restart()
        {
            _paused = false;
            Start();
        }
    }
}
