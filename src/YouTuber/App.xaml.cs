using System.Windows;

namespace YouTuber
{
	public partial class App : System.Windows.Application
	{
	}
}
