// Stand-in for the two servers that the program talks to and that can't be had here: the vendor's
// server (sign-in and templates, at the setting Host) and the WeChat official-account API (at the
// setting WeixinHost). It answers both at one address from the accounts of its data file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ServerStub
{
    public class StubData
    {
        /// <summary>Open ids answered per page of /cgi-bin/user/get.</summary>
        public int PageSize { get; set; } = 10000;

        public List<StubAccount> Accounts { get; set; } = new List<StubAccount>();

        public static StubData Load(string path)
        {
            return JsonConvert.DeserializeObject<StubData>(File.ReadAllText(path, Encoding.UTF8));
        }
    }

    public class StubAccount
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public string Name { get; set; }
        public string AppId { get; set; }
        public string AppSecret { get; set; }
        public List<string> Whitelist { get; set; } = new List<string>();
        public List<StubTemplate> Templates { get; set; } = new List<StubTemplate>();
        public List<StubTag> Tags { get; set; } = new List<StubTag>();

        /// <summary>A follower with subscribe 0 has left since the open id list was read.</summary>
        public List<StubFollower> Followers { get; set; } = new List<StubFollower>();

        /// <summary>The one access token that works; a new one replaces it.</summary>
        [JsonIgnore]
        public string Token { get; set; }
    }

    public class StubTemplate
    {
        public string Name { get; set; }
        public string JsonData { get; set; }
        public DateTime CreatedTime { get; set; }
        public DateTime? UpdatedTime { get; set; }
    }

    public class StubTag
    {
        public int id { get; set; }
        public string name { get; set; }
    }

    public class StubFollower
    {
        public int subscribe { get; set; } = 1;
        public string openid { get; set; }
        public string nickname { get; set; }
        public List<int> tagid_list { get; set; } = new List<int>();
        public string country { get; set; }
        public string province { get; set; }
        public string city { get; set; }
    }

    public class StubServer
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly StubData _data;
        private long _lastMsgId;

        /// <summary>Every template message accepted, in the order it came.</summary>
        public List<JObject> Messages { get; } = new List<JObject>();

        public StubServer(string prefix, StubData data)
        {
            _data = data;
            _listener.Prefixes.Add(prefix);
        }

        public void Start()
        {
            _listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    var context = _listener.GetContext();
                    ThreadPool.QueueUserWorkItem(_ => Answer(context));
                }
            }) { IsBackground = true }.Start();
        }

        private void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            string body;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }
            object reply;
            lock (_data)
            {
                reply = Route(request.Url.AbsolutePath, request.QueryString, body, request.RemoteEndPoint.Address);
            }
            var response = context.Response;
            response.ContentType = reply is string ? "text/html; charset=utf-8" : "application/json; charset=utf-8";
            if (reply == null)
            {
                response.StatusCode = 404;
            }
            var bytes = Encoding.UTF8.GetBytes(reply as string ?? JsonConvert.SerializeObject(reply));
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }

        private object Route(string path, System.Collections.Specialized.NameValueCollection query, string body, IPAddress caller)
        {
            switch (path)
            {
                case "/lorvavik/features/help-tm-sender":
                    return "<html><meta charset=\"utf-8\"><body><h1>操作说明</h1><ol>"
                        + "<li>输入登陆账号、密码，选择【自动生成】并输入AppSecret（本机IP须在公众号后台的白名单里），或选择【手动输入】并输入Access Token。</li>"
                        + "<li>点击【同步粉丝】。</li><li>选择模板和标签，点击【开始群发】；可暂停、继续或取消任务。</li></ol></body></html>";
                case "/mp/ApiTmSender/getLoginAk":
                case "/mp/ApiTmSender/GetMessageConfigs":
                    var form = HttpUtility.ParseQueryString(body);
                    var user = _data.Accounts.FirstOrDefault(x => x.Username == form["username"] && x.Password == form["password"]);
                    if (user == null)
                    {
                        return new { Success = false, Message = "登陆账号或密码错误" };
                    }
                    return path.EndsWith("getLoginAk")
                        ? (object)new { Success = true, Value = new { user.Name, user.AppId } }
                        : new { Success = true, Value = user.Templates };
                // The stub reads only appid and secret here; WeChat also requires
                // grant_type=client_credential and refuses a token request without it, which this
                // stub does not check.
                case "/cgi-bin/token":
                    return GetToken(query["appid"], query["secret"], caller);
            }
            if (!path.StartsWith("/cgi-bin/"))
            {
                return null;
            }
            var account = _data.Accounts.FirstOrDefault(x => x.Token != null && x.Token == query["access_token"]);
            if (account == null)
            {
                return Error(40001, "invalid credential, access_token is invalid or not latest");
            }
            var followers = account.Followers.Where(x => x.subscribe == 1).ToList();
            switch (path)
            {
                case "/cgi-bin/tags/get":
                    return new { tags = account.Tags.Select(t => new { t.id, t.name, count = followers.Count(f => f.tagid_list.Contains(t.id)) }) };
                case "/cgi-bin/user/get":
                    return GetOpenIds(account, query["next_openid"]);
                case "/cgi-bin/user/info/batchget":
                    var ids = JObject.Parse(body)["user_list"].Select(x => (string)x["openid"]).ToList();
                    if (ids.Count == 0 || ids.Count > 100)
                    {
                        return Error(40032, "invalid openid list size");
                    }
                    var found = ids.Select(id => account.Followers.FirstOrDefault(f => f.openid == id)).ToList();
                    if (found.Contains(null))
                    {
                        return Error(40003, "invalid openid");
                    }
                    return new { user_info_list = found.Select(f => f.subscribe == 1 ? (object)f : new { f.subscribe, f.openid }) };
                case "/cgi-bin/message/template/send":
                    var message = JObject.Parse(body);
                    if (!followers.Any(f => f.openid == (string)message["touser"]))
                    {
                        return Error(43004, "require subscribe");
                    }
                    if (!account.Templates.Any(t => (string)JObject.Parse(t.JsonData)["template_id"] == (string)message["template_id"]))
                    {
                        return Error(40037, "invalid template_id");
                    }
                    Messages.Add(message);
                    Console.WriteLine(message.ToString(Formatting.None));
                    return new { errcode = 0, errmsg = "ok", msgid = ++_lastMsgId };
            }
            return null;
        }

        private object GetToken(string appId, string secret, IPAddress caller)
        {
            var account = _data.Accounts.FirstOrDefault(x => x.AppId == appId);
            if (account == null)
            {
                return Error(40013, "invalid appid");
            }
            if (account.AppSecret != secret)
            {
                return Error(40001, "AppSecret error or AppSecret does not belong to this AppID");
            }
            var ip = caller.IsIPv4MappedToIPv6 ? caller.MapToIPv4() : caller;
            if (!account.Whitelist.Contains(ip.ToString()))
            {
                return Error(40164, "invalid ip " + ip + " ipv6 " + ip.MapToIPv6() + ", not in whitelist");
            }
            account.Token = Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N");
            // The token never expires in this stub, although expires_in says 7200 seconds; WeChat
            // stops accepting a token after that time and keeps the previous token usable for a
            // short while after a new one is issued, whereas here the old token fails at once.
            return new { access_token = account.Token, expires_in = 7200 };
        }

        /// <summary>
        /// One page of open ids after nextOpenId. Each page names its last id as next_openid; after
        /// the last id comes an empty page with an empty next_openid.
        /// </summary>
        private object GetOpenIds(StubAccount account, string nextOpenId)
        {
            var ids = account.Followers.Select(x => x.openid).ToList();
            var start = string.IsNullOrEmpty(nextOpenId) ? 0 : ids.IndexOf(nextOpenId) + 1;
            if (start == 0 && !string.IsNullOrEmpty(nextOpenId))
            {
                return Error(40003, "invalid next_openid");
            }
            var page = ids.Skip(start).Take(_data.PageSize).ToList();
            if (page.Count == 0)
            {
                return new { total = ids.Count, count = 0, next_openid = "" };
            }
            return new { total = ids.Count, count = page.Count, data = new { openid = page }, next_openid = page.Last() };
        }

        private static object Error(int code, string message)
        {
            return new { errcode = code, errmsg = message };
        }
    }
}
