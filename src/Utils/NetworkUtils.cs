/*
 * Returns the first IPv4 address resolved for this machine's host name, or an empty string when
 * none is found.
 */
using UnityEngine;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Utils  
{
    public static class NetworkUtils
    {
		public static string GetLocalIPAddress()
		{
			string ipAddress = string.Empty;

			IPHostEntry localIP = Dns.GetHostEntry(Dns.GetHostName());
			foreach (var item in localIP.AddressList)
			{
				// InterNetwork means IPv4, so IPv6 entries are skipped.
				if (item.AddressFamily == AddressFamily.InterNetwork)
				{
					ipAddress = item.ToString();
					break;
				}
			}
			return ipAddress;
		}
    }
}
