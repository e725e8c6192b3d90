/*
 * Runs a queue of media conversions one item at a time and reports their progress and outcome to a
 * dialog. SetConvertInfo adds each item to both the displayed list and a work queue, and
 * StartConvert launches ControlProc. ControlProc dequeues each item, runs Convert on a worker
 * task, then records success, failure or cancellation and raises ConvertFinishEvent. Convert
 * writes to a temporary name, renames the result or its numbered parts, and may run a second MP4
 * pass into OutputFileName2. A 500 ms timer polls the active converter for progress, and cancel
 * flags set by the stop methods are checked by both Convert and the loop.
 */
using ContentsManagementApp.Model;
using ContentsManagementApp.View;
using MJpegConverterCLNs;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
namespace ContentsManagementApp.ViewModel
{
	internal class ParallelConvertProgressDialogViewModel : BindableBase
	{
		public delegate void ConvertFinishEventHandler(ParallelConvertInfo info);

		private EditScreenViewModel EditScreenViewModel;

		private ObservableCollection<ParallelConvertInfo> convertInfo_List;

		private string procButtonText;

		private string processStatusText;

		private ParallelConvertInfo convertInfo_SelectedItem;

		private int dataGridMaxHeight;

		private bool isControlProcButtonEnable;

		/// <summary>
		/// True while the edit screen holds a reservation. It disables the dialog's buttons and
		/// makes ControlProc poll every 500 ms until it clears.
		/// </summary>
		private bool IsReserved;

		public DelegateCommand ControlProcButtonClickCommand { get; private set; }

		public DelegateCommand<object> ResultButtonClickCommand { get; private set; }

		private void SetCommands()
		{
			ControlProcButtonClickCommand = new DelegateCommand(ControlProcButtonClicked);
			ResultButtonClickCommand = new DelegateCommand<object>(ResultButtonClicked);
		}

		public ObservableCollection<ParallelConvertInfo> ConvertInfo_List
		{
			get
			{
				return convertInfo_List;
			}
			set
			{
				SetProperty(ref convertInfo_List, value, "ConvertInfo_List");
			}
		}

		/// <summary>
		/// Holds the same objects as ConvertInfo_List. Items leave the queue as they are processed,
		/// while the list keeps every row for display.
		/// </summary>
		public Queue<ParallelConvertInfo> ConvertInfo_Que { get; private set; }

		public string ProcButtonText
		{
			get
			{
				return procButtonText;
			}
			set
			{
				SetProperty(ref procButtonText, value, "ProcButtonText");
			}
		}

		public string ProcessStatusText
		{
			get
			{
				return processStatusText;
			}
			set
			{
				SetProperty(ref processStatusText, value, "ProcessStatusText");
			}
		}

		public ParallelConvertInfo ConvertInfo_SelectedItem
		{
			get
			{
				return convertInfo_SelectedItem;
			}
			set
			{
				SetProperty(ref convertInfo_SelectedItem, value, "ConvertInfo_SelectedItem");
			}
		}

		public int DataGridMaxHeight
		{
			get
			{
				return dataGridMaxHeight;
			}
			set
			{
				SetProperty(ref dataGridMaxHeight, value, "DataGridMaxHeight");
			}
		}

		public bool IsControlProcButtonEnable
		{
			get
			{
				return isControlProcButtonEnable;
			}
			set
			{
				SetProperty(ref isControlProcButtonEnable, value, "IsControlProcButtonEnable");
			}
		}

		public bool CannotClose => playbackState == PlaybackState.running;

		private static string SaveFolderPath => PlaylistContentsData.GetMovieContentsFolder(ProjectDataManager.GetInstance().TempProjectorFolder);

		/// <summary>
		/// Gives the path the converter writes to first: "tmp" is appended directly to the output
		/// name, so clip.mp4 becomes clip.mp4tmp in the movie folder. An empty name gives null,
		/// which DeleteOutputFiles skips.
		/// </summary>
		private static string GetConvertingFilePathName(string outputFileName)
		{
			if (string.IsNullOrEmpty(outputFileName))
			{
				return null;
			}
			return Path.Combine(SaveFolderPath, outputFileName + "tmp");
		}

