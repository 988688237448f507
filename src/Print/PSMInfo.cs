/*
 * Describes one print service manager: its host address, IPP URI, PsmIDS and PsmDN values, names,
 * status, version and locality. IsLocalRunningPSM is computed only when SetLocalPsm runs, from the
 * status at that moment. The status must therefore be set first, and later status changes do not
 * update it.
 */
using System;

namespace iPrint.Common.Print
{
    public class PSMInfo
    {
        private String _psmHostAddress;
        private String _psmIPPUri;
        private String _psmIDS;
        private String _psmDN;
        private String _psmName;
        private String _cn;
        private PSMStatus _psmStatus;
        private String _version;
        private Boolean _isLocalPSM;
        private Boolean _isLocalRunningPSM;

        public String PsmHostAddress { get { return _psmHostAddress; } set { _psmHostAddress = value; } }

        public String PsmIppURI { get { return _psmIPPUri; } set { _psmIPPUri = value; } }

        public String PsmIDS { get { return _psmIDS; } set { _psmIDS = value; } }

        public String PsmDN { get { return _psmDN; } set { _psmDN = value; } }
        public String PsmName { get { return _psmName; } set { _psmName = value; } }
        public String CN { get { return _cn; } set{ _cn = value; } }

        public PSMStatus PsmStatus { get { return _psmStatus;} set { _psmStatus = value; } }
        public String Version { get{return _version;} set { _version = value; } }

        public Boolean IsLocalPSM { get { return _isLocalPSM; } }
        
        public Boolean IsLocalRunningPSM { get { return _isLocalRunningPSM; } }

        /// <summary>
        /// Example: with status Running, SetLocalPsm(true) makes both flags true. Setting PsmStatus
        /// to another value afterward leaves IsLocalRunningPSM true until SetLocalPsm runs again.
        /// </summary>
        public void SetLocalPsm(Boolean isLocal)
        {
            _isLocalPSM = isLocal;
            _isLocalRunningPSM = _isLocalPSM && (_psmStatus == PSMStatus.PSMStatus_Running);
        }
    }
}
