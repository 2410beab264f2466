/*
 * Transfers files between a local path and a remote storage service through a WasabiWrapper
 * client, as a command-line tool. Main checks permissions, records a masked copy of the arguments,
 * parses them and calls FalseStart, which wraps Start in handlers that log and report failures.
 * Start reads the options into instance fields, opens the client with or without credentials, then
 * runs exactly one of SyncDown, SyncUp, Download or Upload. These methods share the option fields,
 * the client, the counters printed in the final summary, and the state string, which each step
 * overwrites so that an error report names the step that was running. Most fatal errors end the
 * process through Environment.Exit rather than by throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Reflection;
using System.Security;
using System.Security.Permissions;
using MeldaRix.Services;
using MeldaRix.Libraries.RemoteStorage;

namespace MeldaRix.CLI
{
	/// <summary>
	/// Keeps every option and counter of a run in instance fields; Main creates one instance per
	/// process, and its methods read and update these fields in place.
	/// </summary>
	class MIVOZA
	{		
		public static string version = "1.0.1025";
		public static string versioncode = "1025";
		/// <summary>
		/// Evaluates to "mivoza.1025" from versioncode and is passed as the first argument of the
		/// credentialed WasabiWrapper constructor.
		/// </summary>
		public static string toolcode = "mivoza."+versioncode;
		private string localPath;
		private string sfPath;
		private string username;
		private string password;
		private string subdomain;
		private string tld = "vendor.example";
		/// <summary>
		/// ParseArgs sets this from -logfile, or else from -lf, or else to an empty string.
		/// </summary>
		public static string logfile;
		/// <summary>
		/// Set by -move: a transferred source is deleted afterwards, meaning the remote file after
		/// a download and the local file after an upload.
		/// </summary>
		private bool deleteAfter;
		/// <summary>
		/// Set by -keepfolders; it only blocks the folder-level deletions in DownloadDirectory and
		/// UploadEntireDirectory, so individual files are still removed under -move.
		/// </summary>
		private bool keepFolders;
		private bool copyRoot;
		private bool overwrite;
		private bool recurse;
		private bool verbose;
		/// <summary>
		/// Only true for a sync run that has -strict and lacks -smart; it enables the deletion
		/// passes in SyncDown and SyncUp.
		/// </summary>
		private bool strictSync;
		/// <summary>
		/// Makes SyncUp write a trace of its dictionary operations and hash mismatches to a file in
		/// the user's personal folder.
		/// </summary>
		private bool debug;
		/// <summary>
		/// Milliseconds for client and HTTP calls; the constructor's 600000 equals ten minutes, and
		/// -to replaces it.
		/// </summary>
		private int timeout;
		/// <summary>
		/// Filled by BuildFullArgs with passwords hidden and sent along with unhandled-error
		/// reports.
		/// </summary>
		private string fullArgs;
		/// <summary>
		/// Overwritten with a method prefix and the current action at nearly every step; FalseStart
		/// reads it only when it reports an unhandled error.
		/// </summary>
		private string state;
		/// <summary>
		/// Number of progress dots already drawn; it is reset to 0 before each transfer so that
		/// StatusPrinter redraws from the start.
		/// </summary>
		private int lastPrinted;
		private char dirSep;
		/// <summary>
		/// Stays null until Start creates it, which is why FalseStart and the exit handler in Main
		/// test it before use.
		/// </summary>
		private WasabiWrapper ww;
		/// <summary>
		/// These counters feed the summary at the end of Start; deleted counts remote deletions,
		/// local deletions and the removal of local files before they are overwritten.
		/// </summary>
		uint uploaded;
		uint downloaded;
		uint deleted;
		uint failed;
		/// <summary>
		/// verbose begins as true, so output stays on unless -quiet or -q is given.
		/// </summary>
		public MIVOZA()
		{
			localPath = null;
			sfPath = null;
			username = null;
			password = null;
			subdomain = null;
			logfile = null;
			deleteAfter = false;
			keepFolders = false;
			copyRoot = false;
			overwrite = false;
			recurse = false;
			verbose = true;
			strictSync = false;
			debug = false;
			timeout = 600000;
			fullArgs = null;
			ww = null;
			dirSep = Path.DirectorySeparatorChar;
			uploaded = 0;
			downloaded = 0;
			deleted = 0;
			failed = 0;
		}

		public void FalseStart( Arguments args )
		{
			// The DirectoryNotFoundException and PathTooLongException clauses must stay ahead of
			// IOException because both derive from it; each clause prints to the console, then
			// turns console echo off so that the log entry goes only to the log.
			try
			{				
				Start(args);				
			}
			catch (DirectoryNotFoundException x)
			{
				Console.WriteLine("\r\n\r\n*****\r\nDirectory not found exception. If you believe this in error, contact " +
					"support@vendor.example.\r\n");
				Console.WriteLine(x.ToString());
				LogManager.WriteToConsole = false;
				LogManager.WriteLog(LogLevel.High, LogMessageType.FatalError, "Directory Not Found EXCEPTION: " + x.ToString());
			}
			catch (PathTooLongException x)
			{
				Console.WriteLine("\r\n\r\n*****\r\nPath too long exception. If you believe this in error, contact " +
					"support@vendor.example.\r\n");
				Console.WriteLine(x.ToString());
				LogManager.WriteToConsole = false;
				LogManager.WriteLog(LogLevel.High, LogMessageType.FatalError, "Path too long EXCEPTION: " + x.ToString());
			}
			catch (IOException x)
			{
				Console.WriteLine("\r\n\r\n*****\r\nIO exception. If you believe this in error, contact " +
					"support@vendor.example.\r\n");
				Console.WriteLine(x.ToString());
				LogManager.WriteToConsole = false;
				LogManager.WriteLog(LogLevel.High, LogMessageType.FatalError, "IO EXCEPTION: " + x.ToString());
				// IO failures whose text contains "network" are not reported remotely, and no
				// report is possible before Start has created ww; the empty catch keeps a failed
				// report from replacing the original exception.
				if (!x.ToString().Contains("network") && ww != null)
				{
					try 
					{
						ww.ReportError("Unhandled CLI IO exception", version + "\r\n\r\n" + state + "\r\n\r\nARGS: " + fullArgs + "\r\n\r\n" + x.ToString());					
					}
					catch { }
				}
			}
			catch ( Exception x )
			{
				Console.WriteLine ("\r\n\r\n*****\r\nUnhandled CLI exception: for assistance, contact " +
					"support@vendor.example.\r\n");
				Console.WriteLine (x.ToString());
				LogManager.WriteToConsole = false;
				LogManager.WriteLog(LogLevel.High, LogMessageType.FatalError, "UNHANDLED EXCEPTION: " + x.ToString());
				// Any other exception is reported with the version, the last state and the masked
				// arguments, but only once the client exists.
				if (ww != null)
				{
					try 
					{
						ww.ReportError("Unhandled CLI exception", version + "\r\n\r\n" + state + "\r\n\r\nARGS: " + fullArgs + "\r\n\r\n" + x.ToString());					
					}
					catch { }
				}
			}
		}

		/// <summary>
		/// ParseArgs must run first because every later step reads the fields it sets; the sync
		/// flags are checked before plain download or upload, so "-sync -download" runs SyncDown
		/// and not Download.
		/// </summary>
		private void Start( Arguments args )
		{			
			state = "Parsing arguments";
			ParseArgs( args );
			LogInfo("Started", false);

			if (IsMono())
			{
				//Sets Mono's SSL policy to the standard check: the server's certificate must lead
				//to a trusted root and name the host.
				LicentiousSsl.ImplementNewPolicy();
			}

			// With both username and password, the client is built with credentials and a
			// generated parameter hash, and the global HTTP timeout is then taken from -to; a
			// failed connection ends the process.
			if ( username!=null && password!=null )
			{
				ww = new WasabiWrapper( toolcode,
					ParameterHash.Generate(
					"YOUR_PARAMETER_HASH_KEY",
					new string[] { username, password } ),
					username, password, subdomain, timeout, tld, "" );
				if ( !ww.Success )
					FailWith("Initial MeldaRix connection failed\nCODE " + ww.ErrorCode.ToUpper() + "\n" + ww.ErrorMessage);
				WasabiWrapper.HttpTimeoutMs = timeout;
			}
			else
			{
				// Without full credentials, the client is only configured for the subdomain and
				// tld, and ww.Authenticated decides below which actions may run.
				ww = new WasabiWrapper();
				ww.ConfigureWasabi(subdomain, tld);
				if ( !ww.Success )
					FailWith("Initial MeldaRix connection failed\nCODE " + ww.ErrorCode.ToUpper() + "\n" + ww.ErrorMessage);
			}

			// "sync", "smart" and "synch" are aliases; at least one of them selects a sync, and
			// its direction comes from the download or upload flags.
			if ( args["sync"] != null || args["smart"] != null || args["synch"] != null )
			{
				if ( !ww.Authenticated )
				{
					LogManager.WriteToConsole = true;
					LogManager.WriteLog(LogLevel.High, LogMessageType.Error, "Missing login (username/password) credentials or failed to authenticate.");
					PrintUsage(verbose);
					System.Environment.Exit(-1);
				}
				// -smart keeps a sync additive even when -strict is also present.
				if (args["smart"] == null && args["strict"]!=null)
					strictSync = true;
				// A sync always overwrites, so changed files replace their copies on the target
				// side no matter whether -overwrite was given.
				overwrite = true;
				if (args["download"]!=null || args["d"]!=null || args["dl"]!=null || args["down"]!=null )
				{
					Console.WriteLine("SYNC DOWN");
					if (verbose)
						Console.WriteLine("");
					SyncDown();
				}
				else if ( args["upload"]!=null || args["up"]!=null )
				{
					Console.WriteLine("SYNC UP");
					if (verbose)
						Console.WriteLine("");
					SyncUp();
				}
				else
					FailWith("ERROR: You must specify -download or -upload in addition to -sync to set the direction of the sync");
			}
			else if ( args["download"]!=null || args["d"]!=null || args["dl"]!=null || args["down"]!=null )
			{
				// A plain download needs a login here, while Upload runs its own checks because a
				// request-ID target is accepted without one.
				if ( !ww.Authenticated )
				{
					LogManager.WriteToConsole = true;
					LogManager.WriteLog(LogLevel.High, LogMessageType.Error, "Missing login (username/password) credentials or failed to authenticate.");
					PrintUsage(verbose);
					System.Environment.Exit(-1);
				}
				Console.WriteLine("DOWNLOAD");
				if (verbose)
					Console.WriteLine("");
				Download();
			}
			else if ( args["upload"]!=null || args["up"]!=null )
			{
				Console.WriteLine("UPLOAD");
				if (verbose)
					Console.WriteLine("");
				Upload();
			}
			else
				FailWith("ERROR: No action specified");

			if (verbose)
				Console.WriteLine("");
			// Console echo is forced back on so that the summary appears even in quiet mode and
			// after LogInfo calls have switched echo off.
			LogManager.WriteToConsole = true;
			LogManager.WriteLog(LogLevel.Normal, LogMessageType.Information,
				"==DONE== Uploaded: " + uploaded + " Downloaded: " + downloaded +
				" Deleted/Overwrote: " + deleted + "\r\n\tFailed to upload/access/delete/overwrite: " + failed);
		}

		/// <summary>
		/// Downloads each remote file that is missing locally or whose MD5 differs, then under
		/// strict mode deletes local entries the remote listing does not account for. One call
		/// fetches all tokens; each file owns a pair, a token followed by XML that StartPrep posts
		/// to start preparing that file, and the loop starts preparing the next file before it
		/// downloads the current one.
		/// </summary>
		private void SyncDown()
		{
			string methodR = "SyncDown(): ";
			state = methodR + "Updating hashes";
			List<string> downloadIds = new List<string>();
			List<string> localFiles = new List<string>();

			// Starts out empty, so both loops below do nothing when there is nothing to download.
			string[] tokens = new string[] { };
			if (verbose)
			{
				Console.Write("Building lists.");
				LogInfo("Getting Remote file list", false);
			}
			GetToDownSync(ref downloadIds, ref localFiles);

			if (verbose)
				LogInfo("Got remote file list", false);
			state = methodR + "Getting multiple download tokens";
			LogInfo(state, false);

			if (downloadIds.Count > 0)
			{
				tokens = ww.GetDownloadTokensMultipleFiles(downloadIds.ToArray());
				if (!ww.Success)
					FailWith("Failed to get download tokens\nCODE "+ww.ErrorCode+"\n"+ww.ErrorMessage);
				if (verbose)
				{
					Console.WriteLine("Done. Starting downloads:" + "\n");
					LogInfo("Got tokens", false);
				}
			}
			else
				if (verbose)
					Console.WriteLine("Done. Nothing to download." + "\n");

			// With three IDs there are six tokens: pair 0 is prepared here, then i=0 prepares pair
			// 2 and downloads ID 0, i=2 prepares pair 4 and downloads ID 1, and i=4 has nothing
			// left to prepare and downloads ID 2.
			if (tokens.Length >= 2)
			{
				state = methodR + "Prepping " + downloadIds[0];
				if (verbose)
					LogInfo(state, false);
				StartPrep(tokens[0], tokens[1]);
			}
			for (int i = 0; i < tokens.Length - 1; i+=2)
			{
				if ((i + 2) < tokens.Length)
				{
					state = methodR + "Prepping " + downloadIds[(i + 2) / 2];
					if (verbose)
						LogInfo(state, false);
					StartPrep(tokens[i + 2], tokens[i + 3]);
				}
				// downloadIds and the front of localFiles line up by index, because GetToDownSync
				// appends to both together and adds the kept paths only after them; i/2 converts a
				// token index into that shared index.
				string sfId = downloadIds[i / 2];
				state = methodR + "Downloading " + sfId + " to " + localFiles[i / 2];
				if (verbose)
					LogInfo(state, false);
				FileInfo target = new FileInfo(localFiles[i / 2]);
				if (!target.Directory.Exists)
					target.Directory.Create();
				// Passes a ready URL built from the storage center URL and the token, so
				// DownloadSingleFile does not request one itself.
				DownloadSingleFile(target, sfId, ww.LI.StorageCenterUrl + "download.ashx?dt=" + tokens[i]);
			}
			if (strictSync)
			{
				state = methodR + "Cleaning up local files";
				if (verbose)
					LogInfo(state, false);
				// The local root is added to the keep list so that DeleteLocalFiles never removes
				// it; that list already holds every downloaded, unchanged or in-use file and every
				// created folder.
				localFiles.Add(new DirectoryInfo(localPath).FullName);
				localFiles.Sort();
				DeleteLocalFiles(localFiles, new DirectoryInfo(localPath));
			}
		}

		/// <summary>
		/// Lists the remote entries under sfPath and sorts them into files to download, whose IDs
		/// and local paths go into downloadIds and files in matching order, and paths to keep,
		/// which are appended to files at the end. Remote entries that would resolve outside the
		/// local root are counted as failed and skipped. The run ends if the local path is missing
		/// or the listing fails.
		/// </summary>
		private void GetToDownSync(ref List<string> downloadIds, ref List<string> files)
		{
			string methodR = "GetToDownSync(list, list): ";
			state = methodR + "Building directory info from local & remote paths";
			if (verbose)
				LogInfo(state, false);
			DirectoryInfo localDir = new DirectoryInfo(localPath.TrimEnd(new char[] { '\\', '/' }));
			if (!localDir.Exists)
				FailWith("Invalid local path.");
			DirectoryEntry[] childEntries = ww.GetDirectoryEx(sfPath, recurse, false);
			if (!ww.Success)
				FailWith("Failed to get directory info for \"" + sfPath + "\"\nCODE " + ww.ErrorCode.ToUpper() + "\n" + ww.ErrorMessage);
			else if (verbose) 
				LogInfo("Got SFChildren", false);

			if (verbose)
				Console.Write(".");

			List<string> goodFiles = new List<string>();
			if (verbose) LogInfo("Checking local files against SF", false);
			foreach (DirectoryEntry child in childEntries)
			{
				if (child.Type.ToLower() == "file")
				{
					state = methodR + "Checking " + child.Name + "(" + child.ID + ") against local files & adding if needed";
					// The local path is the trimmed root plus RelPath with its separators
					// normalised; on Windows, with root C:\data, RelPath "/docs/" and FileName
					// "a.txt", the result is C:\data\docs\a.txt.
					string d = localDir.FullName.TrimEnd(new char[] { '/', '\\' }) + child.RelPath.Replace('/', dirSep).Replace('\\', dirSep);
					FileInfo f = new FileInfo(d + child.FileName);
					// Rejects entries whose RelPath or FileName, once resolved, would land outside
					// the local root, for example through ".." segments.
					if (!IsUnderDirectory(localDir, f.FullName))
					{
						failed++;
						Console.WriteLine("\nSkipping " + child.Name + " - its path lies outside " + localDir.FullName + ".");
						continue;
					}
					if (f.Exists)
					{
						bool ssOpen = false;
						try
						{
							// Opening and closing the file tests whether another process holds it;
							// a held file counts as failed but is kept, so strict cleanup leaves
							// it alone.
							f.OpenRead().Close();
						}
						catch
						{
							failed++;
							Console.WriteLine("\nError checking file " + f.Name + " - in use by another process.");
							ssOpen = true;
							goodFiles.Add(f.FullName);
						}
						if (!ssOpen)
						{
							// A file is downloaded again only when its local MD5 string differs
							// from the remote Hash; a matching file is kept as it is.
							if (MD5.GetStringFromFile(f.FullName) != child.Hash)
							{
								downloadIds.Add(child.ID);
								files.Add(f.FullName);
							}
							else
								goodFiles.Add(f.FullName);
						}
					}
					else
					{
						downloadIds.Add(child.ID);
						files.Add(f.FullName);
					}
				}
				else if (child.Type.ToLower() == "folder" && child.RelPath != "")
				{
					// Folder entries with an empty RelPath are passed over; any other folder is
					// created locally if absent and kept, so an empty remote folder survives
					// strict cleanup.
					string f = localDir.FullName.TrimEnd(new char[] { '/', '\\' }) + child.RelPath.Replace('/', dirSep).Replace('\\', dirSep) + child.Name;
					if (!IsUnderDirectory(localDir, f))
					{
						failed++;
						Console.WriteLine("\nSkipping folder " + child.Name + " - its path lies outside " + localDir.FullName + ".");
						continue;
					}
					if (!Directory.Exists(f))
						Directory.CreateDirectory(f);
					goodFiles.Add(f);
				}
			}
			if (verbose)
			{
				Console.Write(". ");
				LogInfo("Done comparing", false);
			}
			// Kept paths are appended only after the download entries so that index i in
			// downloadIds still matches index i in files.
			files.AddRange(goodFiles);
		}

		/// <summary>
		/// Deletes the files directly in dir whose full path is not in exceptions, recursing into
		/// subfolders only with -deep, then removes dir itself once it is empty and not listed. A
		/// file that cannot be deleted is logged and counted as failed, and the pass carries on.
		/// </summary>
		private void DeleteLocalFiles(List<string> exceptions, DirectoryInfo dir)
		{
			string methodR = "DeleteLocalFiles(list, " + dir.FullName + "):\r\n";
			state = methodR + "Entering";
			foreach (FileInfo file in dir.GetFiles())
			{
				if (!exceptions.Contains(file.FullName))
				{
					if (verbose) Console.WriteLine("Deleting local file not in MeldaRix: " + file.FullName);
					state = methodR + "Deleting " + file.FullName;
					if (verbose)
						LogInfo("Deleting " + file.FullName, false);
					try
					{
						file.Delete();
						deleted++;
					}
					catch
					{
						LogManager.WriteToConsole = true;
						LogManager.WriteLog(LogLevel.Normal, LogMessageType.Error, "Failed to delete " + file.Name + ", is in use by another process");
						failed++;
					}
				}
			}
			// Subfolders are cleaned before the emptiness check so that a parent emptied by its
			// children's cleanup can be removed in the same pass.
			if (recurse)
				foreach (DirectoryInfo subDir in dir.GetDirectories())
					DeleteLocalFiles(exceptions, subDir);
			dir = new DirectoryInfo(dir.FullName);
			// Without -deep, subfolders are never visited, so a directory that has any subfolder
			// is never removed; dir.Delete is not recursive.
			if (dir.GetFiles().Length == 0 && dir.GetDirectories().Length == 0 && !exceptions.Contains(dir.FullName))
			{
				if (verbose) Console.WriteLine("Deleting directory not in MeldaRix: " + dir.FullName);
				state = methodR + "Deleting " + dir.FullName;
				if (verbose)
					LogInfo(state, false);
				dir.Delete();
			}

		}

		/// <summary>
		/// Compares local files with the remote listing and uploads the ones that are new or whose
		/// MD5 differs, grouped by remote parent folder ID, creating remote folders for local
		/// directories that lack one. Under strict mode it then deletes remote files that are
		/// missing locally, and remote folders whose local directory is gone. The try block lets
		/// the debug trace record any exception and be closed when the method returns or throws.
		/// </summary>
		private void SyncUp()
		{
			string methodR = "SyncUp(): ";
			state = methodR + "Gathering local file data";
			if (verbose)
				LogInfo(state, false);
			DirectoryInfo localDir = new DirectoryInfo(localPath.TrimEnd(new char[] { '\\', '/' }));
			if (!localDir.Exists)
				FailWith("Invalid local path.");
			StreamWriter w = null;
			if(debug)
				w = new StreamWriter(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\sfclidebug.log", false);
			try
			{
				state = methodR + "Getting recursive & hashed SF children";
				if (verbose)
					LogInfo(state, false);
				List<DirectoryEntry> sfEntries = new List<DirectoryEntry>(ww.GetDirectoryEx(sfPath, recurse, false));
				if (!ww.Success)
					FailWith("Failed to get directory info for \"" + sfPath + "\"\nCODE " + ww.ErrorCode.ToUpper() + "\n" + ww.ErrorMessage);
				if (verbose) {
					Console.Write("Building lists");
					LogInfo("Got SF Children", false);
				}
				
				state = methodR + "Building local lists";
				if (verbose)
					LogInfo(state, false);
				List<DirectoryInfo> dirs = new List<DirectoryInfo>();
				dirs.Add(localDir);
				if (recurse)
					GetAllDirectories(ref dirs, localDir);
				if (verbose)
					Console.Write(".");

				List<string> filesToDelete = new List<string>();
				List<string> foldersToDelete = new List<string>();
				Dictionary<string, string> pIDsToEncParams = new Dictionary<string, string>();
				List<string> okayFiles = new List<string>();
				Dictionary<string, string> existingDirsTopIDs = new Dictionary<string, string>();
				if(sfEntries.Count>0)
				{
					// The first listed entry's ID is taken as the remote ID of the local root;
					// existingDirsTopIDs maps local directory paths to remote folder IDs, and
					// every other entry comes from file ParentIDs or from newly created folders.
					existingDirsTopIDs.Add(localDir.FullName, sfEntries[0].ID);
					if(debug)
						w.WriteLine("dictadd existingDirsTopIDs key " + localDir.FullName);
				}
				Dictionary<string, List<string>> toUpload = new Dictionary<string,List<string>>();
				foreach (DirectoryEntry sfEntry in sfEntries)
				{
					if (sfEntry.Type.ToLower() == "file")
					{
						FileInfo checkFile = new FileInfo(localDir.FullName.TrimEnd(new char[] { '/', '\\' }) + sfEntry.RelPath.Replace('/', dirSep).Replace('\\', dirSep) + sfEntry.FileName);
						if (!IsUnderDirectory(localDir, checkFile.FullName))
						{
							failed++;
							Console.WriteLine("\nSkipping " + sfEntry.Name + " - its path lies outside " + localDir.FullName + ".");
							continue;
						}
						state = methodR + "Checking " + checkFile.FullName + " against MeldaRix & adding to lists if needed";
						if (checkFile.Exists)
						{
							// A local directory that holds a known remote file takes that file's
							// ParentID, so the directory pass below never creates a folder for it.
							if (!existingDirsTopIDs.ContainsKey(checkFile.Directory.FullName))
							{
								if (debug)
									w.WriteLine("dictadd existingDirsTopIDs key " + checkFile.Directory.FullName);
								existingDirsTopIDs.Add(checkFile.Directory.FullName, sfEntry.ParentID);
							}
							bool ssOpen = false;
							try
							{
								checkFile.OpenRead().Close();
							}
							catch
							{
								failed++;
								Console.WriteLine("\nError checking file " + checkFile.Name + " - in use by another process.");
								ssOpen = true;
								okayFiles.Add(checkFile.FullName);
							}
							if (!ssOpen)
							{
								if (MD5.GetStringFromFile(checkFile.FullName) != sfEntry.Hash)
								{
									if (debug)
										w.WriteLine("hashcmp " + checkFile.FullName + " NO MATCH '" + sfEntry.Hash + "': " + sfEntry.InternalFilePath);
									// toUpload groups changed files by remote parent ID so that
									// each group shares one batch ID, and the encoded parameters
									// are fetched once per parent and cached in pIDsToEncParams.
									if (!toUpload.ContainsKey(sfEntry.ParentID))
									{
										if (debug)
											w.WriteLine("dictadd toupload key " + sfEntry.ParentID);
										toUpload.Add(sfEntry.ParentID, new List<string>(new string[] { checkFile.FullName }));
									}
									else
										toUpload[sfEntry.ParentID].Add(checkFile.FullName);
									if (!pIDsToEncParams.ContainsKey(sfEntry.ParentID))
									{
										if (debug)
											w.WriteLine("dictadd pIDsToEncparams key " + sfEntry.ParentID);
										pIDsToEncParams.Add(sfEntry.ParentID, ww.GetUploadEncParams(sfEntry.ParentID));
										if (!ww.Success)
										{
											Console.WriteLine("Failed to get encoded parameters for " + sfEntry.ParentID + "\nCODE " + ww.ErrorCode + "\n" + ww.ErrorMessage);
											System.Environment.Exit(-1);
										}
									}
								}
								else
									okayFiles.Add(checkFile.FullName);
							}
						}
						else if (strictSync)
						{
							// A missing file whose local directory still exists is queued for
							// deletion by ID; when the whole directory is gone, its remote parent
							// folder is queued once instead.
							if (checkFile.Directory.Exists)
								filesToDelete.Add(sfEntry.ID);
							else if (!foldersToDelete.Contains(sfEntry.ParentID))
								foldersToDelete.Add(sfEntry.ParentID);
						}
					}
				}
				okayFiles.Sort();

				if (verbose)
					Console.Write(".");
				//do dirs
				foreach (DirectoryInfo dir in dirs)
				{
					// dirs puts every parent before its children, because GetAllDirectories adds a
					// directory's children before it descends, so dir.Parent is already mapped
					// whenever a missing folder has to be created under it.
					state = methodR + "Checking " + dir.FullName + " against MeldaRix & creating if needed";
					if (!existingDirsTopIDs.ContainsKey(dir.FullName))
					{
						if (debug)
							w.WriteLine("dictacc existingDirsTopIDs key " + dir.Parent.FullName);
						existingDirsTopIDs.Add(dir.FullName, ww.CreateFolderIfNecessary(existingDirsTopIDs[dir.Parent.FullName], dir.Name));
						if (debug)
							w.WriteLine("dictadd existingDirsTopIDs key " + dir.FullName);
						if (!ww.Success)
							FailWith("Failed to find or create necessary folder: " + existingDirsTopIDs[dir.Parent.FullName] + "/" + dir.Name + "\nCODE " + ww.ErrorCode + "\n" + ww.ErrorMessage);
					}
					FileInfo[] files = dir.GetFiles();
					foreach (FileInfo file in files)
					{
						state = methodR + "Checking " + file.FullName + " against lists, adding if needed";
						// A file is queued only if the hash pass neither found it unchanged nor
						// queued it already; this picks up local files with no remote counterpart.
						bool needToAdd = !okayFiles.Contains(file.FullName);
						if(needToAdd && toUpload.ContainsKey(existingDirsTopIDs[dir.FullName]))
							needToAdd = !toUpload[existingDirsTopIDs[dir.FullName]].Contains(file.FullName);
						if (needToAdd)
						{
							if (!toUpload.ContainsKey(existingDirsTopIDs[dir.FullName]))
							{
								if (debug)
									w.WriteLine("dictadd toupload key " + existingDirsTopIDs[dir.FullName]);
								toUpload.Add(existingDirsTopIDs[dir.FullName], new List<string>(new string[] { file.FullName }));
							}
							else
								toUpload[existingDirsTopIDs[dir.FullName]].Add(file.FullName);
							string pid = existingDirsTopIDs[dir.FullName];
							if (!pIDsToEncParams.ContainsKey(pid))
							{
								if (debug)
									w.WriteLine("dictadd pIDsToEncparams key " + pid);
								pIDsToEncParams.Add(pid, ww.GetUploadEncParams(pid));
								if (!ww.Success)
								{
									Console.WriteLine("Failed to get encoded parameters for " + pid + "\nCODE " + ww.ErrorCode + "\n" + ww.ErrorMessage);
									System.Environment.Exit(-1);
								}
							}
						}						
					}
				}

				if ( toUpload.Count>0 && verbose)
					Console.WriteLine(". Done. Starting uploads:");
				else if ( verbose )
				{
					Console.WriteLine(". Done. Nothing to upload.");
					LogInfo("Done building lists", false);
				}
				foreach ( string parentID in toUpload.Keys )
				{
					// Every parent group gets its own batch ID: the first 10 characters of a new
					// GUID in "n" format (32 hex digits, no hyphens). A group is flagged as a
					// batch when it holds more than one file, and its final file is flagged as
					// last.
					Guid g = Guid.NewGuid();
					string batchID = g.ToString( "n" ).Substring( 0, 10 );
					if(debug)
						w.WriteLine("dictacc toupload/pidtoenc keys " + parentID);
					for ( int i=0; i<toUpload[parentID].Count; i++ )
					{
						state = methodR + "Sending " + toUpload[parentID][i] + " to " + parentID;
						if (verbose)
							LogInfo(state, false);
						string result = SendFile(toUpload[parentID][i], parentID, batchID, pIDsToEncParams[parentID], (toUpload[parentID].Count > 1), i == toUpload[parentID].Count - 1, overwrite);
						// A result that starts with "ERROR" in any case counts as a failure; any
						// other result is taken as sent.
						if (result.ToUpper().StartsWith("ERROR"))
						{
							Console.WriteLine("ERROR SENDING FILE: " + result);
							LogManager.WriteLog(LogLevel.High, LogMessageType.Error, "ERROR SENDING FILE: " + result);
							failed++;
						}
					}
				}

				if (strictSync)
				{
					if (foldersToDelete.Count > 0 || filesToDelete.Count > 0)
					{
						if (verbose)
							Console.Write("Deleting files & folders not present locally from MeldaRix... ");
						if (filesToDelete.Count > 0)
						{
							foreach (string id in filesToDelete)
							{
								state = methodR + "Deleting " + id + " from SF";
								if (verbose)
									LogInfo(state, false);
								// A failed remote file deletion is printed but not added to
								// failed.
								ww.DeleteFile(id);
								if (!ww.Success)
								{
									Console.WriteLine("Failed to delete \"" + id + "\"\nCODE " + ww.ErrorCode.ToUpper() + "\n" + ww.ErrorMessage);
								}
								else
									deleted++;
							}
						}
						// Folders are deleted from the last one queued back to the first, and
						// these deletions are not added to deleted.
						for (int i = foldersToDelete.Count - 1; i > -1; i--)
						{
							state = methodR + "Deleting " + foldersToDelete[i] + " from SF";
							if (verbose)
								LogInfo(state, false);
							ww.DeleteFolder(foldersToDelete[i], false);
							if (!ww.Success)
							{
								Console.WriteLine("Failed to delete folder " + foldersToDelete[i] + " from MeldaRix\nCODE " + ww.ErrorCode.ToUpper() + "\n" + ww.ErrorMessage);
							}
							
						}
						if (verbose)
						{
							Console.WriteLine("Done.");
						}
					}
				}
			}
			catch ( Exception ex )
			{
				// Any exception goes to the debug trace and is then rethrown unchanged to
				// FalseStart.
				if(debug)
					w.WriteLine("ERROR: "+ex.ToString());
				throw;
			}
			finally
			{
				if(debug)
					w.Close();		
			}
		}

		/// <summary>
		/// Resolves sfPath through GetItemInfo and downloads either one file or a whole folder,
		/// depending on the entry type; an entry of any type other than file, folder, account or
		/// file box is silently skipped.
		/// </summary>
		private void Download()
		{
			string methodR = "Download(): ";
			state = methodR + "Getting item info for " + sfPath;
			if (verbose)
				LogInfo(state, false);
			DirectoryEntry sfDir = ww.GetItemInfo(sfPath);
			// The null check comes before the Success check so that a missing entry ends the run
			// before Type is read.
			if (sfDir == null)
				FailWith("Null DE: "+ww.ErrorCode.ToUpper()+"\n"+ww.ErrorMessage);
			if (!ww.Success)
				FailWith("Failed to get info for " + sfPath + "\nCODE" + ww.ErrorCode.ToUpper() + "\n" + ww.ErrorMessage);
			if (sfDir.Type.ToLower() == "file")
			{
				state = methodR + "Checking local file path: " + localPath;
				DirectoryInfo localDir = new DirectoryInfo(localPath);
				FileInfo localFile;
				// If localPath is an existing directory, the file keeps its remote name inside it;
				// otherwise localPath is taken as the target file path itself, for example
				// C:\out\report.pdf.
				if ( localDir.Exists )
				{
					string localIntended = localDir.FullName.TrimEnd(new char[]{'/','\\'}) + dirSep +sfDir.FileName;
					localFile = new FileInfo(localIntended);
					if (!IsUnderDirectory(localDir, localFile.FullName))
						FailWith("File name \"" + sfDir.FileName + "\" does not resolve to a path inside " + localDir.FullName);
				}
				else
					localFile = new FileInfo(localPath);
				state = methodR + "Starting DownloadSingleFile function with localpath " +
					localFile.FullName + " and sfpath " + sfDir.ID;
				DownloadSingleFile(localFile, sfDir.ID, null);
			}
			else if (sfDir.Type.ToLower() == "folder" || sfDir.Type.ToLower() == "account" || sfDir.Type.ToLower() == "file box" )
			{
				state = methodR + "Starting DownloadDirectory function with localpath " + localPath + " and sfpath " + sfDir.ID;
				DownloadDirectory(sfDir);
			}
		}

		/// <summary>
		/// Returns true when the file was downloaded, or was left alone because it exists and
		/// overwrite is off. Returns false when the existing file cannot be deleted, the parent
		/// directory is missing, or the retries run out. A null or empty url makes it ask the
		/// client for one, and a failure to get that URL ends the process.
		/// </summary>
		private bool DownloadSingleFile(FileInfo file, string sfID, string url)
		{
			string methodR = "DownloadSingleFile(" + file.FullName + ", " + sfID + ", " + url + "):\r\n";
			state = methodR + "Checking file existence";
			if ( file.Exists )
			{
				// The existing file is deleted first so that GetToDisk writes a fresh one; a file
				// held by another process makes this download fail instead.
				if ( overwrite )
				{
					if (verbose)
						Console.WriteLine("Overwriting existing local file " + file.Name);
					state = methodR + "Deleting file ahead of overwriting";
					if (verbose)
						LogInfo(state, false);
					try
					{
						file.Delete();
						deleted++;
					}
					catch
					{
						LogManager.WriteToConsole = true;
						LogManager.WriteLog(LogLevel.Normal, LogMessageType.Error, "Failed to overwrite " + file.Name + ", is in use by another process");
						failed++;
						return false;
					}
				}
				else
				{
					Console.WriteLine("Local file " + file.Name + " already exists, not downloading");
					if (verbose)
						LogInfo("Local file " + file.Name + " already exists, not downloading", false);
					return true;
				}
			}
			state = methodR + "Checking local path validity";
			if ( file.Directory.Exists )
			{
				if ( string.IsNullOrEmpty(url) )
				{
					state = methodR + "Getting URL";
					url = ww.GetDownloadUrlSingleFile3(sfID);
					if (!ww.Success)
					{
						Console.WriteLine("Failed to get download URL for " + sfID + "\nCODE " + ww.ErrorCode.ToUpper() + "\n" + ww.ErrorMessage);
						System.Environment.Exit(-1);
					}
				}
				state = methodR + "Entering HTTP.GetToDisk with url=" + url + ", file=" + file.FullName;
				uint retriesNeeded;
				if (verbose)
				{
					Console.WriteLine("Downloading to " + file.FullName);
					lastPrinted = 0;
					Console.Write("0%[                    ]100%");
					// Only verbose runs pass StatusPrinter, so quiet downloads draw no bar.
					retriesNeeded = Http.GetToDisk(url, file.FullName, timeout, new Http.StatusHandler(StatusPrinter));
				}
				else
					retriesNeeded = Http.GetToDisk(url, file.FullName, timeout, null);
				// GetToDisk returns the number of retries it needed: 1 to 3 still counts as a
				// download, so a return of 2 prints "2/3 retries", while 4 or more counts as a
				// failure.
				if (retriesNeeded > 0 && retriesNeeded < 4 && verbose)
					Console.WriteLine(retriesNeeded + "/3 retries");
				else if (retriesNeeded >= 4)
				{
					LogManager.WriteToConsole = true;
					LogManager.WriteLog(LogLevel.Normal, LogMessageType.Error, "Failed to download " + file.FullName + " after 3 retries");
					failed++;
					return false;
				}
				downloaded++;

				if ( deleteAfter )
				{
					state = methodR + "Deleting after (-move specified)";
					if (verbose)
						LogInfo(state, false);
					if (verbose)
						Console.Write("\nDeleting " + file.Name + " from MeldaRix (-move specified)... ");
					// Under -move the remote file is deleted only after a successful download; if
					// that deletion fails, the failure is logged and the method still returns
					// true.
					if ( ww.DeleteFile( sfID ) )
					{
						if (verbose)
							Console.WriteLine("Done.\n");
						deleted++;
					}
					else
					{
						if (verbose)
							Console.WriteLine("Failed.\n");
						LogInfo("Failed to delete", false);
					}
				}
				else if (verbose)
					Console.WriteLine("\n");

				return true;
			}
			else
				Console.WriteLine("ERROR: local path invalid/nonexistant");
			return false;
		}

		/// <summary>
		/// Lists the remote folder, recursively with -deep, creates the local folders, queues the
		/// files and downloads them one at a time, fetching the next file's URL before it downloads
		/// the current one. A skipped or failed file sets fail, and fail stops -move from deleting
		/// the remote folder at the end.
		/// </summary>
		private void DownloadDirectory(DirectoryEntry topDirInfo)
		{
			string methodR = "DownloadDirectory(" + topDirInfo.ID + "):\r\n";
			state = methodR + "Checking localPath & sfPath";
			if (verbose)
				LogInfo(state, false);
			DirectoryInfo local = new DirectoryInfo(localPath);
			if ( !local.Exists )
				FailWith("Specified local path does not exist or is not a directory");
			DirectoryEntry[] root = ww.GetDirectory(topDirInfo.ID, recurse, false);
			if (!ww.Success)
				FailWith("Failed to get directory info for \"" + topDirInfo.Name + "\"\nCODE " + ww.ErrorCode.ToUpper() + "\n" + ww.ErrorMessage);
			state = methodR + "Making subdirectory if necessary";
			// -createroot adds a local subfolder named after the first listed entry, and all later
			// paths are built under that subfolder.
			if ( root.Length>0 && copyRoot )
				local = local.CreateSubdirectory( root[0].Name );
			if (verbose)
				Console.WriteLine("Downloading MeldaRix folder \"" + topDirInfo.Name + "\" to " + localPath);
			List<string> ids = new List<string>();
			Dictionary<string, DirectoryEntry> sfIDtoInfo = new Dictionary<string, DirectoryEntry>();
			bool fail = false;
			foreach ( DirectoryEntry child in root )
			{
				if ( child.Type.ToLower()=="file" )
				{
					state = methodR + "Examining " + child.ID + " (" +child.Name + ")";
					// Without overwrite, an existing local file is dropped from the queue and fail
					// is set, so the remote folder survives -move.
					if ( !overwrite )
					{
						FileInfo loc = new FileInfo(local.FullName.TrimEnd(new char[]{'\\','/'}) + child.RelPath.Replace('/',dirSep).Replace('\\',dirSep) + child.FileName);
						if ( loc.Exists )
						{
							if (verbose)
								Console.WriteLine("File " + loc.FullName + " already exists, removing from download queue");
							fail = true;
						}
						else
						{
							ids.Add( child.ID );
							sfIDtoInfo.Add( child.ID, child );
						}
					}
					else
					{
						ids.Add( child.ID );
						sfIDtoInfo.Add( child.ID, child );
					}
				}
				else if ( child.Type.ToLower()=="folder" && child.RelPath!="" && recurse )
				{
					// Remote subfolders are created locally only with -deep, after the same
					// containment check that files get.
					string path = local.FullName.TrimEnd(new char[]{'/','\\'}) + child.RelPath.Replace('/',dirSep).Replace('\\',dirSep) + child.Name;
					if ( !IsUnderDirectory( local, path ) )
					{
						failed++;
						Console.WriteLine("Skipping folder " + child.Name + " - its path lies outside " + local.FullName);
						continue;
					}
					if ( !Directory.Exists( path ) )
						Directory.CreateDirectory( path );
				}
			}
			string nextUrl = "";
			string newUrl;
			try
			{
				// With an empty queue, ids[0] throws, the catch leaves newUrl empty and the loop
				// does not run; an empty URL later makes DownloadSingleFile fetch its own.
				newUrl = ww.GetDownloadUrlSingleFile3( ids[0] );
				if (!ww.Success)
					newUrl = "";
			}
			catch
			{
				newUrl = "";
			}
			for ( int i=0; i<ids.Count; i++ )
			{
				// Fetches the URL for the following file before the current download starts; a
				// failure leaves nextUrl empty, which defers the fetch to DownloadSingleFile.
				if ( (i+1)<ids.Count )
				{
					try
					{
						nextUrl = ww.GetDownloadUrlSingleFile3( ids[i+1] );
						if (!ww.Success)
							nextUrl = "";
					}
					catch
					{
						nextUrl = "";
					}
				}
				string sfId = ids[i];
				DirectoryEntry child = sfIDtoInfo[ sfId ];
				FileInfo loc = new FileInfo(local.FullName.TrimEnd(new char[]{'\\','/'}) + child.RelPath.Replace('/',dirSep).Replace('\\',dirSep) + child.FileName);
				if ( !IsUnderDirectory( local, loc.FullName ) )
				{
					Console.WriteLine("Skipping " + child.Name + " - its path lies outside " + local.FullName);
					failed++;
					fail = true;
					// newUrl moves on to the prefetched URL even for a skipped file, so the URLs
					// stay in step with the indexes.
					newUrl = nextUrl;
					continue;
				}
				state = methodR + "Starting download of " + child.ID + " to " + loc.FullName;
				if (verbose)
					LogInfo(state, false);
				if ( !loc.Directory.Exists )
					loc.Directory.Create();
				if ( !DownloadSingleFile(loc, sfId, newUrl) )
					fail = true;
				newUrl = nextUrl;
			}
			state = methodR + "Deleting folder " + topDirInfo.ID + " from SF if necessary";
			if (verbose)
				LogInfo(state, false);
			//delete root
			if ( fail && deleteAfter )
				Console.WriteLine("Not deleting folder since not all items were successfully downloaded");
			else if ( deleteAfter && !keepFolders)
			{
				// The second argument is true only without -deep; in that case a failed deletion
				// is put down to subfolders this run did not touch.
				ww.DeleteFolder( topDirInfo.ID, !recurse );
				if (!ww.Success)
					if (recurse)
						Console.WriteLine("Failed to delete folder \"" + topDirInfo.Name + "\" from MeldaRix\nCODE " + ww.ErrorCode.ToUpper() + "\n" + ww.ErrorMessage);
					else
						Console.WriteLine("Failed to delete folder \"" + topDirInfo.Name + "\" from MeldaRix - likely has subfolders not affected by this operation.");
			}
		}

		/// <summary>
		/// Resolves sfPath to a remote ID and then uploads a single file, a directory, or the files
		/// that match a wildcard pattern. An existing directory is uploaded recursively with -deep;
		/// without -deep, "*.*" is appended to localPath and the pattern route is taken.
		/// </summary>
		private void Upload()
		{
			string methodR = "Upload(): ";
			state = methodR + "Entering";
			//meldarix requests were having the 'r-' prefix removed when given by the user
			//so we check for a regex match and assume it's a request, because it would be
			//very unlikely that a user had actually named a folder/file 'r-abcdef1234567890'
			if (sfPath.Length>3 && ( IsMeldaRixRequestId(sfPath) || IsMeldaRixRequestId(sfPath.Substring(2)) ))
			{
				state = methodR + "Decided " + sfPath + " was requestid";
				if (verbose)
					LogInfo(state, false);
				if ( sfPath.StartsWith("r-") )
					sfPath = sfPath.Substring( 2 );
				recurse = false;//folder recursion doesn't work with request IDs
				copyRoot = false;
			}
			else if ( !IsGuid(sfPath) )
			{
				state = methodR + sfPath + " is not guid, trying to resolve";
				if (verbose)
					LogInfo(state, false);
				// A target that is neither a request ID nor accepted by IsGuid is treated as a
				// path and turned into an ID through GetItemInfo, which needs a login.
				if ( !ww.Authenticated )
				{
					Console.WriteLine("Missing login (username/password) credentials");
					PrintUsage(verbose);
					System.Environment.Exit(-1);
				}
				else
				{
					DirectoryEntry info = ww.GetItemInfo( sfPath );
					if ( !ww.Success )
					{
						Console.WriteLine("Failed to get info for \"" + sfPath + "\"\nCODE" + ww.ErrorCode.ToUpper() + "\n" + ww.ErrorMessage);
						System.Environment.Exit(-1);
					}
					sfPath = info.ID;
				}
			}
			else if( !ww.Authenticated )
			{
				// A target accepted by IsGuid also needs a login.
				LogManager.WriteToConsole = true;
				LogManager.WriteLog(LogLevel.High, LogMessageType.Error, "Missing login (username/password) credentials or failed to auth");
				PrintUsage(verbose);
				System.Environment.Exit(-1);
			}
			//it IS a guid so we have what we need to go straight to ss
			if ( localPath.LastIndexOf('*')==-1 )
			{
				state = methodR + "Creating Info Objects from " + localPath;
				if (verbose)
					LogInfo(state, false);
				DirectoryInfo localDir = new DirectoryInfo( localPath );
				// Both objects are built from the same path, and the file case is tested first.
				FileInfo localFile = new FileInfo( localPath );
				//local is a file - easy enough...
				if ( localFile.Exists )
				{
					state = methodR + "Getting data to upload " + localFile.FullName;
					string encParams;
					string authID;
					// Without a login, the anonymous variant fetches the upload parameters.
					if ( ww.Authenticated )
						encParams = ww.GetUploadEncParams( sfPath );
					else
						encParams = ww.GetUploadEncParamsAnon( sfPath, out authID );
					if ( !ww.Success )
					{
						Console.WriteLine("Failed to get encoded parameters for \"" + sfPath + "\"\nCODE "+ww.ErrorCode+"\n"+ww.ErrorMessage);
						System.Environment.Exit(-1);
					}
					state = methodR + "Uploading " + localFile.FullName;
					if (verbose)
						LogInfo(state, false);
					Guid g = Guid.NewGuid();
					string batchID = g.ToString( "n" ).Substring( 0, 10 );
					// A single file is sent with the batch flag false and the last-file flag true.
					string result = SendFile(localFile.FullName, sfPath, batchID, encParams, false, true, overwrite);
					if (result.ToUpper().StartsWith("ERROR"))
					{
						Console.WriteLine("ERROR SENDING FILE: " + result);
						LogManager.WriteLog(LogLevel.High, LogMessageType.Error, "ERROR SENDING FILE: " + result);
						failed++;
					}
				}
				//local is a directory so it gets tricky
				else if ( localDir.Exists )
				{
					//if recurse we have an unknown and possibly large amount of files
					state = methodR + "Entering UploadEntireDirectory or UploadPattern";
					if ( recurse )
						UploadEntireDirectory( localDir );
					else
					{
						// On Windows, C:\data becomes C:\data\*.* here.
						if ( !localPath.EndsWith( dirSep.ToString() ) )
							localPath += dirSep;
						localPath += "*.*";
						UploadPattern();
					}
				}
				else
					Console.WriteLine("ERROR: could not open local path");
			}
			else
			{
				state = methodR + "localPath is pattern, entering UploadPattern";
				UploadPattern();
			}
		}

		/// <summary>
		/// Uploads every file under topDir. It first maps each local directory to a remote folder
		/// ID, creating folders as needed, then sends each directory's files as one batch with
		/// parameters fetched once per directory. With -move and without -keepfolders, the whole
		/// local tree is deleted afterwards, but only if the run's failed counter is still zero.
		/// </summary>
		private void UploadEntireDirectory(DirectoryInfo topDir)
		{
			string methodR = "UploadEntireDirectory(" + topDir.FullName + "):\r\n";
			state = methodR + "Getting subdirectories";
			if (verbose)
				LogInfo(state, false);
			List<DirectoryInfo> dirs = new List<DirectoryInfo>();
			dirs.Add( topDir );
			GetAllDirectories( ref dirs, topDir );
			state = methodR + "Entering MapDirectoriesToSFIDs";
			if (verbose)
				LogInfo(state, false);
			Dictionary<string, string> localDirToSFIDs = MapDirectoriesToSFIDs( dirs );
			bool isLast = false;
			bool isMultiBatch = false;
			int totalFiles = 0;
			// Counting stops at the second file found, so isMultiBatch is true for every upload
			// unless the whole tree holds at most one file.
			for ( int i=0; i<dirs.Count; i++ )
			{
				totalFiles+=dirs[i].GetFiles().Length;
				if ( totalFiles>1 )
				{
					isMultiBatch=true;
					break;
				}
			}
			for (int i = 0; i < dirs.Count; i++)
			{
				Guid g = Guid.NewGuid();
				string batchID = g.ToString("n").Substring(0, 10);
				state = methodR + "Uploading " + dirs[i].FullName + "\r\n";
				if (verbose)
					LogInfo(state, false);
				//get encparams once per dir
				string sfID = localDirToSFIDs[dirs[i].FullName];
				state += "Getting encparams ...";
				if (verbose)
					LogInfo(state, false);
				string encParams = ww.GetUploadEncParams(sfID);
				if ( !ww.Success )
					FailWith("Failed to get encoded parameters for " + sfID + "\nCODE " + ww.ErrorCode + "\n" + ww.ErrorMessage);
				state += "Getting files ...";
				if (verbose)
					LogInfo(state, false);
				FileInfo[] files = dirs[i].GetFiles();
				for (int j = 0; j < files.Length; j++)
				{
					// The last file of each directory is flagged as last, since every directory
					// has its own batch ID.
					isLast = j + 1 == files.Length ? true : false;
					state = methodR + "Uploading " + files[j].FullName;
					if (verbose)
						LogInfo(state, false);
					string result = SendFile(files[j].FullName, sfID, batchID, encParams, isMultiBatch, isLast, overwrite);
					if (result.ToUpper().StartsWith("ERROR"))
					{
						Console.WriteLine("ERROR SENDING FILE: " + result);
						LogManager.WriteLog(LogLevel.High, LogMessageType.Error, "ERROR SENDING FILE: " + result);
						failed++;
					}
				}
			}
			// failed covers the whole run, so any earlier failure also keeps the tree on disk.
			if (deleteAfter && !keepFolders && failed == 0)
			{
				state = methodR + "Deleting local directories (-move specified)";
				if (verbose)
					LogInfo(state, false);
				topDir.Refresh();
				// Refresh re-reads the directory after the uploads, and Delete(true) removes
				// everything still inside it.
				topDir.Delete(true);
			}
			else if ( deleteAfter && !keepFolders )
				Console.WriteLine("Leaving directories intact as one or more files failed to upload");
		}

		/// <summary>
		/// Splits localPath at its last separator into a directory and a search pattern, then
		/// uploads the matching files, searching subfolders with -deep, into sfPath as one batch.
		/// For C:\data\*.txt the pattern is *.txt and the directory is C:\data; with no separator,
		/// the whole path is the pattern and the current directory is searched.
		/// </summary>
		private void UploadPattern()
		{
			string methodR = "UploadPattern(): ";
			state = methodR + "Parsing out pattern and getting actual DirectoryInfo object";
			if (verbose)
				LogInfo(state, false);
			string shortPattern = localPath.Substring( localPath.LastIndexOf(dirSep)+1 );
			DirectoryInfo local = new DirectoryInfo( ".");
			List<FileInfo> files = new List<FileInfo>();
			try
			{
				if ( shortPattern!=localPath )
					local = new DirectoryInfo( localPath.Substring( 0, localPath.Length-shortPattern.Length-1 ) );
			}
			catch(Exception ex)
			{
				FailWith("Error parsing local path: " + ex.Message );
			}
			//prefer full recursion code because not necessarily selective of patterns
			if ( shortPattern=="*.*" && recurse )
			{
				UploadEntireDirectory( local );
				return;
			}

			state = methodR + "Creating root if necessary";
			if ( copyRoot )
				sfPath = ww.CreateFolderIfNecessary( sfPath, local.Name );
			if ( !ww.Success )
				FailWith("Failed to find or create necessary folder: \"" +
					sfPath + "/" + local.Name + "\"CODE " + ww.ErrorCode + "\n" + ww.ErrorMessage);
			state = methodR + "Getting file list";
			if (verbose)
				LogInfo(state, false);
			files = new List<FileInfo>(
				local.GetFiles( shortPattern, recurse?SearchOption.AllDirectories : SearchOption.TopDirectoryOnly ) );
			state = methodR + "Getting encparams";
			if (verbose)
				LogInfo(state, false);
			string encParams;
			string authID;
			if ( ww.Authenticated )
				encParams = ww.GetUploadEncParams( sfPath );
			else
				encParams = ww.GetUploadEncParamsAnon( sfPath, out authID );
			if ( !ww.Success )
			{
				Console.WriteLine("Failed to get encoded parameters for \"" + sfPath + "\"\nCODE "+ww.ErrorCode+"\n"+ww.ErrorMessage);
				System.Environment.Exit(-1);
			}
			Guid g = Guid.NewGuid();
			string batchID = g.ToString( "n" ).Substring( 0, 10 );
			for ( int i=0; i<files.Count; i++ )
			{
				FileInfo fi = files[i];
				state = methodR + "Uploading " + fi.FullName;
				if (verbose)
					LogInfo(state, false);
				// The file set counts as a batch when it holds more than one file, and only the
				// final file is flagged as last.
				bool isBatch = files.Count>1;
				bool isLastInBatch = i+1==files.Count;
				string result = SendFile(fi.FullName, sfPath, batchID, encParams, isBatch, isLastInBatch, overwrite);
				if (result.ToUpper().StartsWith("ERROR"))
				{
					Console.WriteLine("Error sending file: " + result);
					LogManager.WriteLog(LogLevel.High, LogMessageType.Error, "Error sending file: " + result);
					failed++;
				}
			}
		}

		/// <summary>
		/// Posts the XML of a token pair as UTF-8 text/xml to the prep endpoint for that token; the
		/// reply must parse as a non-negative integer, and anything else ends the process.
		/// </summary>
		private void StartPrep( string token, string xml )
		{
			string result = Http.Send(ww.LI.StorageCenterUrl + 
				"/downloadprepstart.ashx?dt=" + token, 
				"text/xml", timeout, Encoding.UTF8.GetBytes(xml));
			int i;
			if ( !int.TryParse( result, out i) )
			{
				Console.WriteLine("Error kicking off prep");
				System.Environment.Exit(-1);
			}
			else if ( i<0 )
			{
				Console.WriteLine("Error kicking off prep");
				System.Environment.Exit(-1);
			}
		}

		/// <summary>
		/// Returns a map from local directory path to remote folder ID. dirs[0] maps to sfPath, or
		/// with -createroot to a folder of its own name created under sfPath. Each later directory
		/// is created under its parent's ID, found by cutting its path at the last separator, so
		/// C:\data\docs\img looks up C:\data\docs. Parents must come before children in dirs, and
		/// any failed folder call ends the process.
		/// </summary>
		private Dictionary<string, string> MapDirectoriesToSFIDs(List<DirectoryInfo> dirs)
		{
			string methodR = "MapDirectoriesToSFIDs(list):\r\n";
			Dictionary<string, string> localDirToSFIDs = new Dictionary<string,string>();
			//handle root if necessary
			if ( copyRoot && dirs.Count>0 )
			{
				state = methodR + "Trying to add " + dirs[0].FullName + " under " + sfPath;
				localDirToSFIDs.Add( dirs[0].FullName, ww.CreateFolderIfNecessary( sfPath, dirs[0].Name ) );
				if ( !ww.Success )
				{
					Console.WriteLine("Failed to find or create necessary folder: \"" + sfPath + "/" + dirs[0].Name + "\"");
					Console.WriteLine("CODE " + ww.ErrorCode + "\n" + ww.ErrorMessage);
					Environment.Exit(-1);
				}
			}
			else if ( dirs.Count>0 )
			{
				state = methodR + "Trying to add " + dirs[0].FullName + " under " + sfPath;
				localDirToSFIDs.Add( dirs[0].FullName, sfPath );
			}
			//handle other folders
			for ( int i=1; i<dirs.Count; i++ )
			{
				string parentDir = dirs[i].FullName;
				state = methodR + "Trying to add " + parentDir + " under its parent mapped ID which should already exist";
				string parentLoc = parentDir.Substring(0, parentDir.LastIndexOf(Path.DirectorySeparatorChar));
				localDirToSFIDs.Add( parentDir, ww.CreateFolderIfNecessary( localDirToSFIDs[parentLoc], dirs[i].Name ) );
				if ( !ww.Success )
				{
					Console.WriteLine("Failed to find or create necessary folder: \"" + sfPath + "/" + dirs[i].Name + "\"");
					Console.WriteLine("CODE " + ww.ErrorCode + "\n" + ww.ErrorMessage);
					Environment.Exit(-1);
				}
			}
			return localDirToSFIDs;
		}

		/// <summary>
		/// Appends all children of a directory before descending into each one, so every directory
		/// comes after its parent; currentDir itself is not added.
		/// </summary>
		private void GetAllDirectories(ref List<DirectoryInfo> dirs, DirectoryInfo currentDir )
		{
			dirs.AddRange( currentDir.GetDirectories() );
			foreach ( DirectoryInfo child in currentDir.GetDirectories() )
				GetAllDirectories( ref dirs, child );
		}

		/// <summary>
		/// Collects the files of dir and then, depth first, of every subfolder.
		/// </summary>
		private void GetAllFiles( ref List<FileInfo> files, DirectoryInfo dir )
		{
			files.AddRange( dir.GetFiles() );
			foreach ( DirectoryInfo nextDir in dir.GetDirectories() )
				GetAllFiles( ref files, nextDir );
		}

		private bool IsUnderDirectory( DirectoryInfo baseDir, string path )
		{
			// Both paths go through Path.GetFullPath, so ".." segments are resolved before the
			// comparison. The root gets exactly one trailing separator, so C:\data2\x does not
			// count as inside C:\data, and the base directory itself does not count either; case
			// is ignored.
			string root = Path.GetFullPath( baseDir.FullName ).TrimEnd( dirSep, Path.AltDirectorySeparatorChar ) + dirSep;
			string full = Path.GetFullPath( path );
			return full.StartsWith( root, StringComparison.OrdinalIgnoreCase );
		}

		private bool IsGuid( string test )
		{
			try
			{
				// The first two characters are replaced with "00" before parsing, so they may be
				// anything; null input or input shorter than two characters ends in the catch and
				// returns false.
				Guid g = new Guid( "00"+test.Substring( 2 ) );
				return true;
			}
			catch
			{
				return false;
			}
		}

		private bool IsMeldaRixRequestId(string idOrPath)
		{
			// The input is lowercased, then must be exactly 17 characters: 'r' followed by 16
			// characters, each 0-9 or a-f. "R0123456789abcdef" passes, while "r-0123456789abcde"
			// fails at the '-'.
			idOrPath = idOrPath.ToLower();
			if ( idOrPath.Length!=17 ) return false;
			if ( idOrPath[0]!='r' ) return false;
			for ( int i=1; i<=16; i++ )
			{
				char c = idOrPath[i];
				if ( c<'0' || c>'9' )
				{
					if ( c<'a' || c>'f' )
						return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Uploads one file through the client, with or without a login and with or without the
		/// progress bar, and returns the client's response. A file that cannot be opened is not
		/// sent and gets a message starting with "Error", which callers catch with their
		/// case-insensitive "ERROR" test. After a successful upload, uploaded is incremented and,
		/// with -move, the local file is deleted.
		/// </summary>
		private string SendFile(string filename, string parentID, string batchID, string encParams, bool isBatch, bool isBatchLast, bool overwrite)
		{
			string methodR = "SendFile(" + filename + ", " + parentID + ", " + batchID + ", {encparams}, " +
				isBatchLast + ", " + overwrite + "):\r\n";
			state = methodR + "Getting file info";
			FileInfo fi = new FileInfo(filename);
			string response;
			try
			{
				fi.OpenRead().Close();
			}
			catch
			{
				return "Error opening file " + filename + " - in use by another process.";
			}
			if (verbose)
			{
				Console.Write( "Sending "  );
				if (isBatchLast)
					Console.Write("last ");
				Console.WriteLine("file: " + fi.Name);
				Console.Write("0%[                    ]100%");
				lastPrinted = 0;
				if (ww.Authenticated)
				{
					state = methodR + "Sending with authentication & status printer";
					response = ww.SendFile(filename, Path.GetFileName(filename), parentID, batchID,
					encParams, isBatch, isBatchLast, overwrite, "mivoza", new WasabiWrapper.StatusHandler(StatusPrinter));
				}
				else
				{
					state = methodR + "Sending without authentication, with status printer";
					// Anonymous uploads also pass the account URL built from subdomain and tld.
					response = ww.SendFileAnon(filename, Path.GetFileName(filename), parentID, batchID,
						encParams, isBatch, isBatchLast, overwrite, "mivoza", "https://" + subdomain + "." + tld + "/",
						new WasabiWrapper.StatusHandler(StatusPrinter));
				}
				Console.WriteLine("");
				if (ww.Success)
				{
					uploaded++;
					state = methodR + "Successful upload";
					if (verbose)
						LogInfo("Successful upload", false);
					Console.WriteLine("Upload successful");
					if (deleteAfter)
					{
						state = methodR + "Deleting " + fi.Name + " after successful upload (-move specified)";
						LogInfo("Deleting after successful upload (-move specified)", false);
						Console.WriteLine("Deleting " + fi.Name + " after successful upload (-move specified)" + "\n");
						fi.Delete();
						deleted++;
					}
					else
						Console.WriteLine("");
				}
				else
				{
					LogManager.WriteToConsole = true;
					// A failed upload is only logged here; callers add to failed only when the
					// response starts with "ERROR".
					LogManager.WriteLog(LogLevel.High, LogMessageType.Error, "Upload failed: " + ww.ErrorMessage);
				}
			}
			else
			{
				if (ww.Authenticated)
				{
					state = methodR + "Sending authenticated";
					response = ww.SendFile(filename, Path.GetFileName(filename), parentID, batchID,
						encParams, isBatch, isBatchLast, overwrite, "mivoza", null);
				}
				else
				{
					state = methodR + "Sending unauthenticated";
					response = ww.SendFileAnon(filename, Path.GetFileName(filename), parentID, batchID,
						encParams, isBatch, isBatchLast, overwrite, "mivoza",
						"https://" + subdomain + "." + tld + "/", null);
				}
				if (ww.Success)
					uploaded++;
				else
				{
					LogManager.WriteToConsole = true;
					LogManager.WriteLog(LogLevel.High, LogMessageType.Error, "Upload failed: " + ww.ErrorMessage);
				}
				state = methodR + "Deleting after if needed";
				if (ww.Success && deleteAfter)
				{
					fi.Delete();
					deleted++;
				}
			}
			return response;
		}

		private void StatusPrinter(long bytesDone, long bytesTotal)
		{
			if (bytesTotal > 0)
			{
				// Decimal division keeps large byte counts exact, and Floor shows all 20 dots only
				// when bytesDone reaches bytesTotal. For 512 of 2048 bytes, 0.25 × 20 gives 5 dots
				// and 15 spaces.
				decimal dProg = Math.Floor(((decimal)bytesDone / (decimal)bytesTotal) * 20);
				int iprog = (int)dProg;
				// The bar is redrawn from the line start only when the dot count changes;
				// lastPrinted then holds that count, so repeated calls at the same level print
				// nothing.
				if (lastPrinted != iprog)
				{
					Console.Write("\r");
					Console.Write("0%[");
					int j = 0;
					for (; j < iprog; j++)
						Console.Write(".");
					lastPrinted = j;
					for (int i = 0; i < 20 - j; i++)
						Console.Write(" ");
					Console.Write("]100%");
				}
			}
			else
			{
				// When the total is zero or negative, only the opening of the bar is redrawn.
				Console.Write("\r");
				Console.Write("0%[");
			}
		}

		private void FailWith( string message )
		{
			// Forces console echo on, logs the message as a high-level error and exits with -1;
			// the code after every call assumes it never returns.
			LogManager.WriteToConsole = true;
			LogManager.WriteLog(LogLevel.High, LogMessageType.Error, message);
			Environment.Exit( -1 );
		}

		private void LogInfo( string message, bool writeToConsole )
		{
			// Sets the static echo switch on each call, which also affects later WriteLog calls
			// that leave the switch alone; every call in this class passes false.
			LogManager.WriteToConsole = writeToConsole;
			LogManager.WriteLog( LogLevel.Normal, LogMessageType.Information, message );
		}

		public static bool IsMono()
		{
			// Detects Mono by looking up the Mono.Runtime type, which is only found under that
			// runtime.
			Type t = Type.GetType("Mono.Runtime");
			return t != null;
		}

		/*************************************************************************/
		/****************** BELOW WAS FORMERLY "MAIN" PROGRAM ********************/
		/*************************************************************************/

		/*
		 * Parses the arguments put in as part of main and sets appropriate local variables
		 */
		private void ParseArgs(Arguments args)
		{
			// With no arguments at all, short usage is printed and the process waits for Enter
			// before it exits with 0.
			if ( args.Count==0 )
			{
				Console.WriteLine("MIVOZA must be run from the command line with parameters\n");
				PrintUsage(false);
				Console.WriteLine("\nPress enter to exit ...");
				Console.ReadLine();
				Environment.Exit( 0 );
			}
			
			//parse quiet
			if ( args["quiet"]!=null || args["q"]!=null )
				verbose = false;

			//parse help
			if ( args["help"]!=null )
			{
				// -help, -version and -encrypt are handled before the required options are
				// checked, so each works on its own; -quiet is parsed before them but does not
				// shorten -help.
				PrintUsage( true );
				Environment.Exit(0);
			}

			//parse version
			if ( args["version"]!=null )
			{
				Console.WriteLine( "MIVOZA Version " + version + " - Copyright (c) 2012 Obrotro" );
				Environment.Exit(0);
			}

			//dev helper
			if ( args["encrypt"]!=null )
			{
				string et = TextEncryption.Encrypt( args["encrypt"] );
				Console.WriteLine( et );
				Environment.Exit(0);
			}

			//parse localPath
			if ( args["l"]!=null )
				localPath = args["l"].TrimEnd( new char[] { '\\', '/' } );
			else
			{
				// -l, -sf and -s are required, and a missing one prints usage and exits with -1;
				// -u and -pw are optional, and Start decides from them whether the client logs in.
				Console.WriteLine("No local path set");
				PrintUsage(verbose);
				Environment.Exit(-1);
			}

			//parse sfpath
			if ( args["sf"]!=null )
				sfPath = args["sf"];
			else
			{
				Console.WriteLine("No remote path set");
				PrintUsage(verbose);
				Environment.Exit(-1);
			}

			//parse username
			if ( args["u"]!=null )
				username = args["u"];

			//parse password
			if ( args["pw"]!=null )
				password = args["pw"];

			//parse subdomain
			if ( args["s"]!=null )
				subdomain = args["s"];
			else
			{
				Console.WriteLine("No subdomain set");
				PrintUsage(verbose);
				Environment.Exit(-1);
			}

			//parse tld
			if ( args["tld"]!=null )
				tld = args["tld"];

			//parse move/delete/etc
			if ( args["move"]!=null )
				deleteAfter = true;

			//parse keepfolders
			if ( args["keepfolders"]!=null || args["kf"]!=null )
				keepFolders = true;

			//parse overwrite
			if ( args["overwrite"]!=null || args["o"]!=null )
				overwrite = true;

			//parse recurse
			if ( args["deep"]!=null || args["recurse"]!=null )
				recurse = true;

			//parse copyRoot
			if ( args["copyroot"]!=null || args["cr"]!=null || args["createroot"]!=null )
				copyRoot = true;

			//parse log
			if (args["logfile"] != null)
				logfile = args["logfile"];
			// Check the old style in case it's still there
			else if (args["lf"] != null)
				logfile = args["lf"];
			else
				logfile = "";

			//parse debug
			if ( args["debug"]!=null )
				debug = true;
			// -to must be an integer number of milliseconds; a value that does not parse ends the
			// run.
			if (args["to"] != null && !Int32.TryParse(args["to"], out timeout))
			{
				Console.WriteLine("Could not parse timeout value.");
				System.Environment.Exit(-1);
			}
		}

		/*
		 * Put all args into easily viewable string for debugging
		 */
		private void BuildFullArgs( string[] args )
		{
			// Joins all arguments, each followed by a space, into fullArgs for error reports, with
			// passwords hidden. The argument after "-pw" (hyphen or en dash form) is replaced by
			// its length, so "example" becomes "7chrs". Inside any single argument that contains
			// "-pw ", the characters between that text and the next space become asterisks.
			for ( int i=0; i<args.Length; i++ )
			{
				string s = args[ i ];
				if ( i>0 )
				{
					if ( args[i-1]=="-pw" || args[i-1]=="–pw" )
					{
						s = s.Length.ToString()+"chrs";
					}
				}
				if ( s.IndexOf( "-pw ")!=-1 )
				{
					int start = s.IndexOf( "-pw " )+4;
					int end = s.IndexOf( ' ', start );
					StringBuilder sb = new StringBuilder();
					for ( int ii=0; ii<s.Length; ii++ )
					{
						if ( ii>=start && ii<end )
							sb.Append( "*" );
						else
							sb.Append( s[ii] );
					}
					s = sb.ToString();
				}
				fullArgs += s + " ";
			}
		}

		/*
		 * Print out normal and/or verbose usage
		 */
		private static void PrintUsage(bool full)
		{
			// Always prints the synopsis; full adds a description of every option, otherwise only
			// a pointer to -help follows.
			Console.WriteLine("MIVOZA v" + version + " USAGE");
			Console.WriteLine("mivoza -l \"path\" -sf \"path\" -upload/-download/[-sync] -u username -pw password");
			Console.WriteLine("\t-s subdomain [-overwrite] [-move] [-keepfolders] [-deep] [-strict]\n\t[-createroot] [-quiet] [-tld vendor.example]");
			Console.WriteLine(" ");
			if (!full)
			{
				Console.WriteLine("HELP");
				Console.WriteLine("mivoza -help");
			}
			else
			{
				Console.WriteLine("-l \"path\"\tREQUIRED");
				Console.WriteLine("\tSpecifies the local path. Can be a file or a folder. Shouldn't");
				Console.WriteLine("\tterminate in a \\");
				Console.WriteLine("\n-sf \"path\"\tREQUIRED");
				Console.WriteLine("\tSpecifies the MeldaRix path.");
				Console.WriteLine("\tCan be the ID(slightly faster) of a file or folder or a path of");
				Console.WriteLine("\tfoldernames that may or may not terminate in a filename");
				Console.WriteLine("\te.g. \"/rootlevelfolder/folder/photo.jpg\"");
				Console.WriteLine("\n-upload(-up)/-download(-d, -dl)\tONE REQUIRED");
				Console.WriteLine("\tSpecifies the operation direction.");
				Console.WriteLine("\t-upload will copy from the local (-l) path to MeldaRix (-sf)");
				Console.WriteLine("\t-download will do the opposite");
				Console.WriteLine("\n-sync");
				Console.WriteLine("\tPerforms a sync up or down depending on which flag is set. If");
				Console.WriteLine("\t-strict is not also specified, sync will only upload or download");
				Console.WriteLine("\tmissing files, it will not delete anything. If -strict is set");
				Console.WriteLine("\thowerver, it will make the target directory an exact copy of");
				Console.WriteLine("\tthe source. Note that both the local and MeldaRix paths must");
				Console.WriteLine("\tterminate in folders");
				Console.WriteLine("\n-u username\tREQUIRED");
				Console.WriteLine("\tThe username to authenticate with. Usually an e-mail address");
				Console.WriteLine("\n-pw password\tREQUIRED");
				Console.WriteLine("\tThe password to authenticate with. Enclose in quotes if contains spaces");
				Console.WriteLine("\n-s subdomain\tREQUIRED");
				Console.WriteLine("\tThe subdomain of the MeldaRix account");
				Console.WriteLine("\n-overwrite (-o)");
				Console.WriteLine("\tIf this flag is present, any files present in the destination folder");
				Console.WriteLine("\twill get overwritten, if aplicable. This tag is automatically turned");
				Console.WriteLine("\ton during a sync operation.");
				Console.WriteLine("\n-deep (-recurse)");
				Console.WriteLine("\tIf this flag is present and the source path (-sf in the case of a");
				Console.WriteLine("\tdownload, -l in the case of an upload) is a folder, the operation");
				Console.WriteLine("\twill also be applied to all subfolders of that folder. This flag");
				Console.WriteLine("\tdoes nothing if the source path is a file");
				Console.WriteLine("\n-move");
				Console.WriteLine("\tIf this flag is present, the source file or folder will be deleted");
				Console.WriteLine("\tafter the operation. i.e. the file will be deleted from MeldaRix");
				Console.WriteLine("\tafter a download or from the local disk after an upload");
				Console.WriteLine("\t\tThis flag does nothing during a sync");
				Console.WriteLine("\n-keepfolders (-kf)");
				Console.WriteLine("\tIf this flag is present during a move, source files will be deleted");
				Console.WriteLine("\tafter a successful transfer, but folders and folder structures will");
				Console.WriteLine("\tbe left intact");
				Console.WriteLine("\n-createroot (-cr)");
				Console.WriteLine("\tIf this flag is present the source folder will be created under");
				Console.WriteLine("\tthe destination folder. For example, if during an upload the local");
				Console.WriteLine("\tpath was \"c:\\test\" and the remote was \"/sffolder/\" and this flag");
				Console.WriteLine("\twas set, the result would be \"/sffolder/test/<testcontents>\" as opposed");
				Console.WriteLine("\tto \"/sffolder/<testcontents>\"");
				Console.WriteLine("\t\tThis flag does nothing if either the source or destination is a file");
				Console.WriteLine("\n-quiet (-q)");
				Console.WriteLine("\tIf this flag is present the command line interface will be silent");
				Console.WriteLine("\texcept for errors");
				Console.WriteLine("\n-tld");
				Console.WriteLine("\tIf this flag is present, MIVOZA will connect to the provided domain ");
				Console.WriteLine("\tinstead of the default \"vendor.example\".");
				Console.WriteLine("\nEXAMPLE: mivoza -l \"c:\\files\\file.doc\" -sf <guid here> -up -u bob@example.com");
				Console.WriteLine("\t\t-pw pASsw0RD -s mysubdomain -o -move");
				Console.WriteLine("\tThis would upload file.doc from c:\\files to a MeldaRix folder with");
				Console.WriteLine("\tthe specified ID. If file.doc already eixsted in that MeldaRix");
				Console.WriteLine("\tfolder, it would be overwritten. After the upload is complete, the");
				Console.WriteLine("\tlocal file.doc will be deleted(moved).");
			}
			Console.WriteLine("\nFor more information visit http://kb.vendor.example/questions/60");
		}

		private static bool FullTrustCheck()
		{
			if (IsMono())
				//For some reason it doesn't like this, but with Mono it doesn't seem necessary;
				return true;
			try
			{
				// Demands an unrestricted permission set; a refusal prints the denied permissions
				// and returns false, and Main then exits without doing any work.
				PermissionSet ps = new PermissionSet(PermissionState.Unrestricted);
				ps.Demand();
			}
			catch (SecurityException sec)
			{
				string denied;
				try
				{
					// RefusedSet is read inside its own try, which falls back to a placeholder
					// text.
					denied = sec.RefusedSet;
				}
				catch
				{
					denied = "(not available for display)";
				}
				Console.WriteLine("The .NET Framework Code Access Security subsystem has denied this application\n"+ 
					"privileges that are required for it to run. This is often caused by attempting\n"+
					"to run MIVOZA from an untrusted location such as a network share. If you are the\n"+
					"system administrator, you can modify permissions in the .NET Framework settings\n"+
					"section in Control Panel / Administrative Tools.\n\n" +
					"Denied permissions:\n\n" + denied
					);
				return false;
			}
			catch ( Exception )
			{
				Console.WriteLine("An unexpected error occurred while attempting to verify permissions.\n" +
					"If you are trying to run MIVOZA from a network share, try copying it to a\n" +
					"local disk.");
				return false;
			}
			return true;
		}

		/// <summary>
		/// Main program. Parses main args and begins the process.
		/// </summary>
		/// <param name="args"></param>
		[STAThread]
		static void Main(string[] args)
		{
			// Order matters: the permission check comes first, fullArgs is built from the raw
			// array before Arguments parses it, and the exit handler is registered before any
			// work, so the many Environment.Exit calls still reach it.
			if (!FullTrustCheck())
				return;

			//instantiate ourselves
			MIVOZA uploader = new MIVOZA();
			
			//store full args for debugging
			uploader.BuildFullArgs(args);

			Arguments arg = new Arguments(args);

			//end the session while the runtime still serves requests; under Mono the finalizer's
			//logout would wait out the runtime's shutdown
			AppDomain.CurrentDomain.ProcessExit += (sender, e) => { if (uploader.ww != null) uploader.ww.Dispose(); };

			uploader.FalseStart(arg);			
		}
	}
}
