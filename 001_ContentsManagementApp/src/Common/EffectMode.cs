/*
 * Effect modes with fixed values from zero, each with a reversed counterpart.
 */
namespace ContentsManagementApp.Common
{
	public enum EffectMode : int
	{
		none = 0,
		vignette = 1, reverseVignette = 2,
		highlight = 3, reverseHighlight = 4,
	}
}
