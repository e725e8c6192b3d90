/*
 * Backs a password prompt for one projector. It shows a labelled projector name, captures the
 * typed password and closes with true on confirm, or closes with false on cancel and leaves the
 * password empty. The caller reads NetworkProjectorPassword after ShowDialog returns.
 */
using ContentsManagementApp.View;
using Microsoft.WindowsAPICodePack.Dialogs;
using Prism.Commands;
using Prism.Mvvm;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ContentsManagementApp.ViewModel
{
    public class NetworkProjectorAuthenticationDialogViewModel : DialogViewModelBase
    {

        /// <summary>プロジェクタ名または、IPアドレス</summary>
        private string projectorNameText;
        public string ProjectorNameText
        {
            get
            {
                return projectorNameText;
            }
            set
            {
                this.SetProperty(ref this.projectorNameText, value);
            }
        }

        /// <summary> プロジェクタ管理者パスワード</summary>
        public string NetworkProjectorPassword
        {
            get;
            private set;
        }

        /// <summary>projector認証ボタンにバインドするコマンド</summary>
        public ICommand AuthenticationButtonClickCommand { get; private set; }
        public ICommand CancelButtonClickCommand { get; private set; }

        public NetworkProjectorAuthenticationDialogViewModel(string _projectorName)
        {
            // The displayed text is the resource label, then ": ", then the name passed in.
            this.ProjectorNameText = App.LoadString("SEARCH_NETWORK_PROJECTOR_DIALOG_PROJECTOR_NAME") + ": " + _projectorName;
            this.NetworkProjectorPassword = "";

            //メソッドをバインド(パスワードボックスの値を渡したい)
            this.AuthenticationButtonClickCommand = new DelegateCommand<PasswordBox>(this.AuthenticationButtonClicked);
            this.CancelButtonClickCommand = new DelegateCommand(this.CancelButtonClicked);
        }

        /// <summary>
        /// The PasswordBox arrives as the command parameter because its Password is not a bindable
        /// dependency property. The value is copied before the dialog closes so the caller can
        /// still read it.
        /// </summary>
        private void AuthenticationButtonClicked(PasswordBox _passwordBox)
        {
            this.NetworkProjectorPassword = _passwordBox.Password;
            this.CloseDialog(true);
        }

        private void CancelButtonClicked()
        {
            this.CloseDialog(false);
        }
    }

}
