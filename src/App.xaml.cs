using System.Windows;

namespace BrilaRa
{
	public partial class App : Application
	{
	}
}
