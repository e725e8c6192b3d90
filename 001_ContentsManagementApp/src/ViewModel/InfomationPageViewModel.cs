/*
 * Has no fields or behaviour; its constructor does nothing.
 */
namespace ContentsManagementApp.ViewModel
{
	class InfomationPageViewModel
	{
		public InfomationPageViewModel()
		{
		}
	}
}
