/*
 * Dialog telling the user which IP to add to the account's whitelist.
 */
using System.Windows;

namespace BrilaRa
{
	public partial class TipIp : Window
	{
		public TipIp(string ip)
		{
			this.InitializeComponent();
			this.txtTip.Text = "请将您的IP：" + ip + " 按照下图所示添加到公众号后台的白名单里面方可登陆";
		}
	}
}
