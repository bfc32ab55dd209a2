/*
 * One downloadable resource, described by a line of the form "address<TAB>time". Download saves it
 * under the temp path, and Update runs the update framework on that file. Update then commits the
 * result, or rolls it back when applying fails.
 */
using System;
using System.Net;

namespace GetResource
{
    using GetResource.Update;

    class UpdateFile
    {
        string _FileName;
        DateTime UploadTime;
        string _FileAddress;
        string _TempFileName;

        public UpdateFile(string Info,string TempFilePath)
        {
            string[] strings=Info.Split('\t');
            // Any other shape, or a time text that DateTime.TryParse rejects, leaves the address
            // null. IsValidate is then false and Download does nothing.
            if(strings.Length==2 && DateTime.TryParse(strings[1],out UploadTime))
            {
                _FileAddress = strings[0];
                _FileName = GetFileName(_FileAddress);
                _TempFileName = TempFilePath + _FileName;
            }
        }

        bool IsValidate
        {
            get { return !string.IsNullOrEmpty(_FileAddress); }
        }
        public string FileName
        {
            get { return _FileName; }
        }
        public string ResourceTime
        {
            // Formatted with the current culture.
            get { return UploadTime.ToString(); }
        }
        public void Update(string ApplicationPath,dgtShowInfo funShowInfo)
        {
            // On false, the partly applied units are undone. An error during rollback is only
            // reported through the callback.
            if (!UpdateFileBase.Update(ApplicationPath, _TempFileName, funShowInfo))
            {
                try
                {
                    UpdateFileBase.RollBack();
                }
                catch
                {
                    funShowInfo(_FileName + "更新过程中出错");
                }
            }
            else
                UpdateFileBase.UpdateSuccess();
        }
        public void Download(WebClient webClient)
        {
            if (IsValidate)
                webClient.DownloadFile(_FileAddress, _TempFileName);
        }
        string GetFileName(string WebFileName)
        {
            // Takes the text after the last backslash, or else after the last slash, e.g.
            // "a/b/c.zip" gives "c.zip". A name with neither gives null.
            int index = WebFileName.LastIndexOf("\\");
            if (index < 0)
                index = WebFileName.LastIndexOf("/");
            return index <0 ? null : WebFileName.Substring(index + 1, WebFileName.Length - index - 1); 
        }       
    }
}
