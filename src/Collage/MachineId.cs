using System;
using System.Management;
using System.Runtime.CompilerServices;
using System.Text;

namespace Collage
{
    /// <summary>
    /// A stable id of this machine, sent with the activation request: the hash of the board's
    /// product UUID from WMI, or of the machine name where WMI is not there.
    /// </summary>
    public static class MachineId
    {
        public static string GetId()
        {
            string id = null;
            try
            {
                id = GetProductUuid();
            }
            catch (Exception) { }
            if (id == null || id.Trim().Length == 0)
            {
                id = Environment.MachineName;
            }
            return AppUtilities.ToHexString(AppUtilities.ComputeHash(Encoding.UTF8.GetBytes(id)));
        }

        // Kept out of GetId so that a missing System.Management fails inside its try.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetProductUuid()
        {
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT UUID FROM Win32_ComputerSystemProduct"))
            {
                foreach (ManagementBaseObject item in searcher.Get())
                {
                    return Convert.ToString(item["UUID"]);
                }
            }
            return null;
        }
    }
}
