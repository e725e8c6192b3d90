/*
 * Holds the state of one media item in a conversion batch: its input path, one or two output
 * names, the quality, running flags and progress. The progress dialog's worker sets the flags and
 * cached duration while its timer raises the progress, and the dialog reads the result fields to
 * decide what its per-row result button shows.
 */
using ContentsManagementApp.Model;
using Prism.Mvvm;
using System.Collections.Generic;

namespace ContentsManagementApp.ViewModel
{
	public class ParallelConvertInfo : BindableBase
	{
		private double _progressValue;

		private ConvertResult result;

		public int MediaID { get; private set; }

		public string InputFilePath { get; private set; }

		public string OutputFileName { get; private set; }

		public string OutputFileName2 { get; private set; }

		public int Quality { get; private set; }

		public bool IsConvertingNow { get; set; }

		public bool IsMP4Transcoding { get; set; }

		public long Duration { get; set; }

		public double ProgressValue
		{
			get
			{
				return _progressValue;
			}
			set
			{
				// Progress only moves forward, so a smaller value is ignored: a reading of 40
				// after 55 leaves 55.
				if (_progressValue < value)
				{
					SetProperty(ref _progressValue, value, "ProgressValue");
				}
			}
		}

		/// <summary>
		/// InnerResult records the outcome reached by the conversion loop, while Result is the
		/// change-notified value that the result button reads.
		/// </summary>
		public ConvertResult InnerResult { get; set; }

		public ConvertResult Result
		{
			get
			{
				return result;
			}
			set
			{
				SetProperty(ref result, value, "Result");
			}
		}

		public string ErrorDescription { get; set; }

		public List<PlaylistInfo> SomeContentsNotInsertedPlaylist_List { get; private set; }

		/// <summary>
		/// Filled with the renamed part files when the converter splits its output. A non-empty
		/// list stops the second conversion pass.
		/// </summary>
		public List<string> DividedFilePathList { get; private set; }

		public ParallelConvertInfo(int mediaId, string inputFilePath, string outputFileName, string outputFileName2, int quality)
		{
			MediaID = mediaId;
			InputFilePath = inputFilePath;
			OutputFileName = outputFileName;
			OutputFileName2 = outputFileName2;
			Quality = quality;
			IsConvertingNow = false;
			IsMP4Transcoding = false;
			Duration = 0L;
			ProgressValue = 0.0;
			InnerResult = ConvertResult.None;
			Result = ConvertResult.None;
			ErrorDescription = string.Empty;
			SomeContentsNotInsertedPlaylist_List = new List<PlaylistInfo>();
			DividedFilePathList = new List<string>();
		}
	}
}
