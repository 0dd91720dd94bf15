/*
 * Reads hardware identifiers through System.Management queries, one private static method per
 * identifier. Each method caches its result in a static field guarded by a flag, so later calls
 * skip the query once the flag is set. Query strings and property names come from ToBoxedInt and
 * CryptoHost.Lookup.GetString rather than literals. GetSerialNumber and GetDiskDriveSerial work in
 * two passes: they collect identifiers from one query, then match them against a second query's
 * results to find a serial. Exceptions are caught rather than rethrown.
 */
using System;
using System.Collections;
using System.Management;

namespace Licensing
{
	/// <summary>
	/// Method to get hardware fingerprint
	/// </summary>
	internal sealed partial class CryptoHelper
	{
		// Return a hardware identifier.
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private static string GetSerialNumber()
		{
			if (cachedTextThreeReady)
				return cachedTextThree;
			// The flag is set before any querying, so even a call that throws or finds nothing is
			// never repeated; later calls return whatever cachedTextThree holds.
			cachedTextThreeReady = true;

			try
			{
				// Holds the property-1254 value of every filtered item that had no usable serial
				// of its own, in query order, for the second pass.
				ArrayList stringList = new ArrayList();

				ManagementObjectSearcher search = new ManagementObjectSearcher((string)ToBoxedInt(1192));
				ManagementObjectCollection.ManagementObjectEnumerator items = (ManagementObjectCollection.ManagementObjectEnumerator)GetInstanceEnumerator(RunSearch(search));
				try
				{
					while (MoveNextEntry(items))
					{
						ManagementObject item = (ManagementObject)GetCurrentEntry(items);
						if (GetPropertyByName(item, CryptoHost.Lookup.GetString(1254)) == null)
							continue;
						if (GetPropertyByName(item, ToBoxedInt(1140)) == null)
							continue;
						// Items whose property 1140 matches either the 1170 or the 1180 value are
						// skipped, as are items whose 1096 property equals the 1274 value.
						if (!IsNotEqual(GetPropertyByName(item, ToBoxedInt(1140)).ToString(), ToBoxedInt(1170)))
							continue;
						if (!IsNotEqual(GetPropertyByName(item, CryptoHost.Lookup.GetString(1140)).ToString(), ToBoxedInt(1180)))
							continue;
						if (item[(string)ToBoxedInt(1096)] != null && GetPropertyByName(item, ToBoxedInt(1096)).ToString() == (string)ToBoxedInt(1274))
							continue;

						if (GetPropertyByName(item, ToBoxedInt(1308)) != null)
						{
							object serial = GetPropertyByName(item, ToBoxedInt(1308));
							// A serial is usable only if it is non-empty after trimming and its
							// untrimmed first character is not IntToChar(31). The first usable one
							// ends the whole method without running the second pass.
							if (serial != null && !IsEqual(TrimText(serial.ToString()), string.Empty) && GetCharAt(serial.ToString(), 0) != IntToChar(31))
							{
								cachedTextThree = (string)TrimText(serial.ToString());
								return cachedTextThree;
							}
						}

						AddToList(stringList, GetPropertyByName(item, ToBoxedInt(1254)).ToString());
					}
				}
				finally
				{
					if (items != null)
						DisposeObject(items);
				}

				search = new ManagementObjectSearcher((string)ToBoxedInt(1336));
				// The collection is fetched once but enumerated afresh for each collected id, so
				// the cost grows with ids times results.
				ManagementObjectCollection drives = search.Get();
				IEnumerator ids = (IEnumerator)GetListEnumerator(stringList);
				try
				{
					while (MoveNextItem(ids))
					{
						string id = (string)ids.Current;
						ManagementObjectCollection.ManagementObjectEnumerator driveItems = drives.GetEnumerator();
						try
						{
							while (MoveNextEntry(driveItems))
							{
								ManagementObject drive = (ManagementObject)GetCurrentEntry(driveItems);
								if (GetPropertyByName(drive, ToBoxedInt(1406)) == null)
									continue;

								string driveId = drive[(string)ToBoxedInt(1406)].ToString();
								// Only results whose property 1406 equals the current id count;
								// the first match decides that id.
								if (driveId != id)
									continue;
								if (GetPropertyByName(drive, ToBoxedInt(1308)) == null)
									continue;

								object serial = GetPropertyByName(drive, ToBoxedInt(1308));
								// An unusable serial on the matching result ends the scan for this
								// id only, and the outer loop moves on to the next collected id.
								if (serial == null || serial.ToString() == string.Empty || serial.ToString()[0] == IntToChar(31))
									break;

								// The trimmed serial also has every occurrence of the
								// ToBoxedInt(320) value removed, unlike the first-pass result.
								cachedTextThree = (string)ReplaceText(TrimText(serial.ToString()), ToBoxedInt(320), "");
								return cachedTextThree;
							}
						}
						finally
						{
							if (driveItems != null)
								DisposeObject(driveItems);
						}
					}
				}
				finally
				{
					IDisposable disposable = ids as IDisposable;
					if (disposable != null)
						DisposeObject(disposable);
				}
			}
			catch
			{
				// On any exception the cache becomes empty; since the flag is already set, the
				// failure is final for the process.
				cachedTextThree = "";
			}
			return "";
		}

