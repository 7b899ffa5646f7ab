/*
 * Activates the machine once by sending its WMI serial number through the Activation service
 * object, then records success as a string value under an HKLM key. DoActivate makes up to four
 * rounds, two minutes apart. Each round first tries the user's IE LAN proxy, then a proxy taken
 * from a DHCP/DNS-detected PAC file, then the IE auto-config URL, and finally whatever proxy the
 * service object currently holds. IsActivated and SetActivateStatus share the same key and value
 * name.
 */
using System;
using System.Linq;
using activation.eu.pelvovan.activation;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using NETWORKLIST;
using System.Management;
using System.Net;

namespace activation
{
    class snActivation
    {
        
        NetworkListManagerClass networkListManager = new NetworkListManagerClass();
        private string strActivationKeyName = "Software\\Sony Corporation\\UserInfoUnit";
        private string strActivationValueName = "GotValidID";
        /// <summary>
        /// Counts rounds, not retries after a first attempt: 4 means at most four sends in
        /// DoActivate.
        /// </summary>
        private const int iRetryTimes = 4;//amount of reties times when sends failed.



        public string GetDetectiveProxyAddress()
        {
            string strDetectiveProxyAddr = "";
            IntPtr pAutoConfigUrl = IntPtr.Zero;
            string tmpAddr = "";
            bool bResult = false;

            // On detection failure, or an empty URL, no PAC proxy is offered.
            bResult = Win32Api.WinHttpDetectAutoProxyConfigUrl(Win32Api.WINHTTP_AUTO_DETECT_TYPE_DHCP | Win32Api.WINHTTP_AUTO_DETECT_TYPE_DNS_A, out pAutoConfigUrl);
            if(!bResult)
            {
                return "";
            }

            strDetectiveProxyAddr = Marshal.PtrToStringUni(pAutoConfigUrl);
            if(string.IsNullOrEmpty(strDetectiveProxyAddr))
            {
                return "";
            }

            // The PAC file is evaluated for the fixed activation endpoint, so the proxy returned
            // is the one that endpoint would use.
            tmpAddr = GetProxyForUrlUsingPac("https://activation.example:443/", strDetectiveProxyAddr);
            Win32Api.GlobalFree(pAutoConfigUrl);

            if (!string.IsNullOrEmpty(tmpAddr))
            {
                return tmpAddr;
            }

            return "";
        }

        public bool SendSerialNumber2Server(string serialNumber)
        {
            bool bRegisteredSN = false;
            Activation registerService = new Activation();
            // Slots fill front to back with non-empty candidates only, so the first empty slot
            // ends the loop; for example, with no IE proxy but a PAC proxy, slot 0 holds the PAC
            // proxy and slot 1 stays empty.
            string[] aryProxy = { "", "", "" };//the order: WebApp,DetectiveProxy,NULL
            string strWebAppProxyAddress = "";
            string strDetectiveProxyAddr = GetDetectiveProxyAddress();
            string strNULLProxy = "";
            int ndx = 0;

            // The first ref receives the IE auto-config URL and the second the LAN proxy; the
            // return value is ignored because it is always false.
            UserInfo.GetIEConfigProxyServerAsActiveUser(ref strNULLProxy, ref strWebAppProxyAddress);
            if (!string.IsNullOrEmpty(strWebAppProxyAddress))
            {
                aryProxy[ndx++] = strWebAppProxyAddress;
            }

            if (!string.IsNullOrEmpty(strDetectiveProxyAddr))
            {
                aryProxy[ndx++] = strDetectiveProxyAddr;
            }

            if (!string.IsNullOrEmpty(strNULLProxy))
            {
                aryProxy[ndx++] = strNULLProxy;
            }

            for (ndx = 0; ndx < aryProxy.Length; ndx++)
            {
               if(string.IsNullOrEmpty(aryProxy[ndx]))
               {
                   break;
               }

               if(SendSerialNumberwithSpecificProxy2Server(registerService, aryProxy[ndx], serialNumber))
               {
                   bRegisteredSN = true;
                   break;
               }
            }
            
            // The empty proxy leaves activation.Proxy unchanged; a WebException in an earlier
            // attempt has already reset it to the default web proxy.
            if (!bRegisteredSN)
            {
                if(SendSerialNumberwithSpecificProxy2Server(registerService, "", serialNumber))
                {
                    bRegisteredSN = true;
                }
            }
            
            return bRegisteredSN;
        }
        public string GetSerialNumberbyWMI()
        {
            string strOutputSerialNumber = "";
            // Returns IdentifyingNumber from the first product instance that has a non-empty one;
            // names are compared upper-cased, so the property name's case doesn't matter.
            SelectQuery query = new SelectQuery("select * from Win32_ComputerSystemProduct");
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(query);

            foreach (ManagementObject oReturn in searcher.Get())
            {
                foreach (PropertyData oProperty in oReturn.Properties)
                {
                    if ("IDENTIFYINGNUMBER" == oProperty.Name.ToUpper())
                    {
                        strOutputSerialNumber = oProperty.Value.ToString();
                        break;
                    }
                }

                if(strOutputSerialNumber.Length > 0)
                {
                    break;
                }
            }

            return strOutputSerialNumber;
        }

        public bool IsInternetConnected()
        {
            // Either flag suffices, so network connectivity without internet access still counts
            // as connected.
            return networkListManager.IsConnectedToInternet | networkListManager.IsConnected;
        }

