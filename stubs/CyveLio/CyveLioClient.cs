// Stand-in for the licence web service (CyveLio), which is not here: it always refuses.
using System.Collections.Generic;

namespace AcBlockLayerByAttributWert.CyveLio
{
    public class CyveLioClient : ICyveLio
    {
        public string[] requestCompany(string _machineid)
        {
            return new string[0];
        }

        public void saveCompany(int _companyID, string _name, string _ort, string _ansprechpartner, string _email, bool _doAdvertise)
        {
        }

        public void requestOffer(string _snr)
        {
        }

        public void killLicenseUsage(string _toolID, string _toolName, string _acadVersion, string _machineID, string _key)
        {
        }

        public int registerTool(string _toolName, string _acadVersion)
        {
            return -1;
        }

        public bool isExecutable(string _machineId, string _name, string _domain, string _os, string _key)
        {
            return false;
        }

        public string getActiveTestLicenseKey(string _machineId, string _key)
        {
            return "";
        }

        public bool activateLicense(string _machineId, string _name, string _domain, string _os, string _key)
        {
            return false;
        }

        public string getUpdateLocation(int productID, string version)
        {
            return "";
        }

        public bool addCompany(string _name, string _ort, string _ansprechpartner, string _email, bool _doAdvertise, string _key)
        {
            return false;
        }

        public Dictionary<string, string> getLicenseInfo(string _key)
        {
            return new Dictionary<string, string>();
        }

        public Dictionary<string, string> getLicenseInfoByMachineId(string _machineId, string _toolName, string _acadVersion)
        {
            return new Dictionary<string, string>();
        }

        public Dictionary<string, string> getCompany(string _key)
        {
            return new Dictionary<string, string>();
        }
    }
}