		public enum PlaybackState
		{
			running,
			paused,
			stopped,
			closed,
			finished
		}

		/// <summary>
		/// ControlProc sets running at its start and finished in its finally block. StartConvert
		/// acts only from stopped or finished, and paused is set only by
		/// StopConvertAndDeleteConvertor.
		/// </summary>
		private PlaybackState playbackState;

		private MJpegConverterCL converter;

		/// <summary>
		/// These cancel flags are set by the stop methods. Convert reads them after the converter
		/// returns, and ControlProc reads them after each item and clears each flag it acts on.
		/// </summary>
		private bool DialogCancelButtonClicked;

		private bool ConvertContentCancelAndDeleted;

		private bool ConvertCanceledAndConvertorDeleted;

		private static MP4ConverterCL.MP4Param[] MP4ParamTable;

		private MP4ConverterCL _mp4Converter;

		public event EventHandler ConvertClosed;

		public event EventHandler CancelAndDeleteConvertingContentEvent;

		public event ConvertFinishEventHandler ConvertFinishEvent;

		/// <summary>
		/// The table is static and built once, so every later instance reuses it. Entry i holds a
		/// quality value of qualityValues[i] * 1000, for example 8192 * 1000 = 8,192,000 for index 1.
		/// </summary>
		private static void InitMP4ParamList()
		{
			if (MP4ParamTable != null)
			{
				return;
			}
			MP4ParamTable = new MP4ConverterCL.MP4Param[3];
			uint[] qualityValues = new uint[3] { 4096u, 8192u, 10240u };
			for (int i = 0; i < 3; i++)
			{
				MP4ConverterCL.MP4Param mP4Param = default(MP4ConverterCL.MP4Param);
				mP4Param.VideoMaxWidth = ContentsFileFormatCheck.ConvertMaxWidth_MP4;
				mP4Param.VideoMaxHeight = ContentsFileFormatCheck.ConvertMaxHeight_MP4;
				mP4Param.VideoEncodeMode = MP4ConverterCL.MP4RateControlMode.UnconstrainedVBR;
				mP4Param.VideoQualityParam = qualityValues[i] * 1000;
				mP4Param.VideoQualityParam2 = 0u;
				mP4Param.UseWin8Extension = 1u;
				mP4Param.UseCABAC = 1u;
				mP4Param.BPictureCount = 2u;
				mP4Param.Complexity = 50u;
				mP4Param.AudioEncodeMode = MP4ConverterCL.MP4AudioMode.AAC_128kbps;
				mP4Param.DebugLog = 0u;
				MP4ParamTable[i] = mP4Param;
			}
		}

		/// <summary>
		/// Picks a table entry by threshold: 85 and above uses index 2 (10240 * 1000), 70 to 84
		/// uses index 1, and anything lower uses index 0. For example, 75 gives index 1.
		/// InitMP4ParamList must have run first, which the constructor ensures.
		/// </summary>
		private static MP4ConverterCL.MP4Param ConvertParam(int quality)
		{
			if (quality >= 85)
			{
				return MP4ParamTable[2];
			}
			if (quality >= 70)
			{
				return MP4ParamTable[1];
			}
			return MP4ParamTable[0];
		}

		public ParallelConvertProgressDialogViewModel()
		{
			SetCommands();
			ConvertInfo_List = new ObservableCollection<ParallelConvertInfo>();
			ConvertInfo_Que = new Queue<ParallelConvertInfo>();
			converter = new MJpegConverterCL();
			InitMP4ParamList();
			_mp4Converter = new MP4ConverterCL();
			DataGridMaxHeight = 430;
			ProcButtonText = "";
			ProcessStatusText = "";
			// Starting in stopped lets the first StartConvert call begin the loop.
			playbackState = PlaybackState.stopped;
			DialogCancelButtonClicked = false;
			ConvertContentCancelAndDeleted = false;
			ConvertCanceledAndConvertorDeleted = false;
			IsControlProcButtonEnable = true;
		}

