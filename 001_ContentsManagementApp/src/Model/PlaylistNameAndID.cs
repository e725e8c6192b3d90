/*
 * Immutable pair of a playlist name and its ID, both set once by the constructor.
 */
namespace ContentsManagementApp.Model
{
    public class PlaylistNameAndID
    {
        public string PlaylistName { get; }
        public int PlaylistID { get; }

        public PlaylistNameAndID(string name, int id)
        {
            PlaylistName = name;
            PlaylistID = id;
        }
    }
}
