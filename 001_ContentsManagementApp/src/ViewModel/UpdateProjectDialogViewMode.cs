/*
 * Lets the user choose a projector resolution from ProjectorResolution.Table, starting from the
 * value passed in. OK and Cancel close the dialog with true or false, and the caller reads
 * ResolutionSelectedItem for the choice.
 */
using ContentsManagementApp.Model;

using Prism.Commands;
using Prism.Mvvm;



namespace ContentsManagementApp.ViewModel
{
	class UpdateProjectDialogViewMode : DialogViewModelBase
	{
		public ProjectorResolution[] ResolutionTable
		{
			get { return ProjectorResolution.Table; }
		}

		private ProjectorResolution _resolutionSelectedItem;
		public ProjectorResolution ResolutionSelectedItem {
			get { return _resolutionSelectedItem; }
			set { SetProperty(ref _resolutionSelectedItem, value); }
		}

		public System.Windows.Input.ICommand OkButtonClickCommand { get; private set; }
		public System.Windows.Input.ICommand CancelButtonClickCommand { get; private set; }

		public UpdateProjectDialogViewMode(ProjectorResolution defValue)
		{
			this.OkButtonClickCommand = new DelegateCommand(OkButtonClicked);
			this.CancelButtonClickCommand = new DelegateCommand(CancelButtonClicked);

			// Goes through the property setter, so SetProperty raises change notification for the
			// initial value.
			this.ResolutionSelectedItem = defValue;
		}


		// OKボタン押下
		private void OkButtonClicked()
		{
			this.CloseDialog(true);
		}

		// Cancelボタン押下
		private void CancelButtonClicked()
		{
			this.CloseDialog(false);
		}

	}
}