		public void SetConvertInfo(RegisteredMedia mediaInfo, int quality)
		{
			// A second output name exists only when the media has a second relative path, and only
			// then does Convert attempt the extra MP4 pass.
			string outputFileName = ((!string.IsNullOrEmpty(mediaInfo.Info.RelativeFilePath2)) ? Path.GetFileName(mediaInfo.Info.RelativeFilePath2) : null);
			ParallelConvertInfo parallelConvertInfo = new ParallelConvertInfo(mediaInfo.MediaID, mediaInfo.OriginalContentPath, Path.GetFileName(mediaInfo.Info.RelativeFilePath), outputFileName, quality);
			ConvertInfo_List.Add(parallelConvertInfo);
			// The loop rechecks the queue count before each item, so items added while it runs are
			// also processed.
			ConvertInfo_Que.Enqueue(parallelConvertInfo);
		}

		public void StartConvert()
		{
			// Calls made while running or paused do nothing, so a second loop cannot start
			// alongside the first. After a finished run, newly queued items are processed by
			// starting again.
			if (playbackState == PlaybackState.stopped)
			{
				ControlProc();
			}
			else if (playbackState == PlaybackState.finished)
			{
				playbackState = PlaybackState.stopped;
				ControlProc();
			}
		}

		private void UpdateControlProcButtonEnable()
		{
			// While reserved, the dialog stays topmost with its button disabled. When released, it
			// drops topmost and is reactivated.
			if (IsReserved)
			{
				IsControlProcButtonEnable = false;
				App.GetConvertProgressDialog().Topmost = true;
				return;
			}
			IsControlProcButtonEnable = true;
			App.GetConvertProgressDialog().Topmost = false;
			App.GetConvertProgressDialog().Activate();
		}

		public void ControlProcButtonClicked()
		{
			if (App.IsBusy || IsReserved)
			{
				return;
			}
			// During a run the button cancels the whole batch, and after finishing it closes
			// through ConvertClosed. The flag is set before the stop request so that Convert and
			// the loop treat the converter's return as a cancel.
			if (playbackState == PlaybackState.running)
			{
				DialogCancelButtonClicked = true;
				StopConvertRequest();
			}
			else if (playbackState == PlaybackState.finished)
			{
				this.ConvertClosed?.Invoke(this, EventArgs.Empty);
			}
		}

		public void ResultButtonClicked(object item)
		{
			// Only Cancel, Failed and InsertNotice rows show anything. Any other result is
			// ignored.
			if (!App.IsBusy && !IsReserved && item is ParallelConvertInfo parallelConvertInfo)
			{
				if (parallelConvertInfo.Result == ConvertResult.Cancel)
				{
					ShowMessage(App.LoadString("CONVERT_PROGRESS_DIALOG_STATUS_CANCEL"));
				}
				else if (parallelConvertInfo.Result == ConvertResult.Failed)
				{
					ShowMessage(parallelConvertInfo.ErrorDescription);
				}
				else if (parallelConvertInfo.Result == ConvertResult.InsertNotice)
				{
					ShowDevidedContentsInsertResultDialog(parallelConvertInfo.SomeContentsNotInsertedPlaylist_List);
				}
			}
		}

		/// <summary>
		/// Holds the item currently inside Convert, or null between items. The timer and stop
		/// requests act only on this item.
		/// </summary>
		private ParallelConvertInfo _convertingInfo { get; set; }

