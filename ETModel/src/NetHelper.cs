/*
 * Returns the text form of each IP address that DNS resolves for the local host name, in resolver
 * order.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace ETModel
{
	public static class NetHelper
	{
		public static string[] GetAddressIPs()
		{
			var result = new List<string>();
			foreach (var ip in Dns.GetHostEntry(Dns.GetHostName()).AddressList)
			{
				result.Add(ip.ToString());
			}

			return result.ToArray();
		}
	}
}
