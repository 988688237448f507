namespace iPrint.Common.Net
{
    public class MyError
    {
        private int _errorGroup;            // internal identifier used by the implemented for grouping errors
        private int _errorCode;             // internal error code. possibly a numeric of the human readable text representing error.
  
        internal int ErrorCode { get { return _errorCode; } }

        /// <summary>
        /// The group defaults to 0. Only the code is readable from outside.
        /// </summary>
        internal void SetError(int errorCode, int errorGroup = 0) {
            this._errorCode = errorCode;
            this._errorGroup = errorGroup;
        }
    }
}
