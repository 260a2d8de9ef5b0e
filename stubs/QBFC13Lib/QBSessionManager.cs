// Stand-in for the QuickBooks Desktop QBFC13 SDK session manager. QuickBooks is a host program
// that this machine lacks: this session works on a company file kept as XML, whose path the
// environment variable QBFC13_COMPANY_FILE names (see README). Only the members that the program
// calls are here.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace QBFC13Lib
{
    public enum ENConnectionType { ctLocalQBD, ctRemoteQBD }

    public enum ENOpenMode { omDontCare }

    public class QBSessionManager
    {
        public const string CompanyFileVariable = "QBFC13_COMPANY_FILE";

        private CompanyFile _company;

        public IMsgSetRequest CreateMsgSetRequest(string country, short majorVersion, short minorVersion)
        {
            return new IMsgSetRequest();
        }

        public void OpenConnection2(string appID, string appName, ENConnectionType connectionType)
        {
        }

        /// <summary>
        /// Opens the named company file, or, for an empty name, the one QBFC13_COMPANY_FILE names
        /// (the file QuickBooks has open). Throws when there is none, as QuickBooks does when no
        /// company is open.
        /// </summary>
        public void BeginSession(string qbFile, ENOpenMode openMode)
        {
            string path = string.IsNullOrEmpty(qbFile) ? Environment.GetEnvironmentVariable(CompanyFileVariable) : qbFile;
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                throw new COMException("QuickBooks has no company file open.");
            _company = new CompanyFile(Path.GetFullPath(path));
        }

        public string GetCurrentCompanyFileName()
        {
            return _company?.Path ?? string.Empty;
        }

        /// <summary>
        /// Answers every request appended to the set so far, in order, and saves the company file
        /// when a modify request changed it.
        /// </summary>
        public IMsgSetResponse DoRequests(IMsgSetRequest request)
        {
            if (_company == null)
                throw new COMException("No QuickBooks session has begun.");
            var response = new IMsgSetResponse();
            foreach (var rq in request.Requests)
                response.ResponseList.Items.Add(rq.Run(_company));
            _company.SaveIfChanged();
            return response;
        }

        public void EndSession()
        {
            _company = null;
        }

        public void CloseConnection()
        {
        }
    }
}
