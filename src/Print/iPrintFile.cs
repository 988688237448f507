/*
 * Wraps a document to print. File details are kept only when the path exists at construction.
 * Otherwise every property returns its empty default: "", null, false or 0. The MIME type is the
 * one passed in or is looked up from the file name.
 */
using System.IO;
using System.Web;

namespace iPrint.Common.Print
{
    #region Print IO related
    public class iPrintFile {
        private FileInfo fileInfo;
        protected internal string MimeType;     // MIME type
        internal bool AlreadyRendered;

        protected internal string DocName { get { if (fileInfo == null) return ""; return fileInfo.Name; } }
        protected internal string FullPath { get { if (fileInfo == null) return null; return fileInfo.FullName; } }
        protected internal string Extention { get { if (fileInfo == null) return null; return fileInfo.Extension; } }
        /// <summary>
        /// Checks the disk again at call time, so a file removed after construction reads false.
        /// </summary>
        protected internal bool Exists { get { if (fileInfo == null) return false;return fileInfo.Exists && File.Exists(fileInfo.FullName); } }
        protected internal long Length { get { if (fileInfo == null) return 0; return fileInfo.Length; } }

        protected internal iPrintFile(string docPath, string mimetype = null) {
            if (!string.IsNullOrEmpty(docPath) && File.Exists(docPath)) {
                this.fileInfo = new FileInfo(docPath);

                this.MimeType = mimetype;
                if (string.IsNullOrEmpty(mimetype))
                    this.MimeType = MimeMapping.GetMimeMapping(this.FullPath);

                this.AlreadyRendered = false;
            }
        }
    }
    #endregion

}
