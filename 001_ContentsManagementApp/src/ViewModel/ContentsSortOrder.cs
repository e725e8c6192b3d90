/*
 * Content list sort orders by update time or name, descending or ascending.
 */
namespace ContentsManagementApp.ViewModel
{
	public enum ContentsSortOrder : int
	{
		UpdateTime_DESC,
		UpdateTime,
		Name_DESC,
		Name
	}
}