        public bool DoActivate()
        {
            int iTimes = iRetryTimes;
            bool activated = false;

            //get serial number of pc
            string strSerialNumber = GetSerialNumberbyWMI();
            // With no serial there is nothing to register, so no send or wait happens.
            if(string.IsNullOrEmpty(strSerialNumber))
            {
                return activated;
            }

            do
            {
                if(IsInternetConnected())
                {
                    //Do activate
                    activated = SendSerialNumber2Server(strSerialNumber);
                }
                
                // The sleep follows the final failed round too, and rounds with no connection
                // still count, so total failure returns false only after about eight minutes.
                if(!activated)
                {
                    //Sleep 2min
                    System.Threading.Thread.Sleep(2 * 60000);
                }
                

                iTimes--;
            } while (!activated && iTimes > 0);

            return activated;
        }

        public bool IsActivated()
        {
            bool activated = false;

            RegistryKey rKey = null;
            try
            {
                rKey = Registry.LocalMachine.OpenSubKey(strActivationKeyName, true);
                // A missing value makes GetValue return null and ToString throw; the catch turns
                // that, and any access error, into "not activated".
                if ((null != rKey) && ("1" == rKey.GetValue(strActivationValueName).ToString()))
                {
                    activated = true;
                }
            }
            catch
            {
                
            }

            return activated;
        }

        public void SetActivateStatus()
        {
            string strValue = "1";

            RegistryKey rKey = null;
            try
            {
                // If opening fails, the method returns without writing; if the key is merely
                // absent, it is created.
                rKey = Registry.LocalMachine.OpenSubKey(strActivationKeyName, true);
            }
            catch
            {
                return;
            }
            if(null == rKey)
            {
                rKey = Registry.LocalMachine.CreateSubKey(strActivationKeyName);

            }

            try
            {
                // Stored as the string "1", which is exactly what IsActivated compares against.
                rKey.SetValue(strActivationValueName, strValue);
            }
            catch
            {
                rKey.Close();
                return;
            }

            rKey.Close();
        }

        public void ValidCertiCheck()
        {
            // The += adds to handlers that are registered process-wide, so every call adds another
            // copy.
            System.Net.ServicePointManager.ServerCertificateValidationCallback +=
                    new System.Net.Security.RemoteCertificateValidationCallback(ValidateServerCertificate);
        }


        public bool ValidateServerCertificate(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            // Accepts a certificate only when the TLS stack reported no chain, name or
            // availability error.
            return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
        }

        public string GetProxyForUrlUsingPac(string DestinationUrl, string PacUri)
        {
            // The session exists only to host the PAC evaluation and is closed straight after it;
            // the returned strings are freed separately with GlobalFree.
            IntPtr hSession = Win32Api.WinHttpOpen("User", Win32Api.WINHTTP_ACCESS_TYPE_DEFAULT_PROXY, IntPtr.Zero, IntPtr.Zero, 0);
            string Proxy = "";
            Win32Api.WINHTTP_AUTOPROXY_OPTIONS woptions = new Win32Api.WINHTTP_AUTOPROXY_OPTIONS();
            Win32Api.WINHTTP_PROXY_INFO wproxyinfo = new Win32Api.WINHTTP_PROXY_INFO();

            woptions.dwFlags = Win32Api.WINHTTP_AUTOPROXY_CONFIG_URL;
            woptions.dwAutoDetectFlags = Win32Api.WINHTTP_AUTO_DETECT_TYPE_DHCP | Win32Api.WINHTTP_AUTO_DETECT_TYPE_DNS_A;
            woptions.lpszAutoConfigUrl = PacUri;
            bool status = Win32Api.WinHttpGetProxyForUrl(hSession, DestinationUrl, ref woptions, ref wproxyinfo);
            Win32Api.WinHttpCloseHandle(hSession);

            if (status)
            {
                // A DIRECT result leaves lpszProxy zero, so Proxy becomes null, which callers
                // treat like an empty string.
                Proxy = Marshal.PtrToStringUni(wproxyinfo.lpszProxy);
                if (!string.IsNullOrEmpty(Marshal.PtrToStringUni(wproxyinfo.lpszProxy)))
                {
                    Win32Api.GlobalFree(wproxyinfo.lpszProxy);
                }
                if (!string.IsNullOrEmpty(Marshal.PtrToStringUni(wproxyinfo.lpszProxyBypass)))
                {
                    Win32Api.GlobalFree(wproxyinfo.lpszProxyBypass);
                }
                return Proxy;
            }
            else
            {
                return "";
            }
        }

        public bool SendSerialNumberwithSpecificProxy2Server(Activation activation, string strProxy, string strSerialNumber)
        {
            bool bRegistration = false;

            if (!string.IsNullOrEmpty(strProxy))
            {
                try
                {
                    // WebProxy parses the string as a URI; a value it rejects resets Proxy to the
                    // default and counts as a failed attempt without calling the service.
                    activation.Proxy = new System.Net.WebProxy(strProxy);
                }
                catch (Exception)
                {
                    activation.Proxy = WebRequest.DefaultWebProxy;
                    return bRegistration;
                }
            }

            try
            {
                // Success means registerUnit returned without throwing; only WebException counts
                // as a failed send, and other exception types propagate to the caller.
                activation.registerUnit(strSerialNumber);
                bRegistration = true;
            }
            catch (System.Net.WebException)
            {
                activation.Proxy = WebRequest.DefaultWebProxy;
            }

            return bRegistration;
        }
    }
}
