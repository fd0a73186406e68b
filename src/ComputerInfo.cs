using System;
using System.Net.NetworkInformation;

namespace vstudio2
{
    /// <summary>
    /// Identifies this computer by its name and the physical address of its first network adapter.
    /// </summary>
    static class ComputerInfo
    {
        public static string getID()
        {
            NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces();
            string mac = (nics.Length > 0) ? nics[0].GetPhysicalAddress().ToString() : "";
            return Environment.MachineName + mac;
        }
    }
}
