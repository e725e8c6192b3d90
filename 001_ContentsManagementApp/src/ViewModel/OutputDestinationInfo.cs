/*
 * Holds the state of one output destination shown as a row in the progress dialog: its destination
 * text, a progress value and result that notify the view, and an error text. Both constructors
 * start progress at 0 and the result at None. The parameterless one leaves OutputDestination null.
 */
using ContentsManagementApp.View;
using Microsoft.WindowsAPICodePack.Dialogs;
using Prism.Mvvm;


namespace ContentsManagementApp.ViewModel
{
    public class OutputDestinationInfo :BindableBase
    {

        /// <summary>プログレス</summary>
        private double progressValue;
        /// <summary>
        /// On a percent scale: the progress dialog writes per-mille divided by 10, and 100.0 on
        /// success.
        /// </summary>
        public double ProgressValue
        {
            get
            {
                return progressValue;
            }
            set
            {
                this.SetProperty(ref this.progressValue, value);
            }
        }

        /// <summary>出力先</summary>
        public string OutputDestination
        {
            get;
            private set;
        }

        /// <summary>出力の結果</summary>
        private OutputResult result;
        public OutputResult Result
        {
            get
            {
                return result;
            }
            set
            {
                this.SetProperty(ref this.result, value);
            }
        }

        /// <summary>
        /// A plain property with no change notification. The dialog fills it when a row fails and
        /// reads it only when the result button is pressed.
        /// </summary>
        public string ErrorDescription { get; set; }

        public OutputDestinationInfo(string outputDestionation)
        {
            this.OutputDestination = outputDestionation;

            this.ProgressValue = 0.0;
            this.Result = OutputResult.None;
        }

        public OutputDestinationInfo()
        {
            this.ProgressValue = 0.0;
            this.Result = OutputResult.None;
        }

    }
}
