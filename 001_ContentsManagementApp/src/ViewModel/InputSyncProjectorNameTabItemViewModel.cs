/*
 * Lets the user type a projector name for synchronisation and, when the add button is pressed,
 * hands it to AddProjectorEvent subscribers.
 */
using Prism.Commands;
using Prism.Mvvm;
using System.Windows.Input;

namespace ContentsManagementApp.ViewModel
{
    public class InputSyncProjectorNameTabItemViewModel : BindableBase
    {
        public delegate void AddProjectorEventHandler(string _projectorName);
        public event AddProjectorEventHandler AddProjectorEvent;

        public ICommand AddSyncProjectorButtonCommand { get; private set; }

        private string syncProjectorText;
        public string SyncProjectorText
        {
            get { return syncProjectorText; }
            set { this.SetProperty(ref syncProjectorText, value); }
        }

        public InputSyncProjectorNameTabItemViewModel()
        {
            this.SyncProjectorText = "";
            this.AddSyncProjectorButtonCommand = new DelegateCommand(AddSyncProjectorButtonClicked);
        }

        private void AddSyncProjectorButtonClicked()
        {
            // Null or empty text raises nothing. Any other text, including whitespace only, is
            // passed as typed, and the box is not cleared afterwards.
            if(string.IsNullOrEmpty(SyncProjectorText))
            {
                return;
            }

            AddProjectorEvent?.Invoke(SyncProjectorText);
        }
    }
}
