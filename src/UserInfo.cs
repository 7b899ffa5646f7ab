/*
 * Reads WinHTTP's per-user IE proxy settings while impersonating the user logged on to this
 * process's session. It then reverts to the process identity and closes that user's token.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using NETWORKLIST;

namespace activation
{
    public class UserInfo
    {
        #region API
        //for impersonate the active user  

        [DllImport("Wtsapi32.dll")]

        static extern bool WTSQueryUserToken(UInt32 SessionId, ref IntPtr phToken);

        [DllImport("kernel32.dll", SetLastError = true)]

        static extern bool ProcessIdToSessionId(UInt32 dwProcessId, ref UInt32 pSessionId);

       
        [DllImport("Advapi32.dll", SetLastError = true)] 
        static extern bool ImpersonateLoggedOnUser(IntPtr hToken);

        [DllImport("Advapi32.dll", SetLastError = true)]
        static extern bool RevertToSelf();

        [DllImport("Kernel32.dll", SetLastError = true)]
        static extern bool CloseHandle(IntPtr hObject);
#endregion

        private UserInfo()
        {

        }

        public static bool GetIEConfigProxyServerAsActiveUser(ref string strAutoConfigProxy, ref string strLANProxyServer)
        {
            bool bResult = false;
            IntPtr UserToken = IntPtr.Zero;

            UInt32 SessionId = UInt32.MaxValue;

            // The session ID of this process picks whose token WTSQueryUserToken returns; if
            // either call fails, the method returns with the ref strings untouched.
            if (!ProcessIdToSessionId((UInt32)Process.GetCurrentProcess().Id, ref SessionId))
            {
                return bResult;
            }
            if (!WTSQueryUserToken(SessionId, ref UserToken))
            {
                return bResult;
            }

            bool bImpersonate = false;
            if (UserToken != IntPtr.Zero)
            {
                bImpersonate = ImpersonateLoggedOnUser(UserToken);
            }

            // The read happens only under impersonation, so the settings come from that user's
            // profile rather than from the process account's.
            if (bImpersonate)
            {
                GetIEConfigProxyServer(ref strAutoConfigProxy, ref strLANProxyServer);
            }

            if (bImpersonate)
            {
                // Reverting comes before closing the token so the thread is back on its own
                // identity first.
                RevertToSelf();
                bImpersonate = false;
            }
			
			if (UserToken != IntPtr.Zero) 
			{
				CloseHandle(UserToken);
				UserToken = IntPtr.Zero;
			}

            // Every path returns false, even after a successful read, so callers can judge the
            // outcome only from whether the ref strings were filled.
            bResult = false;
            return bResult;
        }

        public static void GetIEConfigProxyServer(ref string strAutoConfigProxy, ref string strLANProxyServer)
        {
            bool result = false;
            Win32Api.WINHTTP_CURRENT_USER_IE_PROXY_CONFIG ieproxyConfig = new Win32Api.WINHTTP_CURRENT_USER_IE_PROXY_CONFIG();
            ieproxyConfig.fAutoDetect = false;
            ieproxyConfig.lpszAutoConfigUrl = IntPtr.Zero;
            ieproxyConfig.lpszProxy = IntPtr.Zero;
            ieproxyConfig.lpszProxyBypass = IntPtr.Zero;

            result = Win32Api.WinHttpGetIEProxyConfigForCurrentUser(ref ieproxyConfig);
            // The strings are copied out before the result is checked; PtrToStringUni gives null
            // for a zero pointer, so an unset field comes back null rather than empty.
            strAutoConfigProxy = Marshal.PtrToStringUni(ieproxyConfig.lpszAutoConfigUrl);
            strLANProxyServer = Marshal.PtrToStringUni(ieproxyConfig.lpszProxy);
            if (!result)
            {
                return;
            }

            // WinHTTP allocates these strings and the caller must free them with GlobalFree; a
            // field that reads as null or empty is skipped.
            if (!string.IsNullOrEmpty(strAutoConfigProxy))
            {
                Win32Api.GlobalFree(ieproxyConfig.lpszAutoConfigUrl);
            }
            if (!string.IsNullOrEmpty(Marshal.PtrToStringUni(ieproxyConfig.lpszProxy)))
            {
                Win32Api.GlobalFree(ieproxyConfig.lpszProxy);
            }
            if (!string.IsNullOrEmpty(Marshal.PtrToStringUni(ieproxyConfig.lpszProxyBypass)))
            {
                Win32Api.GlobalFree(ieproxyConfig.lpszProxyBypass);
            }
        }
    }
}