		/// <summary>
		/// This is async void, so callers cannot await it. Exceptions are caught inside, and the
		/// finally block always moves the state to finished and relabels the button as Close.
		/// </summary>
		public async void ControlProc()
		{
			try
			{
				playbackState = PlaybackState.running;
				ProcButtonText = App.LoadString("COMMON_BUTTON_CANCEL");
				ProcessStatusText = App.LoadString("CONVERT_PROGRESS_DIALOG_STATUS_PROCESSING");
				_convertingInfo = null;
				// Each processed item overwrites this value, so the final status text reflects the
				// last item handled.
				ConvertResult _result = ConvertResult.Success;
				DispatcherTimer _timer = new DispatcherTimer();
				_timer.Tick += OnTick_FormsTimer;
				_timer.Interval = TimeSpan.FromMilliseconds(500.0);
				_timer.Start();
				while (ConvertInfo_Que.Count > 0)
				{
					ParallelConvertInfo _info = ConvertInfo_Que.Dequeue();
					// Items that already have a result are skipped, such as those cancelled by
					// StopAndDeleteConvertContent before their turn.
					if (_info.InnerResult == ConvertResult.None)
					{
						ScrollListToConvertContent(_info);
						_convertingInfo = _info;
						// Convert runs off the calling thread while the timer keeps polling
						// progress.
						int _syncResult = await Task.Run(() => Convert(_info));
						_convertingInfo = null;
						// Waits while the app is busy before handling results or showing any
						// dialog.
						while (App.IsBusy)
						{
							await Task.Delay(500);
						}
						ScrollListToConvertContent(_info);
						// When the converter is being torn down, the loop ends at once: it clears
						// the queue without raising finish events, and the finally block still
						// marks the state finished.
						if (ConvertCanceledAndConvertorDeleted)
						{
							ConvertInfo_Que.Clear();
							ConvertCanceledAndConvertorDeleted = false;
							return;
						}
						// A batch cancel marks this item and every pending queued item as
						// cancelled, then leaves the loop.
						if (DialogCancelButtonClicked)
						{
							ApplyCancelConvertResultToAllContents(_info);
							_result = ConvertResult.Cancel;
							DialogCancelButtonClicked = false;
							break;
						}
						// Only the current item was cancelled and deleted, so the loop goes on
						// with the next item.
						if (ConvertContentCancelAndDeleted)
						{
							ApplyCancelConvertResultToDeleteContent(_info);
							_result = ConvertResult.Cancel;
							ConvertContentCancelAndDeleted = false;
							continue;
						}
						// Success needs a zero return and a movie folder that still exists.
						// Otherwise the code becomes an error message and the outputs are deleted.
						if (Directory.Exists(SaveFolderPath) && _syncResult == 0)
						{
							_info.InnerResult = ConvertResult.Success;
							_info.ProgressValue = 100.0;
							ConvertFinishEvent?.Invoke(_info);
							_result = ConvertResult.Success;
						}
						else
						{
							SetErrorResultToConvertInfo(_info, _syncResult);
							ConvertFinishEvent?.Invoke(_info);
							_result = ConvertResult.Failed;
						}
						// This checks Result rather than InnerResult. The loop sets only
						// InnerResult here, so a Failed or InsertNotice value has to come from
						// elsewhere, such as ConvertFinishEvent handlers.
						if (_info.Result == ConvertResult.Failed || _info.Result == ConvertResult.InsertNotice)
						{
							// With a reservation pending, the edit screen is told about the error
							// instead of a message box appearing, and the loop waits until the
							// reservation is released.
							if (IsReserved)
							{
								EditScreenViewModel.ReservedProcessExecuteError(this);
								while (IsReserved)
								{
									await Task.Delay(500);
								}
							}
							else
							{
								ShowErrorMessage(_info);
							}
						}
					}
				}
				_timer.Stop();
				if (_result == ConvertResult.Success)
				{
					ProcessStatusText = App.LoadString("CONVERT_PROGRESS_DIALOG_STATUS_COMPLETED");
				}
				else if (_result == ConvertResult.Cancel)
				{
					ProcessStatusText = App.LoadString("CONVERT_PROGRESS_DIALOG_STATUS_CANCEL");
				}
				else
				{
					ProcessStatusText = App.LoadString("CONVERT_PROGRESS_DIALOG_STATUS_ERROR");
				}
				// Once the queue is empty, a pending reservation is executed, and the method holds
				// until it clears.
				if (IsReserved)
				{
					await EditScreenViewModel.ExecuteReservedProcess(this);
					while (IsReserved)
					{
						await Task.Delay(500);
					}
				}
			}
			catch (Exception)
			{
				// Any exception ends the batch with the error status and removes the partial
				// outputs of the item being converted. When no item is active, null is passed.
				ProcessStatusText = App.LoadString("CONVERT_PROGRESS_DIALOG_STATUS_ERROR");
				DeleteOutputFile(_convertingInfo);
				if (IsReserved)
				{
					EditScreenViewModel.ReservedProcessExecuteError(this);
					while (IsReserved)
					{
						await Task.Delay(500);
					}
				}
			}
			finally
			{
				ProcButtonText = App.LoadString("COMMON_BUTTON_CLOSE");
				playbackState = PlaybackState.finished;
			}
		}

