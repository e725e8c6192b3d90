/*
 * Playlist states; IsEditConverter treats newPlaylist and editPlaylist as editing.
 */
namespace ContentsManagementApp.Model
{
	public enum PlaylistState : int
	{
		idl,
		newPlaylist,
		editPlaylist
	}
}
