/*
 * Runs the top screen by creating one view model per navigation page, binding each to a page
 * instance held in a fixed list, and navigating the host Frame to the page for whichever side
 * button is pressed. Project-created and project-opened events from the new and open pages are
 * re-raised here, so the window needs to subscribe only to this view model. The Frame's
 * NavigationService is captured on its first load. The first page shown is the open page when the
 * config has recent folders, and the new-project page otherwise. RecentProjectInfo, the row model
 * for the project lists, imports each folder to fill in its name, icon and modified text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Navigation;
using Prism.Commands;
using Prism.Mvvm;
using ContentsManagementApp.Common;
using ContentsManagementApp.Model;

using ContentsManagementApp.View;

namespace ContentsManagementApp.ViewModel
{
    /// <summary>
    /// Most side-button handlers set their IsChecked flag, refresh the target page's data, and only
    /// then navigate, so the page appears already filled.
    /// </summary>
    class TopScreenViewModel : BindableBase
    {
        public delegate void CreateProjectEventHandler(string projRootFolder, ProjectInfo info);

        public event CreateProjectEventHandler CreateProjectEvent = null;

        public delegate void OpenProjectEventHandler(string projRootFolder, ProjectInfo info);

        public event OpenProjectEventHandler OpenProjectEvent = null;

        public delegate void RefreshEventHandle(FlowDirection _flowValue);

        public event RefreshEventHandle ChangeFlowDirectionEvent;

        /// <summary>
        /// Stays null until FrameLoaded runs; TransitionTargetPanel skips navigation while it is
        /// null.
        /// </summary>
        NavigationService navigationService = null;

        public DelegateCommand FlowDirectionButtonCommand { get; private set; }

        public DelegateCommand CreateNewProjectButtonCommand { get; private set; }

        public DelegateCommand OpenProjectButtonCommand { get; private set; }

        public DelegateCommand OutputProjectButtonCommand { get; private set; }

        public DelegateCommand ConvertProjectButtonCommand { get; private set; }

        public DelegateCommand ProjectSettingButtonCommand { get; private set; }

        public DelegateCommand InfomationProjectButtonCommand { get; private set; }

        public ICommand FrameLoad { get; set; }

        /// <summary>
        /// Starts at the enum's default value, LeftToRight, so the first click of the
        /// flow-direction button switches to RightToLeft.
        /// </summary>
        public FlowDirection DetermineFlowDirection { get; private set; }

        public NewProjectPageViewModel NewProjectPageViewModel { get; set; }

        public OpenProjectPageViewModel OpenProjectPageViewModel { get; set; }

        public OutputProjectPageViewModel OutputProjectPageViewModel { get; set; }

        public ConvertPageViewModel ConvertPageViewModel { get; set; }
        
        public ProjectSettingPageViewModel SettingPageViewModel { get; set; }

        public InfomationPageViewModel InfomationPageViewModel { get; set; }

        private bool createNewProjectIsChecked = false;
        public bool CreateNewProjectIsChecked
        {
            get { return createNewProjectIsChecked; }
            set { SetProperty(ref createNewProjectIsChecked, value); }
        }

        private bool openProjectIsChecked = false;
        public bool OpenProjectIsChecked
        {
            get { return openProjectIsChecked; }
            set { SetProperty(ref openProjectIsChecked, value); }
        }

        private bool outputProjectIsChecked = false;
        public bool OutputProjectIsChecked
        {
            get { return outputProjectIsChecked; }
            set { SetProperty(ref outputProjectIsChecked, value); }
        }

        private bool convertProjectIsChecked = false;
        public bool ConvertProjectIsChecked
        {
            get { return convertProjectIsChecked; }
            set { SetProperty(ref convertProjectIsChecked, value); }
        }

        private bool _projectSettingIsChecked = false;
        public bool ProjectSettingIsChecked
        {
            get { return _projectSettingIsChecked; }
            set { SetProperty(ref _projectSettingIsChecked, value); }
        }

        private bool infomationProjectIsChecked = false;
        public bool InfomationProjectIsChecked
        {
            get { return infomationProjectIsChecked; }
            set { SetProperty(ref infomationProjectIsChecked, value); }
        }
        
        /// <summary>
        /// The pages are created once with this view model and reused on every navigation. They are
        /// indexed by casting NavigationPanel values, so this list's order must match that enum's
        /// numeric values.
        /// </summary>
        private List<Page> panelList = new List<Page>()
        {
            new View.NewProjectPage(),
            new View.OpenProjectPage(),
            new View.OutputProjectPage(),
            new View.ConvertPage(),
            new View.InfomationPage(),
            new View.ProjectSettingPage()
        };


        public TopScreenViewModel(ICreateDialogService dlgCreator)
        {

            this.FlowDirectionButtonCommand = new DelegateCommand(() => { this.FlowDirectionButtonClick(); });

            this.CreateNewProjectButtonCommand = new DelegateCommand(() => { this.CreateNewProjectButtonClick(); });

            this.OpenProjectButtonCommand = new DelegateCommand(() => { this.OpenProjectButtonClick(); });

            this.OutputProjectButtonCommand = new DelegateCommand(() => { this.OutputProjectButtonClick(); });

            this.ConvertProjectButtonCommand = new DelegateCommand(() => { this.ConvertProjectButtonClick(); });

            this.ProjectSettingButtonCommand = new DelegateCommand(() => { this.ProjectSettingButtonClick(); });

            this.InfomationProjectButtonCommand = new DelegateCommand(() => { this.InfomationProjectButtonClick(); });

            // The view invokes FrameLoad with its Frame as the parameter, which is what makes
            // navigation possible.
            this.FrameLoad = new DelegateCommand<Frame>(FrameLoaded);

            NewProjectPageViewModel = new NewProjectPageViewModel();
            // Each view model that needs dialogs gets fresh ones from the factory; the output page
            // takes two.
            OpenProjectPageViewModel = new OpenProjectPageViewModel(dlgCreator.CreateDialog<UpdateProjectDialog>());
            OutputProjectPageViewModel = new OutputProjectPageViewModel(dlgCreator.CreateDialog<OutputProjectDialog>(), dlgCreator.CreateDialog<UpdateProjectDialog>());
            ConvertPageViewModel = new ConvertPageViewModel();
            SettingPageViewModel = new ProjectSettingPageViewModel();
            InfomationPageViewModel = new InfomationPageViewModel();

            // DataContext is assigned through the same enum indices that TransitionTargetPanel
            // uses, which ties each page to its view model.
            this.panelList[(int)NavigationPanel.newProject  ].DataContext = NewProjectPageViewModel;
            this.panelList[(int)NavigationPanel.openProject ].DataContext = OpenProjectPageViewModel;
            this.panelList[(int)NavigationPanel.outputProject].DataContext = OutputProjectPageViewModel;
            this.panelList[(int)NavigationPanel.convert     ].DataContext = ConvertPageViewModel;
            this.panelList[(int)NavigationPanel.setting     ].DataContext = SettingPageViewModel;
            this.panelList[(int)NavigationPanel.infomation  ].DataContext = InfomationPageViewModel;

            // These handlers re-raise the child events with the same arguments; if nothing
            // subscribed here, the invoke does nothing.
            NewProjectPageViewModel.CreateProjectEvent += (string projRootFolder, ProjectInfo info) =>
            {
                CreateProjectEvent?.Invoke(projRootFolder, info);
            };
            OpenProjectPageViewModel.OpenProjectEvent += (string projRootFolder, ProjectInfo info) =>
            {
                OpenProjectEvent?.Invoke(projRootFolder, info);
            };
        }

        /// <summary>
        /// The new direction is raised through the event before DetermineFlowDirection is updated.
        /// </summary>
        private void FlowDirectionButtonClick()
        {
            if(DetermineFlowDirection.Equals(FlowDirection.LeftToRight))
            {
                ChangeFlowDirectionEvent(FlowDirection.RightToLeft);
                DetermineFlowDirection = FlowDirection.RightToLeft;
            }
            else
            {
                ChangeFlowDirectionEvent(FlowDirection.LeftToRight);
                DetermineFlowDirection = FlowDirection.LeftToRight;
            }
        }

        private void CreateNewProjectButtonClick()
        {
            CreateNewProjectIsChecked = true;
            // The new-project form is reloaded with defaults each time the page is chosen.
            NewProjectPageViewModel.LoadDefaultProject();
            
            this.TransitionTargetPanel(NavigationPanel.newProject);
        }

        private void OpenProjectButtonClick()
        {
            OpenProjectIsChecked = true;
            // The recent list is reloaded from config on every visit, which also resets its source
            // selector to index 0.
            OpenProjectPageViewModel.ShowRecentProject();

            this.TransitionTargetPanel(NavigationPanel.openProject);
        }

        private void OutputProjectButtonClick()
        {
            OutputProjectIsChecked = true;
            OutputProjectPageViewModel.ShowRecentProject();

            this.TransitionTargetPanel(NavigationPanel.outputProject);
        }

        private void ConvertProjectButtonClick()
        {
            ConvertProjectIsChecked = true;
            // Both convert paths are reloaded before each visit, output first and then input.
            ConvertPageViewModel.LoadDefaultOutputPath();
            ConvertPageViewModel.LoadDefaultInputPath();

            this.TransitionTargetPanel(NavigationPanel.convert);
        }

        private void ProjectSettingButtonClick()
        {
            // The settings page is shown without any data refresh.
            ProjectSettingIsChecked = true;

            this.TransitionTargetPanel(NavigationPanel.setting);
        }

        private void InfomationProjectButtonClick()
        {
            InfomationProjectIsChecked = true;

            this.TransitionTargetPanel(NavigationPanel.infomation);
        }

        private void TransitionTargetPanel(NavigationPanel _navi_panel)
        {
            // Any open format dialog on the convert page is closed before every page switch,
            // whatever the target.
            this.ConvertPageViewModel.CloseAvailableConvertFormatDialog();
            if (navigationService != null)
            {
                navigationService.Navigate(panelList[(int)_navi_panel]);
            }
        }

        private void FrameLoaded(Frame _frame)
        {
            // Only the first load captures the service and picks the start page; later calls do
            // nothing.
            if(navigationService == null)
            {
                this.navigationService = _frame.NavigationService;
                
                AppConfigDataManager configData = AppConfigDataManager.GetInstance();
                // For example, with two recent folders in config the open page is shown, and with
                // none the new-project page is shown.
                if (configData.configData.recentFolders.Count > 0)
                {
                    this.OpenProjectButtonClick();
                }
                else
                {
                    this.CreateNewProjectButtonClick();
                }
            }
        }

        /// <summary>
        /// Reloads only the new, open and output pages; the convert, settings and information pages
        /// are not refreshed.
        /// </summary>
        public void UpdateDisplayInfo()
        {
            this.NewProjectPageViewModel.LoadDefaultProject(); 
            this.OpenProjectPageViewModel.ShowRecentProject();
            this.OutputProjectPageViewModel.ShowRecentProject();
        }

        /// <summary>
        /// Device-change notices go only to the two pages whose lists hold removable-drive rows.
        /// </summary>
        public void OnDeviceChanged()
        {
            this.OpenProjectPageViewModel.OnDeviceChanged();
            this.OutputProjectPageViewModel.OnDeviceChanged();
        }
    }

    /// <summary>
    /// 最近開いたプロジェクトリスト1行の情報
    /// </summary>
    public class RecentProjectInfo
    {
        public string ProjectName { get; set; }

        public System.Windows.Media.ImageSource FolderImage { get; set; }

        public string ProjectPath { get; set; }

        public string Modified { get; set; }

        /// <summary>
        /// Only the folder constructor sets this to true, so only rows built from config folders
        /// can be deleted.
        /// </summary>
        public bool CanDelete { get; private set; } // リストの削除を許可する項目

        /// <summary>
        /// Computed from CanDelete; the class raises no property-change events, so the view reads
        /// this value only when it binds.
        /// </summary>
        public Visibility ContextMenuVisibility
        {
            get { return CanDelete ? Visibility.Visible : Visibility.Hidden; }
        }

        /// <summary>
        /// Used for removable-drive rows, which get the default folder image and no delete option;
        /// the caller fills in the remaining properties.
        /// </summary>
        public RecentProjectInfo()
        {
            this.FolderImage = AcceptableMovieInfo.DefalutFolderImage;
            this.CanDelete = false;
        }

        /// <summary>
        /// Builds a row from a config folder. The outer catch turns a failure constructing
        /// AutoStartSfc or checking the file into a not-found row. The inner catch handles a failed
        /// import, keeping the modified text but showing the not-found name.
        /// </summary>
        public RecentProjectInfo(string _folder)
        {
            this.ProjectPath = _folder;
            this.FolderImage = AcceptableMovieInfo.DefalutFolderImage;
            this.CanDelete = true;
            try
            {
                AutoStartSfc controller = new AutoStartSfc(_folder);

                if (controller.IsFileExist())
                {
                    try
                    {
                        ProjectInfo projInfo = controller.Import();

                        this.ProjectName = projInfo.ProjectName;
                        this.FolderImage = projInfo.MovieType.FolderImage;
                    }
                    catch
                    {
                        this.ProjectName = App.LoadString("COMMON_PROJECT_OPEN_ERROR_MESSAGE_BODY_TARGET_PROJECT_NOT_FOUND");
                    }
                    this.Modified = GetModifiedString(_folder);
                }
                else
                {
                    this.Modified = App.LoadString("COMMON_ERROR_MESSAGE_TARGET_FOLDER_NOT_FOUND");
                    // A missing project file gives a not-found text in both the name and the
                    // modified columns.
                    this.ProjectName = App.LoadString("COMMON_PROJECT_OPEN_ERROR_MESSAGE_BODY_TARGET_PROJECT_NOT_FOUND");
                }
            }
            catch
            {
                this.Modified = App.LoadString("COMMON_ERROR_MESSAGE_TARGET_FOLDER_NOT_FOUND");
                this.ProjectName = App.LoadString("COMMON_PROJECT_OPEN_ERROR_MESSAGE_BODY_TARGET_PROJECT_NOT_FOUND");
            }
        }

        public bool IsRemoveable()
        {
            // Returns true only when the path is exactly its own root: E:\ gives true, while
            // E:\Proj gives false. The drive type is not checked here, so a fixed-drive root also
            // returns true.
            return (System.IO.Path.GetPathRoot(this.ProjectPath) == this.ProjectPath);
        }

        /// <summary>
        /// 更新日時
        /// 我々のプロジェクト作成日ではなく，単純にフォルダの最終更新日時であることに注意
        /// </summary>
        public static string GetModifiedString(string _folder)
        {
            // Directory.GetLastWriteTime returns a 1601 date for a missing path rather than
            // throwing, so the year check turns that case into an empty string, as it does for
            // removable roots and any exception.
            try
            {
                System.DateTime info = System.IO.Directory.GetLastWriteTime(_folder);
                if ((info.Year >= 1900) && (IsRemovableRoot(_folder) != true))
                {
                    // The result is the localized prefix followed by the folder's last write time,
                    // for example 2020/01/31 09:05:00 after the prefix.
                    return (App.LoadString("COMMON_PROJECT_MODIFIED") + info.ToString("yyyy/MM/dd HH:mm:ss"));
                }
            }
            catch
            {
            }
            return "";
        }

        public static bool IsRemovableRoot(string _path)
        {
            try
            {
                // The path must first be exactly a root, such as E:\, before DriveInfo is asked
                // for the drive type; any exception reads as false.
                if (System.IO.Path.GetPathRoot(_path) == _path)
                {
                    System.IO.DriveInfo di = new System.IO.DriveInfo(_path);
                    if (di.DriveType == System.IO.DriveType.Removable)
                    {
                        return true;
                    }
                }
            }
            catch
            {
                return false;
            }
            return false;
        }
    }
}
