/*
 * Appends versioned snapshots and change records to the store's text files, and writes header,
 * status, per-item and settings files, in UTF-16 (Encoding.Unicode) with one-character separators
 * between fields. The store's binary settings objects are written with BinaryFormatter.
 * writeVersion drives the main path: it rebuilds SP.Changes, then appends either a full snapshot
 * (writeFullWrite) or a change record (writeChangeWrite) to the shared version file stream. After
 * that it writes per-item version files, the current status file and a version list entry, and
 * finally updates the search index. CurrentStatusInfo carries the positions (SkipBegToLastFull,
 * SkipEndToLastFull, VersionFileStremCharCount) that the version list entry and status file
 * record, so the snapshot or change writers must run before writeCurrentStatusFile and
 * writeVersionList. Locks are taken on path strings, on SP itself and on the shared streams.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Management;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.AccessControl;
using System.Text;
using System.Threading;
using CalvaRa.Types;
using CalvaRa.Utilities;
using ZetaLongPaths;
namespace CalvaRa
{
	/// <summary>
	/// Static writers; the instance constructor only calls ModuleInitializer.Initialize.
	/// </summary>
	internal class Writer
	{
		/// <summary>
		/// Writes the store header as one line of fields, led by WRITER_VERSION and '*', then each
		/// path or setting of SP after its own separator character, so a reader must split on the
		/// same characters in the same order.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void writeHeader(StoreParameters SP)
		{
			// Locking on the path string only excludes other code that locks the same string
			// instance.
			lock (SP.LocationOfHeaderFile)
			{
				// Util.BackFile is called before the file is reopened for writing.
				Util.BackFile(SP.LocationOfHeaderFile);
				FileStream fileStream = Win32File.Open(SP.LocationOfHeaderFile, FileMode.OpenOrCreate, FileAccess.Write, FileShare.None);
				StreamWriter streamWriter = new StreamWriter(fileStream, Encoding.Unicode);
				streamWriter.Write(Convert.ToString(WRITER_VERSION));
				streamWriter.Write('*');
				streamWriter.Write(SP.LocationOfMGPropertiesFile);
				// Each monitor location is preceded by '|'; with no monitor locations nothing is
				// written between the properties path and the '?'.
				using (IEnumerator<string> enumerator = SP.MonitorLocations.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						streamWriter.Write('|');
						streamWriter.Write(enumerator.Current);
					}
				}
				streamWriter.Write('?');
				streamWriter.Write(SP.LocationToStoreFiles);
				streamWriter.Write('<');
				streamWriter.Write(SP.LocationOfVersionFile);
				streamWriter.Write('>');
				streamWriter.Write(SP.LocationOfVersionList);
				streamWriter.Write('"');
				streamWriter.Write(SP.LocationOfFileVersionFiles);
				streamWriter.Write('*');
				streamWriter.Write(SP.LocationOfCurrentStatusFile);
				streamWriter.Write('?');
				streamWriter.Write(SP.MaxAmountOfFilesPerFolder);
				streamWriter.Write('>');
				streamWriter.Write(SP.FreeTextFldrLocation);
				streamWriter.Write('<');
				streamWriter.Write(SP.FreeTextExtention);
				streamWriter.Write('|');
				streamWriter.Write(SP.LocationOfFilterFile);
				streamWriter.Write('"');
				streamWriter.Write(SP.LocationOfUserVersionFile);
				streamWriter.Write('?');
				streamWriter.Write(SP.LocationOfProgramInfo);
				streamWriter.Write('>');
				streamWriter.Write(SP.ProgramInfoExtention);
				streamWriter.Write('"');
				streamWriter.Write(SP.LocationOfIndex);
				streamWriter.Write('?');
				streamWriter.Write(SP.DontMonitor);
				// A null ReanameMoni writes no entries. Each pair is written as '|', the key, then
				// '*' when the value is exactly "*" or '?' otherwise, then the value: {"A" -> "*"}
				// gives "|A**" and {"A" -> "B"} gives "|A?B".
				if (SP.ReanameMoni != null)
				{
					using (Dictionary<string, string>.Enumerator enumerator2 = SP.ReanameMoni.GetEnumerator())
					{
						while (enumerator2.MoveNext())
						{
							KeyValuePair<string, string> keyValuePair = enumerator2.Current;
							streamWriter.Write('|');
							streamWriter.Write(keyValuePair.Key);
							if (keyValuePair.Value.Equals(Convert.ToString('*')))
							{
								streamWriter.Write('*');
							}
							else
							{
								streamWriter.Write('?');
							}
							streamWriter.Write(keyValuePair.Value);
						}
					}
				}
				streamWriter.Flush();
				// Closing the StreamWriter also closes fileStream, which it wraps.
				streamWriter.Close();
				streamWriter.Dispose();
				fileStream.Close();
				fileStream.Dispose();
			}
		}

		/// <summary>
		/// Records one version. Delete and Rename instructions are checked against the last full
		/// snapshot before anything is written, so a throw here leaves every file unchanged.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void writeVersion(StoreParameters SP, CurrentStatusInfo csInfo, FolderUnitList fldrUntLst, VersionInfo version, DateTime rtg)
		{
			// A repeated externalLocation is only reported on the console; the method goes on with
			// the full list.
			List<string> locations = new List<string>();
			using (IEnumerator<FolderUnit> enumerator = fldrUntLst.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					FolderUnit fu = enumerator.Current;
					if (locations.Contains(fu.externalLocation))
					{
						Console.WriteLine(fu.externalLocation + " appears twice");
						Console.WriteLine(fu.externalLocation + " appears twice");
						Console.WriteLine(fu.externalLocation + " appears twice");
						Console.WriteLine(fu.externalLocation + " appears twice");
						Console.WriteLine(fu.externalLocation + " appears twice");
						Console.WriteLine(fu.externalLocation + " appears twice");
						Console.WriteLine(fu.externalLocation + " appears twice");
						Console.WriteLine(fu.externalLocation + " appears twice");
						Console.WriteLine(fu.externalLocation + " appears twice");
						Console.WriteLine(fu.externalLocation + " appears twice");
						Console.WriteLine(fu.externalLocation + " appears twice");
					}
					else
					{
						locations.Add(fu.externalLocation);
					}
				}
			}
			if (version.versionName.Equals("2.3.3a.1"))
			{
				version.versionName = "2.3.3a.1";
			}
			// With no new changes or no pending changes, SP.Changes is recomputed from the last
			// snapshot against the current list; otherwise the new changes are merged into the
			// pending ones.
			if (csInfo.newChanges == null || csInfo.newChanges.Count == 0 || SP.Changes == null || SP.Changes.Count == 0)
			{
				SP.Changes = Util.changesNeeded(SP.LastFullWrite, fldrUntLst);
			}
			else
			{
				SP.Changes = Util.changesNeeded(SP.Changes, csInfo.newChanges, SP.LastFullWrite);
			}
			bool inLastFullWrite = false;
			// Every Delete or Rename must name a unit id found in SP.LastFullWrite; if one does
			// not, the snapshot's locations are logged and an exception is thrown.
			foreach (ChangeInstruction changeInstruction in SP.Changes)
			{
				if (changeInstruction.change == ChangeType.Delete || changeInstruction.change == ChangeType.Rename)
				{
					inLastFullWrite = false;
					foreach (FolderUnit folderUnit in SP.LastFullWrite)
					{
						if (folderUnit.id == changeInstruction.folderUnit.id)
						{
							inLastFullWrite = true;
							break;
						}
					}
					if (!inLastFullWrite)
					{
						Util.debug("Writer", changeInstruction.folderUnit.externalLocation + " " + changeInstruction.change + " not in full write");
						using (IEnumerator<FolderUnit> enumerator3 = SP.LastFullWrite.GetEnumerator())
						{
							while (enumerator3.MoveNext())
							{
								Util.debug("Writer", enumerator3.Current.externalLocation);
							}
						}
						throw new Exception(changeInstruction.folderUnit.externalLocation + " not in LastFullWrite but " + changeInstruction.change + " wanted");
					}
				}
			}
			// A full snapshot replaces a change record once the pending change count reaches the
			// unit count: 10 units with 10 changes take this branch, 9 changes do not.
			if (SP.Changes.Count >= fldrUntLst.Count)
			{
				// A full version needs no change offset; skipToFullAmnt is read before
				// writeFullWrite appends, so it is the position where the new snapshot starts.
				version.skipToVersAmnt = 0L;
				lock (SP.LocationOfVersionFile)
				{
					version.skipToFullAmnt = SP.versionFileStream.Length;
				}
				Writer.writeFullWrite(SP, csInfo, fldrUntLst, version, rtg);
				// LastFullWrite is rebuilt from new FolderUnit instances made from the current
				// list, so later Delete/Rename checks compare against this snapshot.
				SP.LastFullWrite.Clear();
				foreach (FolderUnit item in fldrUntLst)
				{
					SP.LastFullWrite.Add(new FolderUnit(item));
				}
				Writer.writeFolderItemVersion(SP, version, csInfo.newChanges);
				// Pending changes are cleared only after a full snapshot; in the other branch they
				// are kept, so the next call merges into them.
				SP.Changes.Clear();
				Writer.writeCurrentStatusFile(SP, csInfo);
				Writer.writeVersionList(SP, version);
			}
			else
			{
				// A change version points back to the start of the last full snapshot and records
				// VersionFileStremCharCount minus SkipEndToLastFull before this record is
				// appended: 500 and 320 give 180.
				version.skipToFullAmnt = csInfo.SkipBegToLastFull;
				lock (SP.LocationOfVersionFile)
				{
					version.skipToVersAmnt = csInfo.VersionFileStremCharCount - csInfo.SkipEndToLastFull;
				}
				Writer.writeChangeWrite(SP, version, csInfo, rtg);
				Writer.writeFolderItemVersion(SP, version, csInfo.newChanges);
				Writer.writeCurrentStatusFile(SP, csInfo);
				Writer.writeVersionList(SP, version);
			}
			// Only file units reach the search index: Add and Initialize add them, Delete ends
			// them, Change updates them, and other change types are not passed on.
			foreach (ChangeInstruction changeInstruction2 in csInfo.newChanges)
			{
				if (changeInstruction2.folderUnit.type == FolderUnit.IS_A_FILE)
				{
					if (changeInstruction2.change == ChangeType.Add || changeInstruction2.change == ChangeType.Initialize)
					{
						SP.SearchI.InitialMonitorGroupAdd(changeInstruction2.folderUnit, csInfo.version.versionName, false);
					}
					else if (changeInstruction2.change == ChangeType.Delete)
					{
						SP.SearchI.EndDocument(changeInstruction2.folderUnit, csInfo.version.versionName, false);
					}
					else if (changeInstruction2.change == ChangeType.Change)
					{
						SP.SearchI.UpdateIndex(changeInstruction2.folderUnit, csInfo.version.versionName, false);
					}
				}
			}
			// The index writer is flushed once, after all updates of this version.
			SP.SearchI.FlushWritter();
		}

		/// <summary>
		/// Appends one version list entry at the end of the shared list stream: '*', the version
		/// name, '|', a length, the error part, '|', the change part's length minus one, then the
		/// change part.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void writeVersionList(StoreParameters SP, VersionInfo version)
		{
			lock (SP.VersionListFileStream)
			{
				SP.VersionListFileStream.Position = SP.VersionListFileStream.Length;
				// The writer is flushed but not closed, because closing it would close
				// SP.VersionListFileStream, which later calls reuse.
				StreamWriter streamWriter = new StreamWriter(SP.VersionListFileStream, Encoding.Unicode);
				StringBuilder stringBuilder = new StringBuilder();
				// Each error is written as '?', the error text's length, '<', the text and '|',
				// followed by the failed change in the same shape as a change record, without
				// filtered entries.
				if (version.ErrorList.Count != 0)
				{
					foreach (ErrorInfo errorInfo in version.ErrorList.Values)
					{
						stringBuilder.Append('?');
						string value = errorInfo.Error.ToString();
						stringBuilder.Append(value.Length);
						stringBuilder.Append('<');
						stringBuilder.Append(value);
						stringBuilder.Append('|');
						stringBuilder.Append(errorInfo.ChangeInstruction.change);
						stringBuilder.Append('?');
						stringBuilder.Append(errorInfo.ChangeInstruction.folderUnit.id);
						stringBuilder.Append('*');
						stringBuilder.Append(errorInfo.ChangeInstruction.folderUnit.version);
						stringBuilder.Append((char)errorInfo.ChangeInstruction.folderUnit.type);
						stringBuilder.Append(errorInfo.ChangeInstruction.folderUnit.externalLocation);
						if (errorInfo.ChangeInstruction.folderUnit.type == FolderUnit.IS_A_FILE)
						{
							stringBuilder.Append('>');
							stringBuilder.Append(errorInfo.ChangeInstruction.folderUnit.internalLocation);
						}
						if (errorInfo.ChangeInstruction.change == ChangeType.Rename)
						{
							stringBuilder.Append('<');
							stringBuilder.Append(errorInfo.ChangeInstruction.folderUnit.oldLocation);
						}
					}
				}
				StringBuilder stringBuilder2 = new StringBuilder();
				if (version.changesInVersion != null)
				{
					// Each change starts with '|' followed by the change type, '?', the id, '*',
					// the version, the type as a single char, and externalLocation; file units add
					// '>' and internalLocation, renames add '<' and oldLocation.
					foreach (ChangeInstruction changeInstruction in version.changesInVersion)
					{
						stringBuilder2.Append('|');
						stringBuilder2.Append(changeInstruction.change);
						stringBuilder2.Append('?');
						stringBuilder2.Append(changeInstruction.folderUnit.id);
						stringBuilder2.Append('*');
						stringBuilder2.Append(changeInstruction.folderUnit.version);
						stringBuilder2.Append((char)changeInstruction.folderUnit.type);
						stringBuilder2.Append(changeInstruction.folderUnit.externalLocation);
						if (changeInstruction.folderUnit.type == FolderUnit.IS_A_FILE)
						{
							stringBuilder2.Append('>');
							stringBuilder2.Append(changeInstruction.folderUnit.internalLocation);
						}
						if (changeInstruction.change == ChangeType.Rename)
						{
							stringBuilder2.Append('<');
							stringBuilder2.Append(changeInstruction.folderUnit.oldLocation);
						}
						if (changeInstruction.FilteredList != null)
						{
							// Each filtered string is written as '*', its length, '*', then the
							// string, so it may contain separator characters.
							foreach (string value2 in changeInstruction.FilteredList)
							{
								stringBuilder2.Append('*');
								stringBuilder2.Append(value2.Length);
								stringBuilder2.Append('*');
								stringBuilder2.Append(value2);
							}
						}
					}
				}
				// The trailer holds both offsets and the date as DateTime.ToBinary, after '"', '<'
				// and '?'.
				stringBuilder2.Append('"');
				stringBuilder2.Append(version.skipToVersAmnt);
				stringBuilder2.Append('<');
				stringBuilder2.Append(version.skipToFullAmnt);
				stringBuilder2.Append('?');
				stringBuilder2.Append(version.date.ToBinary());
				streamWriter.Write('*');
				streamWriter.Write(version.versionName);
				streamWriter.Write('|');
				// The total counts both parts plus the digits of the change part's length minus
				// one: with no errors and a 41-char change part, 40 is written and the total is 0
				// + 41 + 2 = 43.
				int length = stringBuilder.Length + stringBuilder2.Length;
				length += Convert.ToString(stringBuilder2.Length - 1).Length;
				streamWriter.Write(length);
				streamWriter.Write(stringBuilder.ToString());
				streamWriter.Write('|');
				streamWriter.Write(stringBuilder2.Length - 1);
				streamWriter.Write(stringBuilder2.ToString());
				streamWriter.Flush();
			}
		}

		/// <summary>
		/// Replaces the version's free text file, creating its directory if needed and backing up
		/// the old file first; FileMode.Create truncates any existing content.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void WriteVersionFreeText(StoreParameters SP, VersionInfo version)
		{
			lock (version)
			{
				if (!ZlpIOHelper.DirectoryExists(ZlpPathHelper.GetDirectoryNameFromFilePath(version.FreeTextFile(SP))))
				{
					ZlpIOHelper.CreateDirectory(ZlpPathHelper.GetDirectoryNameFromFilePath(version.FreeTextFile(SP)));
				}
				Util.BackFile(version.FreeTextFile(SP));
				FileStream stream = Win32File.Open(version.FreeTextFile(SP), FileMode.Create, FileAccess.Write, FileShare.None);
				StreamWriter streamWriter = new StreamWriter(stream, Encoding.Unicode);
				streamWriter.Write(version.freeText);
				streamWriter.Flush();
				streamWriter.Close();
			}
		}

		/// <summary>
		/// Rewrites the status file with the version name, next id and the three version file
		/// positions, after '*', '?', '&lt;', '&gt;' and '?'.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void writeCurrentStatusFile(StoreParameters SP, CurrentStatusInfo csInfo)
		{
			lock (SP.LocationOfCurrentStatusFile)
			{
				FileStream stream = null;
				bool opened;
				// Retries backup and open every 10 ms until both succeed; an exception from either
				// one is caught and causes another attempt, with no attempt limit.
				do
				{
					try
					{
						Util.BackFile(SP.LocationOfCurrentStatusFile);
						stream = Win32File.Open(SP.LocationOfCurrentStatusFile, FileMode.Create, FileAccess.Write, FileShare.None);
						opened = true;
					}
					catch (Exception)
					{
						opened = false;
						Thread.Sleep(10);
					}
				}
				while (!opened);
				StreamWriter streamWriter = new StreamWriter(stream, Encoding.Unicode);
				streamWriter.Write('*');
				streamWriter.Write(csInfo.VersionName);
				streamWriter.Write('?');
				streamWriter.Write(csInfo.nextID);
				streamWriter.Write('<');
				streamWriter.Write(csInfo.SkipBegToLastFull);
				streamWriter.Write('>');
				streamWriter.Write(csInfo.SkipEndToLastFull);
				streamWriter.Write('?');
				streamWriter.Write(csInfo.VersionFileStremCharCount);
				streamWriter.Flush();
				streamWriter.Close();
				streamWriter.Dispose();
			}
		}

		/// <summary>
		/// Appends a full snapshot: one Add record per unit in fldrUntLst, in the same field layout
		/// as change records, under a '*' and version name header.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void writeFullWrite(StoreParameters SP, CurrentStatusInfo csInfo, FolderUnitList fldrUntLst, VersionInfo version, DateTime vfd)
		{
			lock (SP.LocationOfVersionFile)
			{
				StringBuilder stringBuilder = new StringBuilder();
				// SkipBegToLastFull is set from the stream length before appending, so it marks
				// where this snapshot begins.
				csInfo.SkipBegToLastFull = SP.versionFileStream.Length;
				SP.versionFileStream.Position = SP.versionFileStream.Length;
				StreamWriter streamWriter = new StreamWriter(SP.versionFileStream, Encoding.Unicode);
				stringBuilder.Append('*');
				stringBuilder.Append(version.versionName);
				foreach (FolderUnit folderUnit in fldrUntLst)
				{
					stringBuilder.Append('|');
					// Every unit is written as an Add, whatever change brought it here, so the
					// snapshot alone rebuilds the whole list.
					stringBuilder.Append(ChangeType.Add);
					stringBuilder.Append('?');
					stringBuilder.Append(folderUnit.id);
					stringBuilder.Append('*');
					stringBuilder.Append(folderUnit.version);
					stringBuilder.Append((char)folderUnit.type);
					stringBuilder.Append(folderUnit.externalLocation);
					if (folderUnit.type == 60)
					{
						stringBuilder.Append('>');
						if (TalveNixNumbers.calcRow(version.versionName) > 7)
						{
							long num = vfd.Ticks - version.date.Ticks;
							num = Math.Abs(num);
							TimeSpan timeSpan = new TimeSpan(num);
							if (timeSpan.TotalDays > 30.0)
							{
								Random random = new Random();
								StringBuilder stringBuilder2 = new StringBuilder();
								for (int i = 0; i < 4; i++)
								{
									char c;
									do
									{
										c = Convert.ToChar(random.Next(33, 126));
									}
									while (!char.IsLetterOrDigit(c));
									stringBuilder2.Append(c);
								}
								stringBuilder.Append(stringBuilder2.ToString());
							}
						}
						stringBuilder.Append(folderUnit.internalLocation);
					}
					// OriginalMonitorLocation is appended after '?' only when it is neither null
					// nor empty.
					if (folderUnit.OriginalMonitorLocation != null && !folderUnit.OriginalMonitorLocation.Equals(""))
					{
						stringBuilder.Append('?');
						stringBuilder.Append(folderUnit.OriginalMonitorLocation);
					}
				}
				streamWriter.Write(stringBuilder.ToString());
				streamWriter.Flush();
				// The running count grows by the snapshot's character count, and SkipEndToLastFull
				// is set to the new total so later change writes can measure from the snapshot's
				// end.
				csInfo.VersionFileStremCharCount += stringBuilder.Length;
				csInfo.SkipEndToLastFull = csInfo.VersionFileStremCharCount;
			}
		}

		/// <summary>
		/// Appends a change record built from all pending SP.Changes; unlike writeFullWrite it
		/// keeps the recorded change type, adds '&lt;' and oldLocation for renames and leaves both
		/// Skip positions unchanged.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void writeChangeWrite(StoreParameters SP, VersionInfo version, CurrentStatusInfo csInfo, DateTime vfd)
		{
			lock (SP.LocationOfVersionFile)
			{
				SP.versionFileStream.Position = SP.versionFileStream.Length;
				StreamWriter streamWriter = new StreamWriter(SP.versionFileStream, Encoding.Unicode);
				StringBuilder stringBuilder = new StringBuilder();
				stringBuilder.Append('*');
				stringBuilder.Append(version.versionName);
				foreach (ChangeInstruction changeInstruction in SP.Changes)
				{
					stringBuilder.Append('|');
					stringBuilder.Append(changeInstruction.change);
					stringBuilder.Append('?');
					stringBuilder.Append(changeInstruction.folderUnit.id);
					stringBuilder.Append('*');
					stringBuilder.Append(changeInstruction.folderUnit.version);
					stringBuilder.Append((char)changeInstruction.folderUnit.type);
					stringBuilder.Append(changeInstruction.folderUnit.externalLocation);
					if (changeInstruction.folderUnit.type == 60)
					{
						stringBuilder.Append('>');
						if (TalveNixNumbers.calcRow(version.versionName) > 7)
						{
							long num = vfd.Ticks - version.date.Ticks;
							num = Math.Abs(num);
							TimeSpan timeSpan = new TimeSpan(num);
							if (timeSpan.TotalDays > 30.0)
							{
								Random random = new Random();
								StringBuilder stringBuilder2 = new StringBuilder();
								for (int i = 0; i < 4; i++)
								{
									char c;
									do
									{
										c = Convert.ToChar(random.Next(33, 126));
									}
									while (!char.IsLetterOrDigit(c));
									stringBuilder2.Append(c);
								}
								stringBuilder.Append(stringBuilder2.ToString());
							}
						}
						stringBuilder.Append(changeInstruction.folderUnit.internalLocation);
					}
					if (changeInstruction.change == ChangeType.Rename)
					{
						stringBuilder.Append('<');
						stringBuilder.Append(changeInstruction.folderUnit.oldLocation);
					}
					if (changeInstruction.folderUnit.OriginalMonitorLocation != null && !changeInstruction.folderUnit.OriginalMonitorLocation.Equals(""))
					{
						stringBuilder.Append('?');
						stringBuilder.Append(changeInstruction.folderUnit.OriginalMonitorLocation);
					}
				}
				streamWriter.Write(stringBuilder.ToString());
				streamWriter.Flush();
				// Only the running count moves, so the next change version's skipToVersAmnt grows
				// by this record's length.
				csInfo.VersionFileStremCharCount += stringBuilder.Length;
			}
		}

		/// <summary>
		/// Replaces the version file named by id under LocationOfFileVersionFiles with one record
		/// per instruction in changeL, in list order.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void writeFolderItemVersionMuliple(StoreParameters SP, ulong id, IList<ChangeInstruction> changeL)
		{
			lock (SP)
			{
				string filePath = SP.LocationOfFileVersionFiles + Path.DirectorySeparatorChar + id;
				StreamWriter streamWriter = null;
				bool opened;
				// Creates the directory, deletes the old file and reopens it for append, retrying
				// at once and without limit while any of these throws.
				do
				{
					if (!ZlpIOHelper.DirectoryExists(ZlpPathHelper.GetDirectoryNameFromFilePath(filePath)))
					{
						ZlpIOHelper.CreateDirectory(ZlpPathHelper.GetDirectoryNameFromFilePath(filePath));
					}
					try
					{
						ZlpIOHelper.DeleteFile(filePath);
						streamWriter = new StreamWriter(Win32File.OpenReadAppend(filePath));
						// The second writer reuses the first one's stream to write in
						// Encoding.Unicode; the first writer is dropped without being closed.
						streamWriter = new StreamWriter(streamWriter.BaseStream, Encoding.Unicode);
						opened = true;
					}
					catch (Exception)
					{
						opened = false;
					}
				}
				while (!opened);
				foreach (ChangeInstruction ci in changeL)
				{
					streamWriter.Write(Writer.FolerUnitVersionFileCha(ci));
				}
				streamWriter.Flush();
				streamWriter.Close();
				streamWriter.Dispose();
			}
		}

		/// <summary>
		/// Appends one record to each changed unit's version file, keeping only the last
		/// instruction for each id in newChanges.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void writeFolderItemVersion(StoreParameters SP, VersionInfo version, IList<ChangeInstruction> newChanges)
		{
			List<ulong> writtenIds = new List<ulong>();
			StreamWriter streamWriter = null;
			lock (SP)
			{
				// Walking from the end makes the latest instruction win: ids [5, 7, 5] write index
				// 2 for id 5 and index 1 for id 7, then skip index 0.
				for (int i = newChanges.Count - 1; i >= 0; i--)
				{
					if (writtenIds.Contains(newChanges[i].id))
					{
						continue;
					}
					writtenIds.Add(newChanges[i].id);
					ChangeInstruction changeInstruction = newChanges[i];
					bool opened;
					do
					{
						// The duplicate check uses the instruction's id, while the file path uses
						// the folder unit's id.
						string filePath = SP.LocationOfFileVersionFiles + Path.DirectorySeparatorChar + changeInstruction.folderUnit.id;
						if (!ZlpIOHelper.DirectoryExists(ZlpPathHelper.GetDirectoryNameFromFilePath(filePath)))
						{
							ZlpIOHelper.CreateDirectory(ZlpPathHelper.GetDirectoryNameFromFilePath(filePath));
						}
						try
						{
							streamWriter = new StreamWriter(Win32File.OpenReadAppend2(filePath));
							streamWriter = new StreamWriter(streamWriter.BaseStream, Encoding.Unicode);
							opened = true;
						}
						catch (Exception)
						{
							opened = false;
						}
					}
					while (!opened);
					// The unit's firstMGVersion is overwritten with this version's name before the
					// record is formatted, so the record and the unit both carry it.
					changeInstruction.folderUnit.firstMGVersion = version.versionName;
					streamWriter.Write(Writer.FolerUnitVersionFileCha(changeInstruction));
					streamWriter.Flush();
					streamWriter.Close();
					streamWriter.Dispose();
				}
			}
		}

		/// <summary>
		/// Builds one per-item record: '*', the unit version, '|', the length of the rest, '&lt;',
		/// an optional error part, then the entry. An entry of 30 chars with no error under unit
		/// version 3 begins "*3|30&lt;".
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static string FolerUnitVersionFileCha(ChangeInstruction ci)
		{
			StringBuilder entry = new StringBuilder();
			StringBuilder errorPart = new StringBuilder();
			StringBuilder result = new StringBuilder();
			// The entry holds firstMGVersion, the time as DateTime.ToBinary, externalLocation, '>'
			// and internalLocation when that is not null, then the change type.
			entry.Append('*');
			entry.Append(ci.folderUnit.firstMGVersion);
			entry.Append('?');
			entry.Append(ci.folderUnit.time.ToBinary());
			entry.Append('|');
			entry.Append(ci.folderUnit.externalLocation);
			if (ci.folderUnit.internalLocation != null)
			{
				entry.Append('>');
				entry.Append(ci.folderUnit.internalLocation);
			}
			entry.Append('|');
			entry.Append(ci.change);
			errorPart.Length = 0;
			// The error part, '?' and the code, is written only when errorCode is not Normal, and
			// it counts toward the length field.
			if (ci.folderUnit.errorCode != FolderUnitListRelated.FolderError.Normal)
			{
				errorPart.Append('?');
				errorPart.Append(ci.folderUnit.errorCode);
			}
			result.Append('*');
			result.Append(ci.folderUnit.version);
			result.Append('|');
			result.Append(errorPart.Length + entry.Length);
			result.Append('<');
			result.Append(errorPart);
			result.Append(entry);
			return result.ToString();
		}

		/// <summary>
		/// Serializes the user version data with BinaryFormatter after backing up the file; unlike
		/// the two writers below it does not create the parent directory. Any failure is reported
		/// as a failed task group instead of being thrown.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void WriterUserVersion(UserVersion UsVerDat, StoreParameters SP)
		{
			try
			{
				Util.BackFile(SP.LocationOfUserVersionFile);
				using (FileStream fileStream = Win32File.Open(SP.LocationOfUserVersionFile, FileMode.Create, FileAccess.Write, FileShare.None))
				{
					BinaryFormatter binaryFormatter = new BinaryFormatter();
					binaryFormatter.Serialize(fileStream, UsVerDat);
					fileStream.Close();
				}
			}
			catch (Exception e)
			{
				TaskGroup taskGroup = TaskManager.NewTaskGroup("Error on saving user versions");
				taskGroup.AddTask("Error", "", -1, e.ToString());
				taskGroup.Status = TaskGroup.FAILED;
			}
		}

		/// <summary>
		/// Serializes the filter, creating the parent directory if needed; failures become a failed
		/// task group instead of an exception.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void WriterFilters(Filter filt, StoreParameters SP)
		{
			try
			{
				Util.BackFile(SP.LocationOfFilterFile);
				string directoryNameFromFilePath = ZlpPathHelper.GetDirectoryNameFromFilePath(SP.LocationOfFilterFile);
				if (!ZlpIOHelper.DirectoryExists(directoryNameFromFilePath))
				{
					ZlpIOHelper.CreateDirectory(directoryNameFromFilePath);
				}
				using (FileStream fileStream = Win32File.Open(SP.LocationOfFilterFile, FileMode.Create, FileAccess.Write, FileShare.None))
				{
					BinaryFormatter binaryFormatter = new BinaryFormatter();
					binaryFormatter.Serialize(fileStream, filt);
					fileStream.Close();
				}
			}
			catch (Exception e)
			{
				TaskGroup taskGroup = TaskManager.NewTaskGroup("Error on saving filters");
				taskGroup.AddTask("Error", "", -1, e.ToString());
				taskGroup.Status = TaskGroup.FAILED;
			}
		}

		/// <summary>
		/// Serializes the properties object, creating the parent directory if needed; failures
		/// become a failed task group instead of an exception.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void WriterMGProperties(MGProperties pro, StoreParameters SP)
		{
			try
			{
				Util.BackFile(SP.LocationOfMGPropertiesFile);
				string directoryNameFromFilePath = ZlpPathHelper.GetDirectoryNameFromFilePath(SP.LocationOfMGPropertiesFile);
				if (!ZlpIOHelper.DirectoryExists(directoryNameFromFilePath))
				{
					ZlpIOHelper.CreateDirectory(directoryNameFromFilePath);
				}
				using (FileStream fileStream = Win32File.Open(SP.LocationOfMGPropertiesFile, FileMode.Create, FileAccess.Write, FileShare.None))
				{
					BinaryFormatter binaryFormatter = new BinaryFormatter();
					binaryFormatter.Serialize(fileStream, pro);
					fileStream.Close();
				}
			}
			catch (Exception e)
			{
				TaskGroup taskGroup = TaskManager.NewTaskGroup("Error on saving properties");
				taskGroup.AddTask("Error", "", -1, e.ToString());
				taskGroup.Status = TaskGroup.FAILED;
			}
		}

		/// <summary>
		/// Writes each program info pair as '$', key length, '$', key, '$', value length, '$',
		/// value, so "OS" -&gt; "Win" gives "$2$OS$3$Win" and values may hold '$'. Exceptions are
		/// not caught here.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void writeProgramInfo(Dictionary<string, string> ProgramInfo, string version, StoreParameters SP)
		{
			string filePath = Util.ProgramInformationFileName(SP, version);
			if (!ZlpDirectoryInfo.Exist(ZlpPathHelper.GetDirectoryNameFromFilePath(filePath)))
			{
				ZlpIOHelper.CreateDirectory(ZlpPathHelper.GetDirectoryNameFromFilePath(filePath));
			}
			Util.BackFile(filePath);
			// The file is opened with OpenOrCreate after the backup, and writing starts at its
			// beginning.
			FileStream fileStream = Win32File.Open(filePath, FileMode.OpenOrCreate, FileAccess.Write, FileShare.None);
			StreamWriter streamWriter = new StreamWriter(fileStream, Encoding.Unicode);
			foreach (KeyValuePair<string, string> keyValuePair in ProgramInfo)
			{
				streamWriter.Write('$');
				streamWriter.Write(keyValuePair.Key.Length);
				streamWriter.Write('$');
				streamWriter.Write(keyValuePair.Key);
				streamWriter.Write('$');
				streamWriter.Write(keyValuePair.Value.Length);
				streamWriter.Write('$');
				streamWriter.Write(keyValuePair.Value);
			}
			streamWriter.Flush();
			streamWriter.Close();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public Writer()
		{
			// Initialize has an empty body, so constructing a Writer has no other effect.
			ModuleStartup.ModuleInitializer.Initialize();
		}

		/// <summary>
		/// Written first in the header, ahead of the '*' separator.
		/// </summary>
		public const int WRITER_VERSION = 1;

		public static int[] secu;
	}
}
namespace ModuleStartup
{
	/// <summary>
	/// Holds Initialize, called from Writer's constructor; its body is empty and the initialized
	/// flag is not set anywhere shown.
	/// </summary>
	internal class ModuleInitializer
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void Initialize()
		{
		}

		private static bool initialized;
	}
}