		/// <summary>
		/// Marks the item as failed and deletes any partial output, but leaves Result unchanged.
		/// </summary>
		private void SetErrorResultToConvertInfo(ParallelConvertInfo _info, int _syncResult)
		{
			_info.InnerResult = ConvertResult.Failed;
			_info.ErrorDescription = GetErrorMessage(_syncResult);
			DeleteOutputFile(_info);
		}

		/// <summary>
		/// Raises ConvertFinishEvent for the current item and for each pending item it cancels.
		/// Draining the queue here is what makes the loop's while condition end.
		/// </summary>
		private void ApplyCancelConvertResultToAllContents(ParallelConvertInfo _info)
		{
			_info.InnerResult = ConvertResult.Cancel;
			DeleteOutputFile(_info);
			this.ConvertFinishEvent?.Invoke(_info);
			while (ConvertInfo_Que.Count > 0)
			{
				ParallelConvertInfo parallelConvertInfo = ConvertInfo_Que.Dequeue();
				if (parallelConvertInfo.InnerResult == ConvertResult.None)
				{
					parallelConvertInfo.InnerResult = ConvertResult.Cancel;
					ConvertFinishEvent?.Invoke(parallelConvertInfo);
				}
			}
		}

		/// <summary>
		/// Sets both result fields and raises CancelAndDeleteConvertingContentEvent. Unlike the
		/// batch cancel, it does not raise ConvertFinishEvent.
		/// </summary>
		private void ApplyCancelConvertResultToDeleteContent(ParallelConvertInfo _info)
		{
			_info.InnerResult = ConvertResult.Cancel;
			_info.Result = ConvertResult.Cancel;
			DeleteOutputFile(_info);
			this.CancelAndDeleteConvertingContentEvent?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Works on any queued item. A pending item is only marked, so the loop skips it, while the
		/// item being converted also gets its converter stopped and is flagged for cleanup.
		/// </summary>
		public void StopAndDeleteConvertContent(ParallelConvertInfo _info)
		{
			_info.InnerResult = ConvertResult.Cancel;
			_info.Result = ConvertResult.Cancel;
			if (_convertingInfo == _info)
			{
				ConvertContentCancelAndDeleted = true;
				StopConvertRequest();
			}
		}

		public void StopConvertAndDeleteConvertor()
		{
			ConvertCanceledAndConvertorDeleted = true;
			// Paused keeps ControlProcButtonClicked and StartConvert inactive until the loop's
			// finally block sets finished.
			playbackState = PlaybackState.paused;
			StopConvertRequest();
		}

		private void StopConvertRequest()
		{
			// Stops the converter the current item is using, chosen by IsMP4Transcoding. If
			// nothing is converting, nothing is stopped and the flags alone decide the outcome.
			if (_convertingInfo != null && _convertingInfo.IsConvertingNow)
			{
				if (_convertingInfo.IsMP4Transcoding)
				{
					_mp4Converter.MJ_Stop();
				}
				else
				{
					converter.MJ_Stop();
				}
			}
		}

		public string GetErrorMessage(int _errCode)
		{
			// Chunk-size and disk-space errors get their own messages, and any other code gets the
			// default message.
			if (_errCode != (int)MJpegConverterCL.eMJError.MJERR_CHUNK_SIZE_ERR)
			{
				if (_errCode == (int)MJpegConverterCL.eMJError.MJERR_DISK_SPECE_ERR)
				{
					return App.LoadString("COMMON_ERROR_MESSAGE_FREE_SPACE");
				}
			}
			else
			{
				return App.LoadString("CONVERT_PROGRESS_DIALOG_CONVERT_ERROR_MESSAGE_BODY_CHUNKSIZE_OVER");
			}
			return App.LoadString("CONVERT_PROGRESS_DIALOG_CONVERT_ERROR_MESSAGE_BODY_DEFAULT");
		}

		public void OnTick_FormsTimer(object _sender, EventArgs _e)
		{
			if (playbackState == PlaybackState.running && _convertingInfo != null && _convertingInfo.IsConvertingNow)
			{
				// The duration is read once per item and cached. Until it is positive, no progress
				// is shown.
				if (_convertingInfo.Duration <= 0)
				{
					long duration = 0L;
					if (_convertingInfo.IsMP4Transcoding)
					{
						_mp4Converter.MJ_GetDuration(out duration);
					}
					else
					{
						converter.MJ_GetDuration(out duration);
					}
					if (duration <= 0)
					{
						return;
					}
					_convertingInfo.Duration = duration;
				}
				long positionValue = 0L;
				if (_convertingInfo.IsMP4Transcoding)
				{
					_mp4Converter.MJ_GetCurrentPosition(out positionValue);
				}
				else
				{
					converter.MJ_GetCurrentPosition(out positionValue);
				}
				if (positionValue > 0)
				{
					// Gives the position as a percentage of the duration, capped at 100. For
					// example, position 30 of duration 60 gives 50.
					double percent = positionValue * 100.0 / _convertingInfo.Duration;
					if (percent > 100.0)
					{
						percent = 100.0;
					}
					// With a second output name, a non-MP4 pass fills 0 to 50 and an MP4 pass
					// fills 50 to 100, so 50% shows as 25 or 75.
					if (string.IsNullOrEmpty(_convertingInfo.OutputFileName2))
					{
						_convertingInfo.ProgressValue = percent;
						return;
					}
					if (_convertingInfo.IsMP4Transcoding)
					{
						_convertingInfo.ProgressValue = 50.0 + percent / 2.0;
						return;
					}
					_convertingInfo.ProgressValue = percent / 2.0;
				}
			}
		}

		private void DeleteOutputFile(ParallelConvertInfo info)
		{
			// Null is ignored so that the catch block in ControlProc can pass an empty current
			// item.
			if (info != null)
			{
				// Removes the temporary and final files for both output names, including their
				// numbered parts, and forgets the recorded part list.
				DeleteOutputFiles(GetConvertingFilePathName(info.OutputFileName));
				DeleteOutputFiles(Path.Combine(SaveFolderPath, info.OutputFileName));
				info.DividedFilePathList.Clear();
				if (!string.IsNullOrEmpty(info.OutputFileName2))
				{
					DeleteOutputFiles(GetConvertingFilePathName(info.OutputFileName2));
					DeleteOutputFiles(Path.Combine(SaveFolderPath, info.OutputFileName2));
				}
			}
		}

		private void DeleteOutputFiles(string filePath)
		{
			if (string.IsNullOrEmpty(filePath))
			{
				return;
			}
			// Deletes the file and its siblings named name_*ext in the same folder, so clip.avi
			// also removes clip_1.avi and clip_2.avi. Every error in this block is swallowed, so
			// cleanup does not throw.
			try
			{
				FileSystemUtil.SafeDeleteFile(filePath, throwOnError: true);
				string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(filePath);
				string extension = Path.GetExtension(filePath);
				string[] files = Directory.GetFiles(Path.GetDirectoryName(filePath), fileNameWithoutExtension + "_*" + extension);
				foreach (string partFilePath in files)
				{
					FileSystemUtil.SafeDeleteFile(partFilePath, throwOnError: true);
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Parts are found by the temporary name's prefix. For clip.mp4tmp the prefix is clip_ and
		/// the extension is .mp4tmp, so clip_1.mp4tmp moves to clip_1.mp4 and is recorded. With no
		/// parts, the single temporary file is moved to the output path.
		/// </summary>
		private static void RenameOutputFiles(ParallelConvertInfo info, string tmpFilePathName, string outputPathName)
		{
			info.DividedFilePathList.Clear();
			string partPrefix = Path.GetFileNameWithoutExtension(tmpFilePathName) + "_";
			string extension = Path.GetExtension(tmpFilePathName);
			int partCount = Directory.GetFiles(SaveFolderPath, partPrefix + "*" + extension).Length;
			if (partCount > 0)
			{
				// A single part, or more than 99 parts, is treated as missing files.
				if (partCount == 1 || partCount > 99)
				{
					throw new FileNotFoundException(Path.Combine(SaveFolderPath, partPrefix + "*" + extension));
				}
				try
				{
					string outputExtension = Path.GetExtension(outputPathName);
					// Parts must be numbered from 1 to the count without gaps, because a gap makes
					// File.Move throw. Parts already moved are then deleted before the exception
					// is rethrown.
					for (int i = 1; i <= partCount; i++)
					{
						string sourceFileName = Path.Combine(SaveFolderPath, partPrefix + i + extension);
						string partOutputPath = Path.Combine(SaveFolderPath, partPrefix + i + outputExtension);
						File.Move(sourceFileName, partOutputPath);
						info.DividedFilePathList.Add(partOutputPath);
					}
				}
				catch
				{
					info.DividedFilePathList.ForEach(delegate(string x)
					{
						FileSystemUtil.SafeDeleteFile(x, throwOnError: true);
					});
					info.DividedFilePathList.Clear();
					throw;
				}
			}
			else
			{
				File.Move(tmpFilePathName, outputPathName);
			}
		}

		/// <summary>
		/// Returns 0 on success or a nonzero code, and runs on a worker task. Any exception is
		/// turned into a fixed failure code rather than propagated.
		/// </summary>
		private int Convert(ParallelConvertInfo info)
		{
			int result = 0;
			try
			{
				string convertingFilePathName = GetConvertingFilePathName(info.OutputFileName);
				info.IsMP4Transcoding = ContentsFileFormatCheck.CheckMP4Extension(info.OutputFileName);
				if (info.IsMP4Transcoding)
				{
					MP4ConverterCL.MP4Param param = ConvertParam(info.Quality);
					info.IsConvertingNow = true;
					result = _mp4Converter.MJ_Convert(info.InputFilePath, convertingFilePathName, ref param);
					info.IsConvertingNow = false;
				}
				else
				{
					info.IsConvertingNow = true;
					result = converter.MJ_Convert(info.InputFilePath, convertingFilePathName, info.Quality, ContentsFileFormatCheck.ConvertMaxWidth_AVI, ContentsFileFormatCheck.ConvertMaxHeight_AVI);
					info.IsConvertingNow = false;
				}
				// A cancel flag raised while the converter ran returns without renaming, leaving
				// the temporary files for ControlProc to delete.
				if (result != 0 || DialogCancelButtonClicked || ConvertContentCancelAndDeleted || ConvertCanceledAndConvertorDeleted)
				{
					return result;
				}
				RenameOutputFiles(info, convertingFilePathName, Path.Combine(SaveFolderPath, info.OutputFileName));
				// A split first output, or no second name, ends here. Only a single-file first
				// output gets the second pass, which always uses the MP4 converter with the same
				// quality.
				if (info.DividedFilePathList.Count > 0 || string.IsNullOrEmpty(info.OutputFileName2))
				{
					return result;
				}
				string convertingFilePathName2 = GetConvertingFilePathName(info.OutputFileName2);
				info.IsMP4Transcoding = ContentsFileFormatCheck.CheckMP4Extension(info.OutputFileName2);
				MP4ConverterCL.MP4Param param2 = ConvertParam(info.Quality);
				info.IsConvertingNow = true;
				result = _mp4Converter.MJ_Convert(info.InputFilePath, convertingFilePathName2, ref param2);
				info.IsConvertingNow = false;
				if (result == 0)
				{
					RenameOutputFiles(info, convertingFilePathName2, Path.Combine(SaveFolderPath, info.OutputFileName2));
					// A split second output is reported with the same code the catch block uses,
					// so ControlProc treats it as a failure.
					if (info.DividedFilePathList.Count > 0)
					{
						result = -2147220819;
					}
				}
			}
			catch
			{
				info.IsConvertingNow = false;
				result = -2147220819;
			}
			return result;
		}

		public void ShowModalDialog(Action _act)
		{
			// Keeps the progress dialog on top while the action shows its window, then releases it
			// and reactivates it.
			ParallelConvertProgressDialog convertProgressDialog = App.GetConvertProgressDialog();
			convertProgressDialog.Topmost = true;
			_act();
			convertProgressDialog.Topmost = false;
			convertProgressDialog.Activate();
		}

		private void ShowMessage(string _errMsg)
		{
			string _caption = App.LoadString("CONVERT_PROGRESS_DIALOG_ERROR_DETAIL_MESSAGE_CAPTION");
			ShowModalDialog(delegate
			{
				App.ShowMessageBox(_errMsg, _caption, MessageBoxButton.OK, MessageBoxImage.None);
			});
		}

		private void ShowErrorMessage(ParallelConvertInfo _info)
		{
			// Shows a box only for Failed. InsertNotice reaches this method but shows nothing
			// here.
			if (_info.Result == ConvertResult.Failed)
			{
				ShowModalDialog(delegate
				{
					App.ShowErrorBox("PARALLEL_CONVERT_ERROR_MESSAGE_BODY", "PARALLEL_CONVERT_ERROR_MESSAGE_CAPTION", "");
				});
			}
		}

		private void ShowDevidedContentsInsertResultDialog(List<PlaylistInfo> _someContentsNotInsertedPlaylist_List)
		{
			DevidedContentsInsertResultDialogViewModel _vm = new DevidedContentsInsertResultDialogViewModel(_someContentsNotInsertedPlaylist_List);
			DevidedContentsInsertResultDialog _dlg = new DevidedContentsInsertResultDialog();
			ShowModalDialog(delegate
			{
				App.ShowDialog(_dlg, _vm);
			});
		}

		private void ScrollListToConvertContent(ParallelConvertInfo _info)
		{
			ParallelConvertProgressDialog convertProgressDialog = App.GetConvertProgressDialog();
			// Scrolls only when the dialog exists and the list has more than 10 rows.
			if (convertProgressDialog != null && ConvertInfo_List.Count() > 10)
			{
				convertProgressDialog.parallelConvertProgressDialog_CovertInfoListDataGrid.ScrollIntoView(_info);
			}
		}

		public void SetEditScreenViewModelInstance(EditScreenViewModel _editScreenViewModel)
		{
			EditScreenViewModel = _editScreenViewModel;
		}

		public void UpdateReservation(bool _isReserved)
		{
			// The edit screen calls this to update the flag together with the button and topmost
			// state.
			IsReserved = _isReserved;
			UpdateControlProcButtonEnable();
		}
	}
}
