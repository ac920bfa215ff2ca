/*
 * Packs a folder tree into a zip written inside that folder, and unpacks a zip into a folder,
 * using SharpZipLib streams with an optional password. Packing collects the file list before the
 * archive file is created, so the archive does not list itself. Unpacking reads entries in
 * sequence and writes only those whose resolved path stays under the output folder.
 */
using System;
using System.Collections;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace Galdelin.Kiosk.Processing.SendLog.Utils;

public static class ZipUtil
{
	#region To Compress a File
	public static void ZipFiles(string inputFolderPath, string outputPathAndFile, string password)
	{
		ArrayList ar = GenerateFileList(inputFolderPath); // generate file list
		// Entry names keep the input folder's own name: for C:\a\logs the parent C:\a is 4
		// characters, plus 1 gives 5, so C:\a\logs\x.log becomes logs\x.log.
		int TrimLength = (Directory.GetParent(inputFolderPath)).ToString().Length;
		// find number of chars to remove	 // from orginal file path
		TrimLength += 1; //remove '\'
		FileStream ostream;
		byte[] obuffer;
		string outPath = inputFolderPath + "\\" + outputPathAndFile;
		ZipOutputStream oZipStream = new ZipOutputStream(File.Create(outPath)); // create zip stream

		try
		{
			if (!string.IsNullOrEmpty(password))
				oZipStream.Password = password;
			oZipStream.SetLevel(9); // maximum compression
			ZipEntry oZipEntry;

			foreach (string Fil in ar) // for each file, generate a zipentry
			{
				if (string.Equals(Path.GetFullPath(Fil), Path.GetFullPath(outPath), StringComparison.OrdinalIgnoreCase))
					continue; // an earlier archive with the same name is not packed into the new one
				oZipEntry = new ZipEntry(Fil.Remove(0, TrimLength));
				oZipStream.PutNextEntry(oZipEntry);

				// Empty-folder markers from GenerateFileList end in '/', which gives a directory
				// entry with no data.
				if (!Fil.EndsWith("/")) // if a file ends with '/' its a directory
				{
					ostream = File.OpenRead(Fil);
					obuffer = new byte[ostream.Length];
					ostream.Read(obuffer, 0, obuffer.Length);
					oZipStream.Write(obuffer, 0, obuffer.Length);
					ostream.Close();
				}
			}
			oZipStream.Finish();
			oZipStream.Close();
		}
		finally
		{
			oZipStream?.Dispose();
		}
	}
	private static ArrayList GenerateFileList(string Dir)
	{
		ArrayList fils = new ArrayList();
		bool Empty = true;
		foreach (string file in Directory.GetFiles(Dir)) // add each file in directory
		{
			fils.Add(file);
			Empty = false;
		}
		// A folder is added only when it has neither files nor subfolders; otherwise its path is
		// carried by its contents.
		if (Empty && Directory.GetDirectories(Dir).Length == 0)
		// if directory is completely empty, add it
		{
			fils.Add(Dir + "/");
		}
		foreach (string dirs in Directory.GetDirectories(Dir)) // recursive
		{
			foreach (object obj in GenerateFileList(dirs))
			{
				fils.Add(obj);
			}
		}
		return fils; // return file list
	}
	#endregion

	#region To decompress
	public static void UnZipFiles(string zipPathAndFile, string outputFolder, string password, bool deleteZipFile)
	{
		using ZipInputStream s = new ZipInputStream(File.OpenRead(zipPathAndFile));
		if (password != null && password != string.Empty)
			s.Password = password;

		ZipEntry theEntry;
		string tmpEntry = string.Empty;
		// The trailing separator makes the prefix check below reject sibling folders, such as out2
		// next to out.
		string baseFullPath = Path.GetFullPath(outputFolder + "\\");
		while ((theEntry = s.GetNextEntry()) != null)
		{
			string directoryName = outputFolder;
			string fileName = Path.GetFileName(theEntry.Name);
			// create directory 
			if (directoryName != "")
			{
				Directory.CreateDirectory(directoryName);
			}

			// Folder entries have no file name and are skipped, as is any entry whose name
			// contains .ini anywhere.
			if (fileName != String.Empty && theEntry.Name.IndexOf(".ini") < 0)
			{
				string fullPath = directoryName + "\\" + theEntry.Name;
				fullPath = fullPath.Replace("\\ ", "\\");
				fullPath = Path.GetFullPath(fullPath);
				if (!fullPath.StartsWith(baseFullPath, StringComparison.OrdinalIgnoreCase))
				{
					// Skipping without reading is enough, because GetNextEntry moves past the
					// unread data of this entry.
					continue;
				}
				string fullDirPath = Path.GetDirectoryName(fullPath);
				if (!Directory.Exists(fullDirPath))
				{
					Directory.CreateDirectory(fullDirPath);
				}

				using FileStream streamWriter = File.Create(fullPath);
				int size = 2048;
				byte[] data = new byte[2048];
				while (true)
				{
					// Read returns 0 at the end of the current entry, not of the archive.
					size = s.Read(data, 0, data.Length);
					if (size > 0)
					{
						streamWriter.Write(data, 0, size);
					}
					else
					{
						break;
					}
				}
				streamWriter.Close();
			}
		}
		s.Close();

		// The input stream is closed first, because an open handle would block deletion on
		// Windows.
		if (deleteZipFile)
			File.Delete(zipPathAndFile);
	}

	#endregion
}
