using Privemex.Framework;

namespace Fly
{
	/// <summary>
	/// Interaction logic for _DeleteMe.xaml
	/// </summary>
	public partial class _DeleteMe : IdeaMdiChild
	{
		public _DeleteMe() { InitializeComponent(); }
	}
}
