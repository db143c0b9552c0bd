using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security.Principal;
using Microsoft.Win32;

namespace Uninstall
{
    class Program
    {
        static void Main()
        {
            ProcessStartInfo procStartInfo = new ProcessStartInfo
            {
                WindowStyle    = ProcessWindowStyle.Hidden,
                CreateNoWindow = true,
                FileName       = "msiexec",
                Arguments      = "/x "
            };

            // The product code is appended after "/x ", giving msiexec the product to remove.
            // Without a stored code the product is not installed and there is nothing to remove.
            string productCode = GetProductCode();
            if (productCode == null)
            {
                return;
            }
            procStartInfo.Arguments += productCode;

            using (Process proc = new Process
            {
                StartInfo = procStartInfo
            })
            {
                // The process is only started, not awaited, so Main returns while removal runs.
                proc.Start();
            }
        }
        public static bool IsAdministrator()
        {
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            // Without an identity, the user is reported as not an administrator.
            if (identity != null)
            {
                WindowsPrincipal principal = new WindowsPrincipal(identity);
                return principal.IsInRole(WindowsBuiltInRole.Administrator);
            }
            return false;
        }
        public static string GetProductCode()
        {
            string registryCategoryVariable;
            if (Is64BitMode())
            {
                registryCategoryVariable = @"\Wow6432Node";
            }
            else
            {
                registryCategoryVariable = String.Empty;
            }
            // In a 64-bit process the key sits under Wow6432Node, where a 32-bit installer writes.
            // If the key or its value is missing, null is returned.
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(string.Format(@"SOFTWARE{0}\CKBS\SYTEBEX FTP Server", registryCategoryVariable)))
            {
                return key?.GetValue("ProductCode")?.ToString();
            }
        }
        public static bool Is64BitMode()
        {
            // A pointer is 8 bytes only in a 64-bit process.
            return Marshal.SizeOf(typeof(IntPtr)) == 8;
        }
    }
}
