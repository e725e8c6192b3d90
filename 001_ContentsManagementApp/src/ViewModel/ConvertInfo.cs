/*
 * Holds the per-file state for one row of the conversion progress list: input path, progress bar
 * bounds and value, outcome code, error text and output naming. Every setter goes through
 * SetProperty, which raises change notification only when the value differs, so bound views
 * refresh as the conversion loop updates the row.
 */
using Prism.Mvvm;

namespace ContentsManagementApp.ViewModel
{
    public class ConvertInfo : BindableBase
    {
        private string filePath;

        public string FilePath
        {
            get { return filePath; }
            set { SetProperty(ref filePath, value); }
        }

        private int progressValue;

        public int ProgressValue
        {
            get { return progressValue; }
            set { SetProperty(ref progressValue, value); }
        }

        /// <summary>
        /// Outcome code as the progress dialog sets it: 0 until the file is processed, 1 after a
        /// successful conversion, 2 on failure.
        /// </summary>
        private int result;

        public int Result
        {
            get { return result; }
            set { SetProperty(ref result, value); }
        }

        private string errorDescription;

        public string ErrorDescription
        {
            get { return errorDescription; }
            set { SetProperty(ref errorDescription, value); }
        }

        private string outputFileName;

        public string OutputFileName
        {
            get { return outputFileName; }
            set { SetProperty(ref outputFileName, value); }
        }

        private string outputTotalFilesText;

        public string OutputTotalFilesText
        {
            get { return outputTotalFilesText; }
            set { SetProperty(ref outputTotalFilesText, value); }
        }

        private int progressMax;

        public int ProgressMax
        {
            get { return progressMax; }
            set { SetProperty(ref progressMax, value); }
        }

        private int progressMin;

        public int ProgressMin
        {
            get { return progressMin; }
            set { SetProperty(ref progressMin, value); }
        }
    }
}
