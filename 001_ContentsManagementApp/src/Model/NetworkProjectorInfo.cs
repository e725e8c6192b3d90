/*
 * Holds one network projector's name, address, optional credentials, selection flags and upload
 * check result as bindable properties. Their setters go through SetProperty, which raises
 * PropertyChanged only when the value actually changes. The signage flags and panel size are plain
 * auto-properties that raise no notification. Instances are built from a name and address
 * (optionally with credentials) or copied property by property from another instance.
 */
using System.Windows.Media.Animation;

using Microsoft.WindowsAPICodePack.Dialogs;
using Prism.Mvvm;

namespace ContentsManagementApp.Model
{
    public class NetworkProjectorInfo : BindableBase
    {
        /// <summary>
        /// Result of checking whether content can be uploaded. The name-based constructors start it
        /// at NotConfirmation, and the copy constructor carries it over.
        /// </summary>
        public enum ProjectorUploadStatus
        {
            /// <summary>未確認</summary>
            NotConfirmation,
            /// <summary>見つからない</summary>
            NotFound,
            /// <summary>アップロード可能</summary>
            Uploadable,
            /// <summary>アップロード不可</summary>
            NoUploadable,
        }
        bool isSelected;
        public bool IsSelected
        {
            get { return isSelected; }
            set { SetProperty(ref isSelected, value); }
        }

        bool isSelectEnable;
        /// <summary>
        /// Starts false in the name-based constructors and is copied as is by the copy constructor.
        /// </summary>
        public bool IsSelectEnable
        {
            get { return isSelectEnable; }
            set { SetProperty(ref isSelectEnable, value); }
        }

        string projectorName;
        public string ProjectorName
        {
            get { return projectorName; }
            set { SetProperty(ref projectorName, value); }
        }

        string ipAddress;
        public string IpAddress
        {
            get { return ipAddress; }
            set { SetProperty(ref ipAddress, value); }
        }

        ProjectorUploadStatus uploadStatus;
        public ProjectorUploadStatus UploadStatus
        {
            get { return uploadStatus; }
            set { SetProperty(ref uploadStatus, value); }
        }

        string userName;
        /// <summary>
        /// Null when the two-argument constructor is used. The four-argument and copy constructors
        /// set it.
        /// </summary>
        public string UserName
        {
            get { return userName; }
            set { SetProperty(ref userName, value); }
        }

        string password;
        /// <summary>
        /// Kept as given, with change notification like the other bindable properties.
        /// </summary>
        public string Password
        {
            get { return password; }
            set { SetProperty(ref password, value); }
        }

        /// <summary>サイネージモードサポート確認</summary>
        public bool IsSignageSupported { get; set; }

        /// <summary>サイネージモードon/off確認</summary>
        public bool IsSignageModeOn { get; set; }

        /// <summary>room resolution width</summary>
        public int PanelWidth { get; set; }

        /// <summary>room resolution heihgt</summary>
        public int PanelHeight { get; set; }

        /// <summary>コンストラクター</summary>
        /// <param name="_projectorName"></param>
        /// <param name="_ipAddress"></param>
        public NetworkProjectorInfo(string _projectorName, string _ipAddress)
        {
            // IsSignageSupported, IsSignageModeOn, PanelWidth and PanelHeight are not set by
            // either name-based constructor, so they keep their defaults of false and 0.
            IsSelected = false;
            IsSelectEnable = false;
            ProjectorName = _projectorName;
            IpAddress = _ipAddress;
            UploadStatus = ProjectorUploadStatus.NotConfirmation;
            UserName = null;
            Password = null;
        }

        /// <summary>コンストラクター</summary>
        /// <param name="_projectorName"></param>
        /// <param name="_ipAddress"></param>
        /// <param name="_userName"></param>
        /// <param name="_password"></param>
        public NetworkProjectorInfo(string _projectorName, string _ipAddress, string _userName, string _password)
        {
            IsSelected = false;
            IsSelectEnable = false;
            ProjectorName = _projectorName;
            IpAddress = _ipAddress;
            UploadStatus = ProjectorUploadStatus.NotConfirmation;
            UserName = _userName;
            Password = _password;
        }

        public NetworkProjectorInfo(NetworkProjectorInfo _srcNetworkProjector)
        {
            // Copies every property, including the four auto-properties that the other
            // constructors leave at their defaults. Setting each value raises PropertyChanged on
            // the new object.
            IsSelected = _srcNetworkProjector.IsSelected;
            IsSelectEnable = _srcNetworkProjector.IsSelectEnable;
            ProjectorName = _srcNetworkProjector.ProjectorName;
            IpAddress = _srcNetworkProjector.IpAddress;
            UploadStatus = _srcNetworkProjector.UploadStatus;
            UserName = _srcNetworkProjector.UserName;
            Password = _srcNetworkProjector.Password;
            IsSignageSupported = _srcNetworkProjector.IsSignageSupported;
            IsSignageModeOn = _srcNetworkProjector.IsSignageModeOn;
            PanelHeight = _srcNetworkProjector.PanelHeight;
            PanelWidth = _srcNetworkProjector.PanelWidth;
        }
}
}
