/*
 * Collects machine identifiers through WMI queries and one external provider, each getter
 * computing its value once and caching it in a paired CachedFlagN/CachedTextN static. Every query
 * text and property name comes from AssemblyIntegrity.DecodeString, so the getters share only
 * those decoded keys and their cache fields. WMI errors are swallowed, and the getters answer with
 * an empty or fallback string instead of throwing. GetDiskSerial and GetBiosSerial share a
 * two-stage search: they filter a first result set into device IDs, then look those IDs up in a
 * second result set.
 */
using System;
using System.Collections;
using System.Management;
using System.Runtime.CompilerServices;
using Licensing2;

namespace Configuration
{
	internal sealed partial class CipherWorker
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static string GetDiskSerial()
		{
			if (CachedFlag3)
			{
				return CachedText3;
			}
			// The flag is set before the try, so a failed or empty lookup is not retried, and
			// later calls return CachedText3 as it then stands.
			CachedFlag3 = true;
			try
			{
				ArrayList arrayList = new ArrayList();
				ManagementObjectCollection managementObjectCollection = new ManagementObjectSearcher(AssemblyIntegrity.DecodeString(1192)).Get();
				foreach (ManagementBaseObject managementBaseObject in managementObjectCollection)
				{
					ManagementObject managementObject = (ManagementObject)managementBaseObject;
					// An entry is skipped if either key property is missing, if its second
					// property equals either of two decoded values, or if its optional third
					// property matches a decoded value.
					if (managementObject[AssemblyIntegrity.DecodeString(1254)] == null || managementObject[AssemblyIntegrity.DecodeString(1140)] == null)
					{
						continue;
					}
					if (managementObject[AssemblyIntegrity.DecodeString(1140)].ToString() == AssemblyIntegrity.DecodeString(1170))
					{
						continue;
					}
					if (managementObject[AssemblyIntegrity.DecodeString(1140)].ToString() == AssemblyIntegrity.DecodeString(1180))
					{
						continue;
					}
					if (managementObject[AssemblyIntegrity.DecodeString(1096)] != null && managementObject[AssemblyIntegrity.DecodeString(1096)].ToString() == AssemblyIntegrity.DecodeString(1274))
					{
						continue;
					}
					object serial = managementObject[AssemblyIntegrity.DecodeString(1308)];
					// A null or blank serial, or one whose first character is char 31, is unusable
					// here, so the entry's ID is kept in arrayList for the second query and the
					// search goes on.
					if (serial == null || serial.ToString().Trim() == string.Empty || serial.ToString()[0] == Convert.ToChar(31))
					{
						arrayList.Add(managementObject[AssemblyIntegrity.DecodeString(1254)].ToString());
						continue;
					}
					// The first usable serial from the first query wins outright, and the second
					// query is never run.
					CachedText3 = serial.ToString().Trim();
					return CachedText3;
				}
				// The second result set is fetched once and enumerated again for every kept ID, in
				// the order the IDs were added.
				ManagementObjectCollection mediaCollection = new ManagementObjectSearcher(AssemblyIntegrity.DecodeString(1336)).Get();
				foreach (object obj in arrayList)
				{
					string deviceId = (string)obj;
					foreach (ManagementBaseObject mediaBaseObject in mediaCollection)
					{
						ManagementObject media = (ManagementObject)mediaBaseObject;
						if (media[AssemblyIntegrity.DecodeString(1406)] == null)
						{
							continue;
						}
						if (media[AssemblyIntegrity.DecodeString(1406)].ToString() != deviceId)
						{
							continue;
						}
						object serial = media[AssemblyIntegrity.DecodeString(1308)];
						if (serial == null)
						{
							continue;
						}
						if (serial.ToString() == string.Empty || serial.ToString()[0] == Convert.ToChar(31))
						{
							// A matching entry with an unusable serial ends the search for this ID
							// only. For example, with kept IDs A then B, an empty serial for A
							// moves straight on to B.
							break;
						}
						// Besides trimming, every occurrence of a decoded substring is removed
						// before caching.
						CachedText3 = serial.ToString().Trim().Replace(AssemblyIntegrity.DecodeString(320), "");
						return CachedText3;
					}
				}
			}
			catch
			{
				// Any exception leaves an empty cached value, and the method then falls through to
				// return "".
				CachedText3 = "";
			}
			return "";
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static string GetHostId()
		{
			if (CachedFlag4)
			{
				return CachedText4;
			}
			CachedFlag4 = true;
			try
			{
				// The whole value comes from the provider, and this method only adds caching and
				// the fallback below.
				CachedText4 = HostIdProvider.EtIrX1KeBZ();
			}
			catch
			{
				// If the provider throws, a fixed decoded fallback is cached instead of an empty
				// string, so later calls return it too.
				CachedText4 = AssemblyIntegrity.DecodeString(1416);
			}
			return CachedText4;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static string GetBiosSerial()
		{
			if (CachedFlag5)
			{
				return CachedText5;
			}
			CachedFlag5 = true;
			try
			{
				// Unlike GetDiskSerial, no serial is read from this first query. Every entry
				// passing the filters below is kept as a candidate ID.
				ArrayList arrayList = new ArrayList();
				ManagementObjectCollection managementObjectCollection = new ManagementObjectSearcher(AssemblyIntegrity.DecodeString(1192)).Get();
				foreach (ManagementBaseObject managementBaseObject in managementObjectCollection)
				{
					ManagementObject managementObject = (ManagementObject)managementBaseObject;
					if (managementObject[AssemblyIntegrity.DecodeString(1254)] == null)
					{
						continue;
					}
					if (managementObject[AssemblyIntegrity.DecodeString(1140)] == null)
					{
						continue;
					}
					if (managementObject[AssemblyIntegrity.DecodeString(1140)].ToString() == AssemblyIntegrity.DecodeString(1170))
					{
						continue;
					}
					if (managementObject[AssemblyIntegrity.DecodeString(1140)].ToString() == AssemblyIntegrity.DecodeString(1180))
					{
						continue;
					}
					arrayList.Add(managementObject[AssemblyIntegrity.DecodeString(1254)].ToString());
				}
				ManagementObjectCollection mediaCollection = new ManagementObjectSearcher(AssemblyIntegrity.DecodeString(1336)).Get();
				foreach (object obj in arrayList)
				{
					string deviceId = (string)obj;
					foreach (ManagementBaseObject mediaBaseObject in mediaCollection)
					{
						ManagementObject media = (ManagementObject)mediaBaseObject;
						if (media[AssemblyIntegrity.DecodeString(1406)] == null)
						{
							continue;
						}
						if (media[AssemblyIntegrity.DecodeString(1406)].ToString() != deviceId)
						{
							continue;
						}
						if (media[AssemblyIntegrity.DecodeString(1308)] == null)
						{
							continue;
						}
						object serial = media[AssemblyIntegrity.DecodeString(1308)];
						if (serial == null || serial.ToString() == string.Empty || serial.ToString()[0] == Convert.ToChar(31))
						{
							// As in GetDiskSerial, an unusable serial abandons the current ID and
							// moves on to the next kept ID.
							break;
						}
						CachedText5 = serial.ToString().Trim();
						return CachedText5;
					}
				}
			}
			catch
			{
				CachedText5 = "";
			}
			return "";
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static string GetProcessorId()
		{
			if (!CachedFlag6)
			{
				try
				{
					string text = string.Empty;
					ManagementObjectCollection managementObjectCollection = new ManagementClass(AssemblyIntegrity.DecodeString(908)).GetInstances();
					foreach (ManagementBaseObject managementBaseObject in managementObjectCollection)
					{
						ManagementObject managementObject = (ManagementObject)managementBaseObject;
						if (text == string.Empty)
						{
							try
							{
								// If the property value is null, ToString throws and the inner
								// catch swallows it, so text stays empty and the next instance is
								// tried.
								text = managementObject.Properties[AssemblyIntegrity.DecodeString(964)].Value.ToString();
								if (text.Length != 0)
								{
									break;
								}
								text = string.Empty;
							}
							catch
							{
							}
						}
					}
					CachedText6 = text;
				}
				catch
				{
				}
				// The flag is set even after a failure, so CachedText6 keeps its prior value if
				// the enumeration itself threw.
				CachedFlag6 = true;
			}
			return CachedText6;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static string GetBaseboardSerial()
		{
			if (!CachedFlag7)
			{
				string text = string.Empty;
				try
				{
					ManagementObjectCollection managementObjectCollection = new ManagementClass(AssemblyIntegrity.DecodeString(1450)).GetInstances();
					foreach (ManagementBaseObject managementBaseObject in managementObjectCollection)
					{
						ManagementObject managementObject = (ManagementObject)managementBaseObject;
						if (text == string.Empty)
						{
							try
							{
								text = managementObject.Properties[AssemblyIntegrity.DecodeString(1308)].Value.ToString();
								if (text.Length != 0)
								{
									break;
								}
								text = string.Empty;
							}
							catch
							{
							}
						}
					}
				}
				catch
				{
				}
				// Unlike GetProcessorId, the cache is always overwritten here, with an empty
				// string when nothing was found.
				CachedText7 = text;
				CachedFlag7 = true;
			}
			return CachedText7;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static string GetMacAddress()
		{
			if (!CachedFlag8)
			{
				try
				{
					string text = string.Empty;
					ManagementObjectCollection instances = new ManagementClass(AssemblyIntegrity.DecodeString(1492)).GetInstances();
					foreach (ManagementBaseObject managementBaseObject in instances)
					{
						ManagementObject managementObject = (ManagementObject)managementBaseObject;
						// The loop stops only once a non-empty value is held, so a value that
						// becomes empty after the removal below lets the next instance be tried.
						if (text != string.Empty)
						{
							break;
						}
						try
						{
							// The cast throws if the flag property is not a boolean. That
							// exception is swallowed, so the instance is simply skipped.
							if (managementObject[AssemblyIntegrity.DecodeString(1562)] != null && (bool)managementObject[AssemblyIntegrity.DecodeString(1562)] && managementObject[AssemblyIntegrity.DecodeString(1584)] != null)
							{
								text = managementObject[AssemblyIntegrity.DecodeString(1584)].ToString();
								// Every occurrence of a decoded separator is removed, so only the
								// remaining characters are cached.
								text = text.Replace(AssemblyIntegrity.DecodeString(1608), "");
							}
						}
						catch
						{
						}
					}
					CachedText8 = text;
				}
				catch
				{
				}
				CachedFlag8 = true;
			}
			return CachedText8;
		}
	}
}
