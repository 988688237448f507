/*
 * Reports an operation's outcome. Result is a pass or fail flag and Status a detailed code, with
 * an optional error code, an IPP status code and an optional returned object. SetStatus keeps
 * Result in step with Status and records error codes.
 */
using iPrint.Common.Net.Ipp;
using iPrint.Common.Net.Security;

namespace iPrint.Common.Net
{
    public enum iResult
    {
        N_SUCCESS,
        N_FAILURE
    }

    public class iReturnStatus
    {
        public iResult Result;
        public iStatus Status;

        public MyError Error;
        public IppStatusCode IppStatusCode { get; internal set; }
        public object ReturnObject { get; set; }

        /// <summary>
        /// Reads Status only, not Result.
        /// </summary>
        public bool IsSuccess { get { return Status==iStatus.Success; } }

        public iReturnStatus() {
            Result = iResult.N_SUCCESS;
            Status = iStatus.Success;
            Error = null;
            IppStatusCode = IppStatusCode.STATUS_UNKNOWN;
        }

        public static iReturnStatus SuccessStatus() {
            return new iReturnStatus { Result = iResult.N_SUCCESS, Status = iStatus.Success };
        }

        public static iReturnStatus ErrorStatus() {
            return new iReturnStatus { Result = iResult.N_FAILURE, Status = iStatus.Failure };
        }

        /// <summary>
        /// This function is used internally by the code. 
        /// used for copying Ipp SetStatus returned from core IppCommands
        /// </summary>
        /// <param name="returnStatus">Return status to be copied</param>
        public void Set(iReturnStatus returnStatus) {
            // Copies only Status and the error code. IppStatusCode and ReturnObject are left as
            // they are, and no IPP mapping happens because no code is passed to SetStatus.
            SetStatus(returnStatus.Status);

            if (returnStatus.Error != null)
            {
                this.SetError(returnStatus.Error.ErrorCode);
            }
        }

        public void SetStatus(iStatus status, int errorCode=0) {
            Status = status;
            // Success clears any earlier error. A failure with no positive code keeps the existing
            // Error.
            if (Status == iStatus.Success) {
                Result = iResult.N_SUCCESS;
                Error = null;
            }
            else {
                Result = iResult.N_FAILURE;
            }

            if (errorCode > 0) {

                if(status== iStatus.IPPError)
                {
                    // For example, IPPError with the service-unavailable code stores that code and
                    // changes Status to ServiceUnavailable. Result was already set to N_FAILURE,
                    // so it stays a failure.
                    IppStatusCode = (IppStatusCode)errorCode;
                    // Need special error handling for these errors
                    if (IppStatusCode == IppStatusCode.STATUS_SRVR_SERVICE_UNAVAILABLE)
                        Status = iStatus.ServiceUnavailable;
                }

                SetError(errorCode);
            }
        }

        internal void SetError(int errorCode) {
            // The MyError object is created on the first positive code, and each call resets its
            // group to 0.
            if (Error == null && errorCode > 0) {
                Error = new MyError();
            }
            Error.SetError(errorCode);
        }

        public override string ToString()
        {
            return "\n" +
                        "----------------------------------------------------\n" +
                        $@"Result: {Result.ToString()}" + "\n" +
                        $@"Status: {Status.ToString()}" + "\n" +
                        $@"Error Code: {(Error != null ? Error.ErrorCode : 0).ToString()}" + "\n" +
                        $@"IPPStatus Code: {IppStatusCode.ToString()}" + "\n" +
                        "----------------------------------------------------";
        }
    }
}
