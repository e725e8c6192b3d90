/*
 * Builds and parses media file names of the form yyyyMMdd_HHmm_ followed by six digits and the
 * extension. Create packs seconds and tenths into the DateTime millisecond field and the rest into
 * a random-padded value, retrying until the pair is unused. Parse reverses the same layout, so a
 * name from FileName parses back to an equal time and value.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ContentsManagementApp.ViewModel
{
    /// <summary>
    /// ファイル名作成クラス
    /// </summary>
    public class TimebaseFilename
    {
        readonly string _extension;
        readonly DateTime _time;
        readonly int _usec;
        static Random _random;

        public string FileName
        {
            get
            {
                // The name has 8 + 1 + 4 + 1 + 6 = 20 characters before the extension. The
                // Millisecond field holds the seconds-and-tenths value and is padded to three
                // digits.
                return string.Format("{0:D4}{1:D2}{2:D2}_{3:D2}{4:D2}_{5:D3}{6:D3}{7}",
                     _time.Year,
                     _time.Month,
                     _time.Day,
                     _time.Hour,
                     _time.Minute,
                     _time.Millisecond,
                     _usec,
                     this._extension
                    );
            }
        }

        TimebaseFilename(DateTime creationTime, int creationUsec, string extension)
        {
            this._time = creationTime;
            this._usec = creationUsec;
            this._extension = extension;
        }

        public static TimebaseFilename Parse(string filePath)
        {
            if (string.IsNullOrEmpty(filePath)) return null;
            string fileName = Path.GetFileNameWithoutExtension(filePath);
            // The length check ties parsing to the 20-character layout written by FileName.
            if (fileName.Length != 20) return null;
            string[] tokens = fileName.Split('_');
            if (tokens == null || tokens.Length != 3) return null;
            int iDate, iTime, iUsec;
            if (!int.TryParse(tokens[0], out iDate)) return null;
            if (!int.TryParse(tokens[1], out iTime)) return null;
            if (!int.TryParse(tokens[2], out iUsec)) return null;
            // Example for "20240102_1234_567893": year 2024, month 1, day 2, hour 12, minute 34.
            // The seconds-and-tenths value is 567, and the remaining value is 893.
            int year = iDate / 10000;
            int month = ((iDate % 10000) / 100);
            int day = (iDate % 100);
            int hour = (iTime / 100);
            int min = (iTime % 100);
            int sec = (iUsec / 1000);
            iUsec = (iUsec % 1000);
            // An out-of-range year is rejected here. Invalid months, days, hours or minutes make
            // the DateTime constructor throw, which the catch turns into null.
            if (year < 2000 || year > 2100) return null;
            try
            {
                DateTime datetime = new DateTime(year, month, day, hour, min, 0, sec);
                return new TimebaseFilename(datetime, iUsec, Path.GetExtension(filePath));
            }
            catch
            {
              // 不正なファイル名
                return null;
            }
        }

        /// <summary>
        /// A match requires both the packed time and the three-digit value to be exactly equal.
        /// </summary>
        public bool Compare(DateTime time, int usec)
        {
            return (_usec == usec && _time == time);
        }

        public static TimebaseFilename Create(List<RegisteredMedia> list, DateTime time, string extension, TimebaseFilename addition1)
        {
            // The Random instance is static and created on first use, so all calls draw from one
            // sequence.
            if (_random == null)
            {
                _random = new Random();
            }

            // For 12:34:56.789, sec is 560 + 7 = 567. usec is 89 × 10 plus a random digit 0–9, for
            // example 893.
            int sec = (time.Second * 10) + (time.Millisecond / 100);
            int usec = (time.Millisecond % 100) * 10 + _random.Next(10);
          
            DateTime creationTime = new DateTime(time.Year,
                                                time.Month,
                                                time.Day,
                                                time.Hour,
                                                time.Minute,
                                                0,
                                                sec);

            // While the pair is already used by a list entry or by addition1, a new value is drawn
            // from 0–999 and checked again.
            while (list.Exists(x => x.CompareTime(creationTime, usec)) || 
                  (addition1 != null && addition1.Compare(creationTime, usec)))
            {
                usec = _random.Next(1000);
            }

            return new TimebaseFilename(creationTime, usec, extension);
        }
    }
}
