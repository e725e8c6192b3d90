/*
 * List entry for a media item already in the project; it reads the ID and conversion state live
 * from the wrapped RegisteredMedia. Callers push changes through UpdateConvertFlag,
 * UpdateFileTooltip or UpdateUsedTimelineFlag, which raise PropertyChanged so bound views re-read
 * the values.
 */
using ContentsManagementApp.Model;

namespace ContentsManagementApp.ViewModel
{
    public class RegisteredContent : ContentInfo
    {
        public RegisteredMedia Media { get; private set; }
        public int MediaID { get { return Media.MediaID; } }
        public bool IsConverting { get { return Media.IsConverting; } }
        public bool UsedTimelineFlag { get { return usedTimelineFlag; } }

        /// <summary>
        /// Starts true; UpdateUsedTimelineFlag changes it and notifies only when the value actually
        /// differs.
        /// </summary>
        private bool usedTimelineFlag = true;

        public RegisteredContent(RegisteredMedia _media)
            : base(_media)
        {
            Media = _media;
            SetFileTooltip(false, IsConverting);
        }

        public void UpdateUsedTimelineFlag(bool value)
        {
            if(usedTimelineFlag != value)
            {
                usedTimelineFlag = value;
                NotifyPropertyChanged("UsedTimelineFlag");
            }
        }

        public void UpdateConvertFlag()
        {
            NotifyPropertyChanged("IsConverting");
        }

        public void UpdateFileTooltip()
        {
            // Registered media never needs conversion, so only the converting state can add a
            // second tooltip line.
            SetFileTooltip(false, IsConverting);
            NotifyPropertyChanged("FileTooltip");
        }
    }
}
