/*
 * Drives the whole client window: login, fan synchronisation, and a resumable template-message
 * mass send. Login validates the fields, fetches the account from LorvavikApi, gets an access
 * token either from the AppSecret or as entered, saves the settings and switches to the main grid.
 * Sync and send run on worker objects whose callbacks arrive off the UI thread and are marshalled
 * back through Dispatch. The flags _busySyncing and _busySending keep the two from overlapping.
 * The CurrentTask is saved after every result, so a later start can resume from its counters.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows;
using BrilaRa.Api;
using BrilaRa.Api.Dtos;
using BrilaRa.Data;
using BrilaRa.Services;

namespace BrilaRa
{
	public partial class MainWindow : Window
	{
		/// <summary>
		/// Starts a fresh SyncManager with the current token. The button shows its progress text
		/// and stays disabled until OnCompleted re-enables it.
		/// </summary>
		private void BtnSync_OnClick(object sender, RoutedEventArgs e)
		{
			if (this._busySending || this._busySyncing)
			{
				return;
			}
			this._busySyncing = true;
			this.btnSync.IsEnabled = false;
			this._syncManager = new SyncManager(AppContext.AccessToken);
			this._syncManager.OnProgress = delegate(string msg)
			{
				this.Dispatch(delegate
				{
					this.btnSync.Content = msg;
				});
			};
			this._syncManager.OnCompleted = delegate(bool success, string msg)
			{
				this.Dispatch(delegate
				{
					this.btnSync.IsEnabled = true;
					this.btnSync.Content = "同步粉丝";
					this._busySyncing = false;
					if (success)
					{
						// On success the synced users are persisted first. Users are then applied
						// before tags because UpdateTags counts members from _weixinUsers. The
						// message is shown whether or not the sync succeeded.
						WeixinUser.Save(this._syncManager.WeixinUsers);
						this.UpdateUsers(this._syncManager.WeixinUsers);
						this.UpdateTags(this._syncManager.WeixinTags);
					}
					this.ShowInfo(msg);
				});
			};
			this._syncManager.Start();
		}

		/// <summary>
		/// Switches from login to the main grid. Templates load in the background while the last
		/// saved task, the users and the tags are read from local storage.
		/// </summary>
		private void ShowMain()
		{
			this.lblMpName.Text = AppContext.Account.Name;
			this.gridLogin.Visibility = Visibility.Hidden;
			this.gridMain.Visibility = Visibility.Visible;
			this.LoadTemplatesAsync();
			this._task = CurrentTask.LoadLast();
			// A non-null task here was left unfinished. Its panel is shown, but no manager exists
			// yet, so BtnPause later rebuilds one to resume it.
			if (this._task == null)
			{
				this.pnlEmpty.Visibility = Visibility.Visible;
				this.pnlTask.Visibility = Visibility.Hidden;
			}
			else
			{
				this.pnlEmpty.Visibility = Visibility.Hidden;
				this.pnlTask.Visibility = Visibility.Visible;
				this.RenderTask();
			}
			this.UpdateUsers(WeixinUser.LoadAll());
			this.UpdateTags(WeixinTag.LoadAll());
		}

		private void RenderTask()
		{
			this.lblTemplateName.Text = this._task.TemplateName;
			this.lblStartTime.Text = this._task.StartedTime.ToString("yyyy/MM/dd HH:mm");
			this.lblProgress.Text = this._task.GetProgressText();
		}

		/// <summary>
		/// Runs the action on the UI thread and blocks the calling thread until it has finished.
		/// </summary>
		private void Dispatch(Action action)
		{
			base.Dispatcher.Invoke(new EmptyDelegate(action.Invoke));
		}

		/// <summary>
		/// Fetches the template list on a new thread with the saved credentials, fills each display
		/// name, then binds the list on the UI thread. Try is used only for its error reporting, so
		/// its returned string is discarded. On failure the message is shown and the list stays
		/// unbound.
		/// </summary>
		private void LoadTemplatesAsync()
		{
			new Thread(delegate()
			{
				this.Try<string>(delegate()
				{
					List<MessageConfig> templates = LorvavikApi.GetAllMessageConfigs(AppContext.Setting.Username, AppContext.Setting.Password);
					templates.ForEach(delegate(MessageConfig x)
					{
						x.UpdateDisplayName();
					});
					this.Dispatch(delegate
					{
						this.ddlTemplates.ItemsSource = templates;
					});
					return "";
				});
			}).Start();
		}

		private void BtnStartSend_OnClick(object sender, RoutedEventArgs e)
		{
			// Every check returns before any state changes, so a rejected click leaves no task
			// behind.
			if (this._busySending || this._busySyncing)
			{
				return;
			}
			if (this.ddlTemplates.SelectedItem == null)
			{
				this.ShowInfo("请选择模板");
				return;
			}
			if (this.ddlTags.SelectedItem == null)
			{
				this.ShowInfo("请选择标签");
				return;
			}
			if (this._weixinUsers.Count == 0)
			{
				this.ShowInfo("已同步的粉丝数为0，请先执行同步粉丝");
				return;
			}
			MessageConfig template = (MessageConfig)this.ddlTemplates.SelectedItem;
			// With IgnoreNicknames set, filtering by a real tag (index above 0) and templates
			// containing the #昵称# placeholder are refused.
			if (AppContext.IgnoreNicknames)
			{
				if (this.ddlTags.SelectedIndex > 0)
				{
					this.ShowInfo("配置文件（Start.exe.config）中已设置IgnoreNicknames的值为true，则不支持标签过滤粉丝。如果一定要使用标签功能，请修改IgnoreNicknames的值为false并重新同步粉丝");
					return;
				}
				if (template.JsonData.Contains("#昵称#"))
				{
					this.ShowInfo("配置文件（Start.exe.config）中已设置IgnoreNicknames的值为true，则不支持#昵称#占位符。如果一定要使用#昵称#功能，请修改IgnoreNicknames的值为false并重新同步粉丝");
					return;
				}
			}
			this._busySending = true;
			this.pnlEmpty.Visibility = Visibility.Hidden;
			this.pnlTask.Visibility = Visibility.Visible;
			// Index 0 of ddlTags is the inserted 全部 entry, so index n maps to _weixinTags[n - 1];
			// for example, index 3 selects _weixinTags[2]. A null tag sends to every synced user.
			WeixinTag tag = (this.ddlTags.SelectedIndex == 0) ? null : this._weixinTags[this.ddlTags.SelectedIndex - 1];
			List<WeixinUser> users = (tag == null) ? this._weixinUsers.ToList<WeixinUser>() : this._weixinUsers.Where((WeixinUser x) => x.TagIds.Contains(tag.Id)).ToList<WeixinUser>();
			// TagId -1 marks all users. BtnPause treats any id of 0 or less the same way when it
			// rebuilds the list.
			this._task = new CurrentTask
			{
				Total = users.Count,
				StartedTime = DateTime.Now,
				TemplateJson = template.JsonData,
				TemplateName = template.Name,
				Threads = AppContext.MaxThreads,
				TagId = ((tag == null) ? -1 : tag.Id)
			};
			// Saving before sending lets CurrentTask.LoadLast find the task if the app closes
			// mid-send.
			this._task.Save();
			// Each send gets its own manager over this task's users and template.
			this.InitSendManager(users);
			this._manager.Start();
			this.btnPause.Content = "暂停";
			this.btnPause.Visibility = Visibility.Visible;
			this.btnCancelTask.Visibility = Visibility.Hidden;
		}

		/// <summary>
		/// Creates the manager for a user list and wires its two callbacks. The list is either a
		/// full audience or, when resuming, only the unsent tail.
		/// </summary>
		private void InitSendManager(List<WeixinUser> users)
		{
			this._manager = new SendManager(users, this._task.TemplateJson, this._task.Threads);
			this._manager.OnAllCompleted = delegate()
			{
				// The finished task is deleted from storage before the UI refresh, so a restart
				// shows no task. This final render bypasses the 200 ms throttle, so the last
				// counts always appear.
				CurrentTask.Delete();
				this._busySending = false;
				this.Dispatch(delegate
				{
					this.RenderTaskAndLogs();
					this.btnPause.Visibility = Visibility.Hidden;
					this.btnCancelTask.Visibility = Visibility.Visible;
					this.ShowInfo("群发完成");
				});
			};
			this._manager.OnOneCompleted = delegate(WeixinUser user, string error)
			{
				// The lock serialises updates to the counters, the saved task and the shared log
				// list across result callbacks.
				lock (this)
				{
					if (error == null)
					{
						this._task.Success++;
					}
					else
					{
						this._task.Error++;
					}
					this._task.Save();
					this._logs.Add(new SendLog(user, error));
					// Keeps only the newest 100 entries; at 101 entries the oldest one is removed.
					if (this._logs.Count > 100)
					{
						this._logs.RemoveRange(0, this._logs.Count - 100);
					}
					// Renders at most once per 200 ms. Results arriving at 0, 150 and 250 ms
					// trigger renders at 0 and 250 only.
					if (this._lastRenderLogTime == null || this._lastRenderLogTime.Value < DateTime.Now.AddMilliseconds(-200.0))
					{
						this._lastRenderLogTime = DateTime.Now;
						this.RenderTaskAndLogs();
					}
				}
			};
		}

		private void RenderTaskAndLogs()
		{
			this.Dispatch(delegate
			{
				this.RenderTask();
				// Copies _logs into a new list so the bound source is a snapshot that later Add
				// calls do not change.
				this.list.ItemsSource = new List<SendLog>(this._logs);
				this.scroller.ScrollToBottom();
			});
		}

		private void BtnCancelTask_OnClick(object sender, RoutedEventArgs e)
		{
			// Deletes the saved task and drops the manager. The button is visible only while no
			// send is running, so this ends a paused or finished task.
			if (this._busySyncing)
			{
				return;
			}
			CurrentTask.Delete();
			this._manager = null;
			this._task = null;
			this.pnlEmpty.Visibility = Visibility.Visible;
			this.pnlTask.Visibility = Visibility.Hidden;
		}

		private void BtnPause_OnClick(object sender, RoutedEventArgs e)
		{
			if (this._busySyncing)
			{
				return;
			}
			// With no manager, as after a restart restores a saved task, one is first rebuilt from
			// the current synced users.
			if (this._manager == null)
			{
				int tagId = this._task.TagId;
				List<WeixinUser> users = (tagId <= 0) ? this._weixinUsers.ToList<WeixinUser>() : this._weixinUsers.Where((WeixinUser x) => x.TagIds.Contains(tagId)).ToList<WeixinUser>();
				// Resumes by skipping users already counted: with Success 300 and Error 20, the
				// first 320 users of the rebuilt list are skipped. This relies on the synced list
				// holding the same users in the same order as when the task started.
				this.InitSendManager(users.Skip(this._task.Success + this._task.Error).ToList<WeixinUser>());
			}
			// _busySending is cleared on pause so sync becomes available again, and it is set
			// again on resume.
			if (this._busySending)
			{
				this._manager.Pause();
				this.btnPause.Content = "继续发送";
				this.btnCancelTask.Visibility = Visibility.Visible;
				this._busySending = false;
				return;
			}
			this._manager.Restart();
			this.btnPause.Content = "暂停";
			this.btnCancelTask.Visibility = Visibility.Hidden;
			this._busySending = true;
		}

		public MainWindow()
		{
			this.InitializeComponent();
			this.txtHelp.Text = "操作说明：" + AppContext.Host + "/lorvavik/features/help-tm-sender";
		}

		private void BtnLogin_OnClick(object sender, RoutedEventArgs e)
		{
			if (!this.ValidateLogin())
			{
				return;
			}
			// Try shows any API error and yields null, which ends the login here.
			AppContext.Account = this.Try<MpAccount>(() => LorvavikApi.GetLoginAk(this.txtUsername.Text.Trim(), this.txtPassword.Password.Trim()));
			if (AppContext.Account == null)
			{
				return;
			}
			Setting setting = new Setting
			{
				Username = this.txtUsername.Text.Trim(),
				Password = this.txtPassword.Password.Trim(),
				IsAppSecret = (this.cbAuto.IsChecked == true),
				Ak = this.txtAk.Password.Trim()
			};
			// GetError reads AppContext.Setting, so it is set before the token request.
			AppContext.Setting = setting;
			// In AppSecret mode a fresh token is requested from WeixinApi. A rejected caller IP
			// opens TipIp modally so the user can add it to the whitelist.
			if (setting.IsAppSecret)
			{
				AccessTokenDto accessToken = WeixinApi.GetAccessToken(AppContext.Account.AppId, setting.Ak);
				if (!accessToken.IsSuccess())
				{
					if (accessToken.IsInvalidIp())
					{
						new TipIp(accessToken.GetInvalidIp()).ShowDialog();
						return;
					}
					this.ShowInfo("设置错误：" + accessToken.GetError());
					return;
				}
				else
				{
					AppContext.AccessToken = accessToken.Access_Token;
				}
			}
			else
			{
				// In manual mode the entered value is used directly as the token. Anything of 32
				// characters or fewer is refused as likely being an AppSecret.
				if (setting.Ak.Length <= 32)
				{
					this.ShowInfo("AccessToken 通常大于100字符，您输入的应该是AppSecret（32个字符），请选择【自动生成】模式");
					return;
				}
				AppContext.AccessToken = setting.Ak;
			}
			// Settings are saved only after a token is obtained, so a failed login does not
			// overwrite the stored ones.
			setting.Save();
			this.ShowMain();
		}

		private void BtnHelp_OnClick(object sender, RoutedEventArgs e)
		{
			Process.Start(AppContext.Host + "/lorvavik/features/help-tm-sender");
		}

		/// <summary>
		/// Checks the three fields in order and reports only the first empty one. The last prompt
		/// names AppSecret or AccessToken according to the selected mode.
		/// </summary>
		private bool ValidateLogin()
		{
			try
			{
				if (string.IsNullOrWhiteSpace(this.txtUsername.Text))
				{
					throw new KnownException("请输入登陆账号");
				}
				if (string.IsNullOrWhiteSpace(this.txtPassword.Password))
				{
					throw new KnownException("请输入登陆密码");
				}
				if (string.IsNullOrWhiteSpace(this.txtAk.Password))
				{
					throw new KnownException((this.cbAuto.IsChecked == true) ? "请输入AppSecret" : "请输入AccessToken");
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "提示", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Returns func's result. Any exception is shown through Dispatch, so this can be called
		/// from worker threads, and default(T) is returned instead.
		/// </summary>
		private T Try<T>(Func<T> func)
		{
			try
			{
				return func();
			}
			catch (Exception ex)
			{
				this.Dispatch(delegate
				{
					this.ShowInfo(ex.Message);
				});
				return default(T);
			}
		}

		private void ShowInfo(string message)
		{
			MessageBox.Show(message, "提示", MessageBoxButton.OK, MessageBoxImage.Asterisk);
		}

		private void MainWindow_OnInitialized(object sender, EventArgs e)
		{
			// Creates the data directory that Setting.Load and Setting.Save use, then prefills the
			// login form from saved settings.
			if (!Directory.Exists("data"))
			{
				Directory.CreateDirectory("data");
			}
			Setting setting = Setting.Load();
			if (setting != null)
			{
				this.txtUsername.Text = setting.Username;
				this.txtPassword.Password = setting.Password;
				if (setting.IsAppSecret)
				{
					this.cbAuto.IsChecked = true;
				}
				else
				{
					this.cbManual.IsChecked = true;
				}
				this.lblMode.Text = ((this.cbAuto.IsChecked == true) ? "AppSecret：" : "Access Token：");
				this.txtAk.Password = setting.Ak;
			}
			// Raises the per-host limit on concurrent HTTP connections for this process to 100.
			ServicePointManager.DefaultConnectionLimit = 100;
		}

		private void CbAuto_OnChecked(object sender, RoutedEventArgs e)
		{
			this.lblMode.Text = "AppSecret：";
		}

		private void CbManual_OnChecked(object sender, RoutedEventArgs e)
		{
			this.lblMode.Text = "Access Token：";
		}

		private void TipModeValue_OnClick(object sender, RoutedEventArgs e)
		{
			if (this.cbAuto.IsChecked == true)
			{
				this.ShowInfo("根据AppSecret自动从微信服务器获取最新的AccessToken");
				return;
			}
			this.ShowInfo("如果你们公众号通过自己的服务器维护AccessToken，为了避免重复获取AccessToken导致失效，可以直接使用你们自己服务器维护的AccessToken");
		}

		private void BtnContact_OnClick(object sender, RoutedEventArgs e)
		{
			MessageBox.Show("该群发助手为我们为VIP客户免费提供，因为我们VIP服务收费极低，因此并不包含此群发助手的客服服务，我们客服不会解答关于此助手的任何问题。\n\n我们为此群发助手撰写了详细的操作说明，请大家自行参考操作说明进行配置。如果自己实在搞不定，可以购买我们的人工服务，价格为500元/次。\n\n此群发助手程序为免费程序，但是功能非常强大，因此你在使用过程中请务必自行保护好登陆界面的所有信息（账号、密码、AppSecre/AccessToken）等，这些信息会保存至你本地电脑，但并不会上传至我们服务器，如因为登陆信息泄露导致的任何损失，你需要独立承担所有责任。", "提示", MessageBoxButton.OK, MessageBoxImage.Asterisk);
			// After the notice it opens the same help page as BtnHelp.
			this.BtnHelp_OnClick(null, null);
		}

		/// <summary>
		/// Binds the tag list with a leading 全部 entry (id -1) and appends each tag's member count
		/// to its name. The suffix lands on the same WeixinTag objects held in _weixinTags, since
		/// ToList copies only references. For example, with 50 users of whom 12 carry tag 7, the
		/// entries read 全部 （共50人） and tag 7's name followed by （共12人）.
		/// </summary>
		private void UpdateTags(List<WeixinTag> tags)
		{
			this._weixinTags = tags;
			List<WeixinTag> list = tags.ToList<WeixinTag>();
			list.Insert(0, new WeixinTag(-1, "全部"));
			foreach (WeixinTag weixinTag in list)
			{
				int count = (weixinTag.Id == -1) ? this._weixinUsers.Count : this._weixinUsers.Count((WeixinUser x) => x != null && x.TagIds != null && x.TagIds.Contains(weixinTag.Id));
				weixinTag.Name += string.Format(" （共{0}人）", count);
			}
			this.ddlTags.ItemsSource = list;
		}

		/// <summary>
		/// Must run before UpdateTags, whose counts read _weixinUsers.
		/// </summary>
		private void UpdateUsers(List<WeixinUser> users)
		{
			this._weixinUsers = users;
			this.lblTotalUsers.Text = "总粉丝数：" + users.Count.ToString();
		}

		/// <summary>
		/// True while a sync runs; it blocks start, pause and cancel.
		/// </summary>
		private bool _busySyncing;

		private SyncManager _syncManager;

		private CurrentTask _task;

		private bool _busySending;

		private readonly List<SendLog> _logs = new List<SendLog>();

		/// <summary>
		/// Null until the first render, so the first result always renders.
		/// </summary>
		private DateTime? _lastRenderLogTime;

		/// <summary>
		/// Null until a send starts or a resumed task is rebuilt; cancel sets it back to null.
		/// </summary>
		private SendManager _manager;

		/// <summary>
		/// The last synced or loaded users; send, resume and tag counts all read from this list.
		/// </summary>
		private List<WeixinUser> _weixinUsers = new List<WeixinUser>();

		/// <summary>
		/// Tags without the 全部 entry, so each index here is one lower than in ddlTags.
		/// </summary>
		private List<WeixinTag> _weixinTags = new List<WeixinTag>();

		private delegate void EmptyDelegate();
	}
}