		// Return a hardware identifier.
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private static string GetSystemUuid()
		{
			if (!cachedTextFourReady)
			{
				// Set before the attempt, so a failing ReadInnerPart is tried only once and its
				// fallback is cached.
				cachedTextFourReady = true;
				try
				{
					cachedTextFour = (string)ReadInnerPart();
				}
				catch
				{
					// Any exception from ReadInnerPart yields the fixed 1416 lookup string instead
					// of an empty value.
					cachedTextFour = CryptoHost.Lookup.GetString(1416);
				}
			}
			return cachedTextFour;
		}

		// Return a hardware identifier.
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private static string GetDiskDriveSerial()
		{
			if (cachedTextFiveReady)
				return cachedTextFive;
			// Same caching rule as GetSerialNumber: the flag is set before work begins.
			cachedTextFiveReady = true;

			try
			{
				ArrayList stringList = new ArrayList();

				// The first pass applies the same 1140 filters as GetSerialNumber but not the 1096
				// check, and it never returns early; every item with a 1254 value is collected.
				ManagementObjectCollection.ManagementObjectEnumerator items = (ManagementObjectCollection.ManagementObjectEnumerator)GetInstanceEnumerator(RunQuery(new ManagementObjectSearcher(CryptoHost.Lookup.GetString(1192))));
				try
				{
					while (MoveNextEntry(items))
					{
						ManagementObject item = (ManagementObject)GetCurrentEntry(items);
						if (GetPropertyByName(item, ToBoxedInt(1254)) == null)
							continue;
						if (item[(string)ToBoxedInt(1140)] == null)
							continue;
						if (!IsNotEqual(item[(string)ToBoxedInt(1140)].ToString(), ToBoxedInt(1170)))
							continue;
						if (!IsNotEqual(GetPropertyByName(item, ToBoxedInt(1140)).ToString(), ToBoxedInt(1180)))
							continue;

						AddToList(stringList, GetPropertyByName(item, ToBoxedInt(1254)).ToString());
					}
				}
				finally
				{
					if (items != null)
						DisposeObject(items);
				}

				ManagementObjectCollection drives = (ManagementObjectCollection)RunQuery(new ManagementObjectSearcher((string)ToBoxedInt(1336)));
				IEnumerator ids = (IEnumerator)GetListEnumerator(stringList);
				try
				{
					while (MoveNextItem(ids))
					{
						string id = (string)GetCurrentItem(ids);
						ManagementObjectCollection.ManagementObjectEnumerator driveItems = (ManagementObjectCollection.ManagementObjectEnumerator)GetInstanceEnumerator(drives);
						try
						{
							while (MoveNextEntry(driveItems))
							{
								ManagementObject drive = (ManagementObject)GetCurrentEntry(driveItems);
								if (drive[(string)ToBoxedInt(1406)] == null)
									continue;
								if (!IsEqual(GetPropertyByName(drive, ToBoxedInt(1406)).ToString(), id))
									continue;
								if (drive[CryptoHost.Lookup.GetString(1308)] == null)
									continue;

								object serial = drive[CryptoHost.Lookup.GetString(1308)];
								if (serial == null || IsEqual(serial.ToString(), string.Empty) || GetCharAt(serial.ToString(), 0) == IntToChar(31))
									break;

								// Unlike GetSerialNumber, the result is only trimmed, with no
								// characters removed.
								cachedTextFive = (string)TrimText(serial.ToString());
								return cachedTextFive;
							}
						}
						finally
						{
							if (driveItems != null)
								DisposeObject(driveItems);
						}
					}
				}
				finally
				{
					IDisposable disposable = ids as IDisposable;
					if (disposable != null)
						DisposeObject(disposable);
				}
			}
			catch
			{
				// Reached only on an exception; when no match is found the method returns an empty
				// string without assigning the cache.
				cachedTextFive = "";
			}
			return "";
		}

