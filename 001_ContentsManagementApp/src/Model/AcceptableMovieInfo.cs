/*
 * Describes the movie formats a project can accept, each with a localized label and a folder image
 * loaded from the application's resources. CreateTable must run once before GetInstance,
 * DefalutFolderImage or Table are used, because it builds the three shared entries they read.
 * Table holds the entries the user may pick from: all three, or only the AVI entry when
 * App.CheckOpenApplicationWithWindows7 returns true.
 */
using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ContentsManagementApp.Model
{
	public enum AcceptableMovieFormat
	{
		MP4_AVI = 0,
		MP4_only,
		AVI_only,
	}

	public class AcceptableMovieInfo
	{
		public static AcceptableMovieInfo[] Table { get; private set; }
		/// <summary>
		/// A separate AVI_only object, not one of the entries in _instance, so it is not
		/// reference-equal to GetInstance(AVI_only).
		/// </summary>
		public static AcceptableMovieInfo OldProject { get; private set; }
		public AcceptableMovieFormat FormatID { get; private set; }

		public const AcceptableMovieFormat DefaultID = AcceptableMovieFormat.MP4_AVI;

		private static AcceptableMovieInfo[] _instance { get; set; }

		private string _displayName;
		private AcceptableMovieInfo(AcceptableMovieFormat id, string idLabel,string idFolderImage)
		{
			FormatID = id;
			// ToString returns this label, so the entry shows its localized text wherever it is
			// displayed as a string.
			_displayName = App.LoadString(idLabel);

            FolderImage = new BitmapImage(new Uri("pack://application:,,,/Image/" + idFolderImage));
        }

        public static void CreateTable()
		{
			_instance = new AcceptableMovieInfo[]{
				new AcceptableMovieInfo(AcceptableMovieFormat.MP4_AVI,
										"PROJECT_SETTING_MP4_AVI_PROJECT_ITEM",
										"folder_150x100_color.png"
										),
				new AcceptableMovieInfo(AcceptableMovieFormat.MP4_only,
										"PROJECT_SETTING_MP4_PROJECT_ITEM",
										"folder_mp4_150x100_color.png"
										),
				new AcceptableMovieInfo(AcceptableMovieFormat.AVI_only,
										"PROJECT_SETTING_AVI_PROJECT_ITEM",
										"folder_avi_150x100_color.png"
										)
			};
			OldProject = new AcceptableMovieInfo(AcceptableMovieFormat.AVI_only,
										"PROJECT_SETTING_AVI_PROJECT_ITEM",
										"folder_avi_150x100_color.png");

			//Windows7の時はAVIのビューのみを表示させる（他の映像を対象外にする）
			if (App.CheckOpenApplicationWithWindows7()) {
				// Reuses the existing AVI_only entry, so GetInstance and Table hand out the same
				// object.
				Table = new AcceptableMovieInfo[] { GetInstance(AcceptableMovieFormat.AVI_only) };
			}
			else {
				Table = _instance;
			}
		}

		public static AcceptableMovieInfo GetInstance(AcceptableMovieFormat id)
		{
			// Returns null when no entry has the id; before CreateTable has run, _instance is null
			// and Array.Find throws.
			return Array.Find(_instance, x => x.FormatID == id);
		}

        public override string ToString()
        {
            return this._displayName;
        }

        public ImageSource FolderImage { get; private set; }

        public static ImageSource DefalutFolderImage
        {
            get
            {
                // Index 0 is the MP4_AVI entry, which matches DefaultID.
                return _instance[0].FolderImage;
            }
        }
    }
}
