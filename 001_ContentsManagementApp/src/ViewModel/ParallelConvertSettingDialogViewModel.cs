/*
 * Backs a dialog that offers three localized quality labels and closes with true on OK or false on
 * Cancel. The caller reads Quality_SelectedIndex after the dialog closes.
 */
using Prism.Commands;
using System.Windows.Input;

namespace ContentsManagementApp.ViewModel
{
	internal class ParallelConvertSettingDialogViewModel : DialogViewModelBase
	{
		private static readonly string STANDARD_QUALITY = App.LoadString("CONVERT_QUALITY_STANDARD");

		private static readonly string LOW_IMAGE_QUALITY = App.LoadString("CONVERT_QUALITY_LOW");

		private static readonly string HIGH_IMAGE_QUALITY = App.LoadString("CONVERT_QUALITY_HIGH");

		private int quality_SelectedIndex;

		private string[] quality_List;

		/// <summary>
		/// The order is high, standard, low, so index 0 is the highest quality. The static labels
		/// above are loaded before this instance field is set, because static initializers run
		/// before any instance is created.
		/// </summary>
		private readonly string[] CONVERT_QUALITY_ITEM = new string[3] { HIGH_IMAGE_QUALITY, STANDARD_QUALITY, LOW_IMAGE_QUALITY };

		public ICommand OkButtonClickCommand { get; private set; }

		public ICommand CancelButtonClickCommand { get; private set; }

		public int Quality_SelectedIndex
		{
			get
			{
				return quality_SelectedIndex;
			}
			set
			{
				SetProperty(ref quality_SelectedIndex, value, "Quality_SelectedIndex");
			}
		}

		public string[] Quality_List
		{
			get
			{
				return quality_List;
			}
			set
			{
				SetProperty(ref quality_List, value, "Quality_List");
			}
		}

		public ParallelConvertSettingDialogViewModel()
		{
			OkButtonClickCommand = new DelegateCommand(OkButtonClicked);
			CancelButtonClickCommand = new DelegateCommand(CanceledButtonClicked);
			Quality_List = CONVERT_QUALITY_ITEM;
			// Index 1 preselects the standard quality label.
			Quality_SelectedIndex = 1;
		}

		private void OkButtonClicked()
		{
			CloseDialog(result: true);
		}

		private void CanceledButtonClicked()
		{
			CloseDialog(result: false);
		}
	}
}