		// Return a hardware identifier.
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private static string GetProcessorId()
		{
			if (!cachedTextSixReady)
			{
				try
				{
					string code = string.Empty;
					ManagementClass processors = new ManagementClass((string)ToBoxedInt(908));
					ManagementObjectCollection items = (ManagementObjectCollection)QueryInstances(processors);
					ManagementObjectCollection.ManagementObjectEnumerator itemEnumerator = (ManagementObjectCollection.ManagementObjectEnumerator)GetInstanceEnumerator(items);
					try
					{
						// The first result whose property 964 is non-empty wins, e.g. an empty
						// first result and a non-empty second give the second's value.
						while (itemEnumerator.MoveNext())
						{
							ManagementObject item = (ManagementObject)itemEnumerator.Current;
							if (code == string.Empty)
							{
								try
								{
									// A null property value throws here and the inner catch skips
									// that result, so one bad entry does not end the scan.
									code = ((PropertyDataCollection)GetProperties(item))[(string)ToBoxedInt(964)].Value.ToString();
									if (GetLength(code) != 0)
										break;
									code = string.Empty;
								}
								catch
								{
								}
							}
						}
					}
					finally
					{
						if (itemEnumerator != null)
							DisposeObject(itemEnumerator);
					}
					// Only reached without an exception; an outer failure leaves cachedTextSix
					// unchanged, yet the flag below is still set.
					cachedTextSix = code;
				}
				catch
				{
				}
				// Set after the attempt, whether or not it succeeded, so a failed lookup is not
				// retried.
				cachedTextSixReady = true;
			}

			if (IsEqual(cachedTextSix, string.Empty))
				cachedTextSix = "";
			return cachedTextSix;
		}

		// Return a hardware identifier.
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private static string GetBaseBoardSerial()
		{
			if (!baseBoardLoaded)
			{
				string code = string.Empty;
				try
				{
					if (IsEqual(code, string.Empty))
					{
						ManagementClass boards = new ManagementClass(CryptoHost.Lookup.GetString(1450));
						ManagementObjectCollection items = (ManagementObjectCollection)QueryInstances(boards);
						ManagementObjectCollection.ManagementObjectEnumerator itemEnumerator = (ManagementObjectCollection.ManagementObjectEnumerator)GetInstanceEnumerator(items);
						try
						{
							while (itemEnumerator.MoveNext())
							{
								ManagementObject item = (ManagementObject)itemEnumerator.Current;
								if (code == string.Empty)
								{
									try
									{
										// The first result with a non-empty property 1308 wins; a
										// per-result exception is caught and the scan continues.
										string value = GetPropertyValue(GetPropertyData(GetProperties(item), ToBoxedInt(1308))).ToString();
										code = value;
										if (GetLength(code) != 0)
											break;
										code = string.Empty;
									}
									catch
									{
									}
								}
							}
						}
						finally
						{
							if (itemEnumerator != null)
								((IDisposable)itemEnumerator).Dispose();
						}
					}
				}
				catch
				{
				}
				// Assigned outside the try, so an outer failure caches an empty string rather than
				// leaving the field untouched.
				baseBoardCache = code;
				baseBoardLoaded = true;
			}

			if (IsEqual(baseBoardCache, string.Empty))
				baseBoardCache = "";
			return baseBoardCache;
		}

		// Return a hardware identifier.
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private static string GetMacAddress()
		{
			if (!cachedTextEightReady)
			{
				try
				{
					string address = string.Empty;
					ManagementClass adapters = new ManagementClass((string)ToBoxedInt(1492));
					ManagementObjectCollection items = adapters.GetInstances();
					ManagementObjectCollection.ManagementObjectEnumerator itemEnumerator = (ManagementObjectCollection.ManagementObjectEnumerator)GetInstanceEnumerator(items);
					try
					{
						while (itemEnumerator.MoveNext())
						{
							ManagementObject item = (ManagementObject)GetCurrentEntry(itemEnumerator);
							// Once an address is found, the next iteration stops the loop, so the
							// first qualifying result wins.
							if (!IsEqual(address, string.Empty))
								break;

							try
							{
								// A result qualifies only when property 1562 is non-null and true
								// and property 1584 is present; a 1562 value that is not a bool
								// makes the cast throw, and the catch skips that result.
								if (item[CryptoHost.Lookup.GetString(1562)] != null
									&& (bool)item[(string)ToBoxedInt(1562)]
									&& GetPropertyByName(item, CryptoHost.Lookup.GetString(1584)) != null)
								{
									address = GetPropertyByName(item, ToBoxedInt(1584)).ToString();
									// Every occurrence of the ToBoxedInt(1608) value is stripped
									// from the address.
									address = (string)ReplaceText(address, ToBoxedInt(1608), "");
								}
							}
							catch
							{
							}
						}
					}
					finally
					{
						if (itemEnumerator != null)
							DisposeObject(itemEnumerator);
					}
					cachedTextEight = address;
				}
				catch
				{
				}
				// Set regardless of outcome, so the query runs once per process even when it
				// fails.
				cachedTextEightReady = true;
			}

			if (cachedTextEight == string.Empty)
				cachedTextEight = "";
			return cachedTextEight;
		}
	}
}
