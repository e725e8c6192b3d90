/*
 * Backs the page where the project type is chosen. The constructor picks the first selection. Each
 * later change of the selection is written at once into the shared app config's projectType as
 * that item's FormatID. When the Windows 7 check is true, the MP4 description is hidden and the
 * first table entry is used in place of the saved type.
 */
using ContentsManagementApp.Model;
using System.Windows;

namespace ContentsManagementApp.ViewModel
{
    public class ProjectSettingPageViewModel : Prism.Mvvm.BindableBase
    {
        public ProjectSettingPageViewModel()
        {
            if (App.CheckOpenApplicationWithWindows7())
            {
                MP4DescriptionVisibility = Visibility.Collapsed;
                ProjectTypeSelectedItem = ProjectTypeTable[0];
            }
            else
            {
                MP4DescriptionVisibility = Visibility.Visible;
                ProjectTypeSelectedItem = AcceptableMovieInfo.GetInstance(AppConfigDataManager.GetInstance().configData.projectType);
            }
        }

        private AcceptableMovieInfo _projectTypeSelectedItem = null;
        public AcceptableMovieInfo[] ProjectTypeTable { get { return AcceptableMovieInfo.Table; } }
        public AcceptableMovieInfo ProjectTypeSelectedItem 
        { 
            get
            {
                return _projectTypeSelectedItem;
            }
            set
            {
                // SetProperty returns true only when the value differs from the stored one. The
                // constructor's first assignment replaces null, so it also writes to the config.
                // On Windows 7 this overwrites the saved type with the first entry's FormatID.
                if (SetProperty(ref _projectTypeSelectedItem, value))
                {
                    AppConfigDataManager.GetInstance().configData.projectType = ProjectTypeSelectedItem.FormatID;
                }
            }
        }
        /// <summary>
        /// Set only in the constructor and never raises a change notification, so it stays fixed
        /// for the page's lifetime.
        /// </summary>
        public Visibility MP4DescriptionVisibility { get; private set; }
    }

}
