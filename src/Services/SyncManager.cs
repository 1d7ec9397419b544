/*
 * Downloads an account's tags, then its follower openIds, then follower details into WeixinUsers.
 * Start runs the tag step on a background thread, and that thread goes on to page through all
 * openIds. It then either builds placeholder users itself or launches worker threads that pull
 * batches from the shared _openIds list. The list, WeixinUsers and the counters are guarded by
 * lock(this). OnProgress and OnCompleted are called from these background threads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using BrilaRa.Api;
using BrilaRa.Data;

namespace BrilaRa.Services
{
    public class SyncManager
    {
        public List<WeixinUser> WeixinUsers { get; }
        public List<WeixinTag> WeixinTags { get; private set; }
        private readonly string _accessToken;
        private readonly List<string> _openIds;
        private int _completedThreads;
        private readonly int _totalThreads;
        private int _totalOpenIds;
        private int _successOpenIds;
        private int _errorOpenIds;

        public SyncManager(string accessToken)
        {
            _accessToken = accessToken;
            _openIds = new List<string>();
            WeixinUsers = new List<WeixinUser>();

            // The thread count is read once here, so a later change to AppContext.MaxThreads does
            // not affect this instance.
            _totalThreads = AppContext.MaxThreads;
        }

        public Action<string> OnProgress { get; set; }
        public Action<bool, string> OnCompleted { get; set; }

        public void Start()
        {
            _completedThreads = 0;
            StartDownloadTags(() =>
            {
                TriggerProgress("同步粉丝总量...");
                DownloadOpenIds(null);
                TriggerProgress("完成，共 " + _openIds.Count);
                _totalOpenIds = _openIds.Count;

                TriggerProgress("开始同步粉丝...");
                
                if (AppContext.IgnoreNicknames)
                {
                    // With IgnoreNicknames no detail requests are made. Each user is named from
                    // its openId's last 10 characters, and completion is reported from the tag
                    // thread.
                    WeixinUsers.AddRange(_openIds.Select(o => new WeixinUser(o)));
                    OnCompleted(true, "同步完成");
                    return;
                }
                
                // Each worker stops when it finds the list empty. The worker that brings the count
                // to _totalThreads reports success, so an empty list still ends in one
                // OnCompleted(true).
                for (var i = 0; i < _totalThreads; i++)
                {
                    var t = new Thread(Get100OpenIdsToDownload);
                    t.Start();
                }
            });

        }

        //每个线程取出100个到下载
        private void Get100OpenIdsToDownload()
        {
            while (true)
            {
                // Starting empty means a failure before a batch is taken adds zero to the error
                // count.
                var buffer = new List<string>();
                try
                {
                    lock (this)
                    {
                        if (_openIds.Count == 0)
                        {
                            _completedThreads++;

                            if (_completedThreads >= _totalThreads)
                            {
                                OnCompleted(true, "同步完成");
                            }
                            break;
                        }
                        // Take and RemoveRange run under the same lock, so no two workers get the
                        // same ids. For example, 250 ids give batches of 100, 100 and 50.
                        buffer = _openIds.Take(100).ToList();
                        _openIds.RemoveRange(0, buffer.Count);
                    }

                    DownloadUsers(buffer);

                    lock (this)
                    {
                        // Counts are by requested openIds, not by users returned, so ids the API
                        // leaves out still count as successes.
                        _successOpenIds += buffer.Count;
                    }
                }
                catch (Exception)
                {
                    lock (this)
                    {
                        _errorOpenIds += buffer.Count;
                    }
                }

                // With 250 ids and one failed batch of 20 this shows "230/250（错误：20）".
                // TriggerProgress also pauses 500 ms before the 100 ms sleep.
                TriggerProgress($"{_successOpenIds + _errorOpenIds}/{_totalOpenIds}（错误：{_errorOpenIds}）");

                Thread.Sleep(100);
            }
        }

        private void DownloadUsers(List<string> openIds)
        {
            var r = WeixinApi.GetUserInfoList(openIds, _accessToken);

            if (!r.IsSuccess())
            {
                throw new KnownException(r.GetError());
            }

            if (r.user_info_list != null)
            {
                // Null entries, and entries that ToWeixinUser turns into null, are skipped. The
                // add is locked because several workers append at once.
                var users = r.user_info_list.Where(x=>x!=null).Select(x => x.ToWeixinUser()).Where(x=>x!=null).ToList();
                lock (this)
                {
                    WeixinUsers.AddRange(users);
                }
            }

        }

        private void StartDownloadTags(Action callback)
        {
            var t = new Thread(() =>
            {
                try
                {
                    TriggerProgress("同步标签...");
                    var r = WeixinApi.GetTags(_accessToken);
                    if (!r.IsSuccess())
                    {
                        throw new KnownException(r.GetError());
                    }

                    // A null tag list becomes empty. Tags are saved to disk before WeixinTags is
                    // set.
                    var tags = r.tags == null ? new List<WeixinTag>() : r.tags.Select(x => new WeixinTag(x.id, x.name)).ToList();
                    WeixinTag.Save(tags);
                    WeixinTags = tags;
                    TriggerProgress("完成");
                    // The callback runs on this same thread, so its failures, including openId
                    // paging errors, reach the catch below.
                    callback();
                }
                catch (Exception e)
                {
                    // Reports failure once, and no detail workers have been started by this point.
                    this.OnCompleted(false, "出错啦：" + e.Message);
                }
            });
            t.Start();

        }

        private void TriggerProgress(string message, int sleep = 500)
        {
            try
            {
                // Exceptions from the handler, including a null OnProgress, are swallowed, and the
                // pause is then skipped. Otherwise the calling thread blocks for the sleep time.
                this.OnProgress(message);
                if (sleep > 0)
                {
                    Thread.Sleep(sleep);
                }
            }
            catch (Exception)
            {
                
            }
        }

        /// <summary>
        /// Follows next_openid page by page, one recursive call per page, until the cursor comes
        /// back empty. A failure throws to the tag thread, which reports OnCompleted(false) once and
        /// starts no detail threads.
        /// </summary>
        private void DownloadOpenIds(string nextOpenId)
        {
            var r = WeixinApi.DownloadOpenIds(nextOpenId, _accessToken);

            if (!r.IsSuccess())
            {
                throw new KnownException(r.GetError());
            }

            if (r.data != null)
            {
                // Each page is appended in order, so _openIds ends up holding every id across all
                // pages.
                _openIds.AddRange(r.data.openid);
            }
            if (!string.IsNullOrWhiteSpace(r.next_openid))
            {
                DownloadOpenIds(r.next_openid);
            }
        }

    }
}
