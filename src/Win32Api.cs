/*
 * P/Invoke declarations and WinHTTP constants used for proxy discovery. They cover reading the
 * per-user IE proxy configuration, detecting a PAC URL through DHCP or DNS, and evaluating that
 * PAC file for a destination URL inside a WinHTTP session. String results come back as IntPtr
 * fields so callers can convert them with Marshal and then release them with GlobalFree.
 */
using System;
using System.Runtime.InteropServices;

namespace activation
{
    
    class Win32Api
    {
        /// <summary>
        /// Access types for WinHttpOpen; GetProxyForUrlUsingPac opens its session with
        /// DEFAULT_PROXY.
        /// </summary>
        public const int WINHTTP_ACCESS_TYPE_DEFAULT_PROXY = 0;
        public const int WINHTTP_ACCESS_TYPE_NO_PROXY = 1;
        public const int WINHTTP_ACCESS_TYPE_NAMED_PROXY = 3;

        /// <summary>
        /// Bits for WINHTTP_AUTOPROXY_OPTIONS.dwFlags; only CONFIG_URL is used, which tells WinHTTP
        /// to fetch the PAC file named in lpszAutoConfigUrl.
        /// </summary>
        public const int WINHTTP_AUTOPROXY_AUTO_DETECT = 0x00000001;
        public const int WINHTTP_AUTOPROXY_CONFIG_URL = 0x00000002;
        public const int WINHTTP_AUTOPROXY_RUN_INPROCESS = 0x00010000;
        public const int WINHTTP_AUTOPROXY_RUN_OUTPROCESS_ONLY = 0x00020000;

        /// <summary>
        /// Detection bits that callers OR together, giving 3, so both DHCP and DNS are tried.
        /// </summary>
        public const int WINHTTP_AUTO_DETECT_TYPE_DHCP = 0x00000001;
        public const int WINHTTP_AUTO_DETECT_TYPE_DNS_A = 0x00000002;

        //---------------- use get proxy info-----------------
        [DllImport("winhttp.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool WinHttpGetProxyForUrl(IntPtr hSession, string lpcwszUrl, ref WINHTTP_AUTOPROXY_OPTIONS pAutoProxyOptions, ref WINHTTP_PROXY_INFO pProxyInfo);

        /// <summary>
        /// Sequential layout keeps the native field order, and CharSet.Unicode marshals
        /// lpszAutoConfigUrl as a wide-string pointer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct WINHTTP_AUTOPROXY_OPTIONS
        {
            [MarshalAs(UnmanagedType.U4)]
            public Int32 dwFlags;

            [MarshalAs(UnmanagedType.U4)]
            public Int32 dwAutoDetectFlags;
            public string lpszAutoConfigUrl;
            public IntPtr lpvReserved;

            [MarshalAs(UnmanagedType.U4)]
            public int dwReserved;
            public bool fAutoLoginIfChallenged;
        }

        /// <summary>
        /// Filled by WinHttpGetProxyForUrl; its pointers stay IntPtr because WinHTTP allocates
        /// those strings and the caller frees them.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct WINHTTP_PROXY_INFO
        {

            [MarshalAs(UnmanagedType.U4)]
            public Int32 dwAccessType;
            public IntPtr lpszProxy;

            public IntPtr lpszProxyBypass;
        }

        [DllImport("winhttp.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern IntPtr WinHttpOpen(string pwszUserAgent, Int32 dwAccessType, IntPtr pwszProxyName, IntPtr pwszProxyBypass, Int32 dwFlags);

        [DllImport("winhttp.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool WinHttpCloseHandle(IntPtr hInternet);

        //-------------Detective AutoProxy-------------------
        [DllImport("winhttp.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool WinHttpDetectAutoProxyConfigUrl(int dwAutoDetectFlags, out IntPtr ppwszAutoConfigUrl);


        /// <summary>
        /// Under default struct marshaling, bool becomes a 4-byte Win32 BOOL, which matches the
        /// native field width.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct WINHTTP_CURRENT_USER_IE_PROXY_CONFIG
        {
            public bool fAutoDetect;
            public IntPtr lpszAutoConfigUrl;
            public IntPtr lpszProxy;
            public IntPtr lpszProxyBypass;
        }

        [DllImport("kernel32.dll")]
        public static extern int GetLastError();

        [DllImport("winhttp.dll", SetLastError = true, CharSet = CharSet.Unicode)]

        public static extern bool WinHttpGetIEProxyConfigForCurrentUser(ref WINHTTP_CURRENT_USER_IE_PROXY_CONFIG pstProxyConfig);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern IntPtr GlobalFree(IntPtr pMem);


    }
}
