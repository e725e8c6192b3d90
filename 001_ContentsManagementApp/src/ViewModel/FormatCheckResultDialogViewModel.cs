/*
 * Backs a dialog that shows a format check result with heading and input file text. It also has a
 * command that hands the available-formats dialog over to the parent ConvertPageViewModel. On the
 * first run of that command only, the parent is asked to close that dialog before showing it;
 * later runs only ask it to show. With a null parent the command does nothing.
 */
using Prism.Commands;
using Prism.Mvvm;

namespace ContentsManagementApp.ViewModel
{
    /// <summary>
    /// 変換可能フォーマットを確認するためのダイアログのViewModel
    /// </summary>
    internal class FormatCheckResultDialogViewModel : BindableBase
    {
        public DelegateCommand AvailableConvertFormatsCommand { get; private set; }

        private string detailHeadingText;
        public string DetailHeadingText
        {
            get { return detailHeadingText; }
            set { this.SetProperty(ref detailHeadingText, value); }
        }

        private string inputFileInfoText;
        public string InputFileInfoText
        {
            get { return inputFileInfoText; }
            set { this.SetProperty(ref inputFileInfoText, value); }
        }

        private ConvertPageViewModel parentPage;
        /// <summary>
        /// True until the command first runs. After that the close step is skipped.
        /// </summary>
        private bool isDialogNotOpened;

        public FormatCheckResultDialogViewModel(ConvertPageViewModel _parent)
        {
            parentPage = _parent;
            this.isDialogNotOpened = true;

            this.AvailableConvertFormatsCommand = new DelegateCommand(ShowAvailableConvertFormatDialog);
        }

        private void ShowAvailableConvertFormatDialog()
        {
            if (this.isDialogNotOpened)
            {
                parentPage?.CloseAvailableConvertFormatDialog();
                this.isDialogNotOpened = false;
            }
            
            parentPage?.ShowAvailableConvertFormatDialog();
        }
    }
}
