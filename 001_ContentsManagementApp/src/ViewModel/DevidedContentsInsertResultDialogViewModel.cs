/*
 * Shows the playlists into which divided contents were not inserted, in a data grid whose maximum
 * height starts at 430. Unlike the dialogs based on DialogViewModelBase, OK closes the window
 * itself: the command expects the Window as its parameter and calls Close on it.
 */
using ContentsManagementApp.Model;
using Prism.Commands;
using Prism.Mvvm;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace ContentsManagementApp.ViewModel
{
    internal class DevidedContentsInsertResultDialogViewModel : BindableBase
    {
        public ICommand OkButtonClickCommand { get; set; }
        public List<PlaylistInfo> DevidedContentsNotInsertedPlaylist_List { get; private set; }

        private int dataGridMaxHeight;
        public int DataGridMaxHeight
        {
            get { return dataGridMaxHeight; }
            set { SetProperty(ref dataGridMaxHeight, value); }
        }

        public DevidedContentsInsertResultDialogViewModel(List<PlaylistInfo> devidedContentsNotInsertedPlaylist_List)
        {
            this.OkButtonClickCommand = new DelegateCommand<Window>(this.OkButtonClicked);

            // The caller's list object is held directly, not copied.
            this.DevidedContentsNotInsertedPlaylist_List = devidedContentsNotInsertedPlaylist_List;
            this.DataGridMaxHeight = 430;
        }

        private void OkButtonClicked(Window _window)
        {
            _window.Close();
        }
    }
}
