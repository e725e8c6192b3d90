/*
 * Selectable output resolutions, named by standard display format abbreviations.
 */
namespace ContentsManagementApp.Model
{
	public enum Resolution
	{
		XGA,
		WXGA,
		FullHD,
		WUXGA

	}
}
