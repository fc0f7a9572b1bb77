using System;

namespace RenneVel
{
    public class SaveResult
    {
        #region Property
        /// <summary>
        /// Test item
        /// </summary>
        public string Item { set; get; }
        /// <summary>
        /// Content show at PG .
        /// </summary>
        public string Content { set; get; }
        /// <summary>
        /// Save log file location.
        /// </summary>
        public string FilePath { set; get; }
        /// <summary>
        /// Test start time.
        /// </summary>
        public DateTime StartTime { set; get; }
        /// <summary>
        /// Error code, 0 : success.
        /// </summary>
        private ERRCODE _errorno;
        public ERRCODE Error_Code
        {
            get { return _errorno; }
            set { _errorno = value; }
        }
        #endregion

        public SaveResult()
        {
            Item = "";
            Content = "";
            FilePath = "";
            // StartTime defaults to construction time; set it before the test if the test begins
            // later.
            StartTime = DateTime.Now;
        }

        /// <summary>
        /// Appends one entry to FilePath; any IO error is swallowed and reported only as false.
        /// </summary>
        public bool WriteLogfile()
        {
            string strLogMsg = "[Test Item] : " + Item + Environment.NewLine;
            strLogMsg += "Start:\t" + StartTime.ToString("yyyy-MM-dd HH:mm:ss") + Environment.NewLine;
            if (Content != "")
            {
                strLogMsg += Content + Environment.NewLine;
            }

            // Writes the enum's name, or its number when the value has no name.
            strLogMsg += Error_Code + Environment.NewLine;

            if (Error_Code == ERRCODE.NOERR)
            {
                // PASS ends with a literal "\r\n" while FAIL uses Environment.NewLine; the two are
                // the same on Windows.
                strLogMsg += "PASS" + "\r\n";
            }
            else strLogMsg += "FAIL" + Environment.NewLine;

            strLogMsg += "End:\t" + System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

            try
            {
                // Entries in an existing file are separated by a blank line; a new file begins
                // directly with the entry.
                if (System.IO.File.Exists(FilePath))
                {
                    strLogMsg = Environment.NewLine + Environment.NewLine + strLogMsg;
                }
                // The writer is not disposed when Write throws, so the file can stay locked until
                // finalisation.
                System.IO.StreamWriter sw = new System.IO.StreamWriter(FilePath, true, System.Text.Encoding.UTF8);
                sw.Write(strLogMsg);
                sw.Flush();
                sw.Close();
            }
            catch
            {
                return false;
            }
            return true;
        }
    }
}
