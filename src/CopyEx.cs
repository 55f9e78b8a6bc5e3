/*
 * Copies each source file or folder tree into every destination folder, with options to filter
 * folder contents by a pattern, move instead of copy, keep attributes and log. StartCopy runs Run
 * either inline or on a new thread. Run counts files for progress, then passes each source to
 * CopyItem. CopyItem recurses into folders and hands files to CopyFile, which calls CopyTo once
 * per destination. Fail sets the shared stopped flag, which CopyItem and CopyFile check before
 * starting more copies.
 */
using System;
using System.IO;
using System.Threading;

namespace DalvalorTools
{
	/// <summary>
	/// ファイルとフォルダを複数のコピー先フォルダへコピーするクラスです。
	/// </summary>
	public class CopyEx
	{
		private string[] source;
		private string[] target;
		private bool thread;
		/// <summary>
		/// CopyTo and Fail read this by index up to 4, so it needs at least five entries.
		/// </summary>
		private char[] sw;
		private bool delete;
		private bool log;
		private string logPath;
		private bool attribute;
		private bool hideProgress;
		private string search;
		/// <summary>
		/// Run opens this only for logging to a non-empty path; while it is null, Log writes to the
		/// console.
		/// </summary>
		private StreamWriter writer;
		/// <summary>
		/// The progress denominator, computed by Run before any copying; done counts finished
		/// files.
		/// </summary>
		private int total;
		private int done;
		/// <summary>
		/// Set by Fail when errors are not to be continued; once set, no further copy is started.
		/// </summary>
		private bool stopped;

		/// <summary>
		/// コピーの設定を受け取ります。swは 0 エラー表示, 1 無条件上書き, 2 スキップ, 3 エラー時続行, 4 差分 の順で '1' か '0' です。
		/// </summary>
		public CopyEx(string[] source, string[] target, bool thread, char[] sw, bool delete, bool log, string logPath, bool attribute, bool hideProgress, string search)
		{
			this.source = source;
			this.target = target;
			this.thread = thread;
			this.sw = sw;
			this.delete = delete;
			this.log = log;
			this.logPath = logPath;
			this.attribute = attribute;
			this.hideProgress = hideProgress;
			this.search = search;
		}

		/// <summary>
		/// コピーを開始します。threadがfalseなら、すべて終わってから戻ります。
		/// </summary>
		public void StartCopy()
		{
			if (thread)
			{
				// StartCopy returns here before the copy finishes.
				new Thread(new ThreadStart(Run)).Start();
				return;
			}
			Run();
		}

		/// <summary>
		/// コピー元を順にすべてのコピー先へコピーします。
		/// </summary>
		private void Run()
		{
			if (log && logPath != "")
			{
				writer = new StreamWriter(logPath);
			}
			try
			{
				foreach (string s in source)
				{
					// Only files in source folders are filtered by the pattern; an empty pattern
					// copies no file at all. Unreadable folders are left out of the count here and
					// reported as errors when they are copied.
					if (File.Exists(s))
					{
						total++;
					}
					else if (search != "")
					{
						// Counts matching files in the whole tree, hidden ones included because
						// AttributesToSkip is 0; e.g. docs holding d.txt, d.log and sub/s.txt
						// gives 2 under "*.txt".
						total += Directory.GetFiles(s, search, new EnumerationOptions() { RecurseSubdirectories = true, AttributesToSkip = 0, MatchType = MatchType.Win32 }).Length;
					}
				}
				foreach (string s in source)
				{
					// Every source starts with the same target list; the recursion then swaps it
					// for the matching subfolders.
					CopyItem(s, target);
				}
			}
			finally
			{
				if (writer != null)
				{
					// The log file is closed even when copying throws.
					writer.Close();
				}
			}
		}

		/// <summary>
		/// ファイルまたはフォルダを、各フォルダの中へ同じ名前でコピーします。
		/// </summary>
		private void CopyItem(string path, string[] folders)
		{
			if (stopped)
			{
				return;
			}
			string[] dests = new string[folders.Length];
			for (int j = 0; j < folders.Length; j++)
			{
				// Each destination keeps the source's own name, e.g. source docs with targets out1
				// and out2 gives out1/docs and out2/docs.
				dests[j] = Path.Combine(folders[j], Path.GetFileName(path));
			}
			try
			{
				if (File.Exists(path))
				{
					CopyFile(path, dests);
					return;
				}
				string[] files = new string[0];
				if (search != "")
				{
					// Only the folder's own files are listed; deeper files are reached through the
					// subfolder recursion below.
					files = Directory.GetFiles(path, search);
				}
				// Both listings are taken before the destination folders are created, so a
				// destination made inside this source folder is not among them.
				string[] subs = Directory.GetDirectories(path);
				foreach (string d in dests)
				{
					// Creating these first means an empty source folder, or one whose files were
					// all filtered out, still appears in each destination.
					Directory.CreateDirectory(d);
				}
				foreach (string f in files)
				{
					CopyItem(f, dests);
				}
				foreach (string sub in subs)
				{
					CopyItem(sub, dests);
				}
				// The folder is removed only when nothing is left in it. Unmatched, skipped or
				// failed files keep it in place; e.g. under "*.txt" docs keeps d.log and stays,
				// while the emptied docs/sub is removed.
				if (delete && Directory.GetFileSystemEntries(path).Length == 0)
				{
					Directory.Delete(path);
				}
			}
			catch (IOException e)
			{
				// Errors here, including a failed source delete in CopyFile, are reported against
				// this path, and the caller goes on unless Fail set stopped.
				Fail(path, e);
			}
			catch (UnauthorizedAccessException e)
			{
				Fail(path, e);
			}
		}

		/// <summary>
		/// 1つのファイルを各コピー先へコピーし、すべてへコピーできたら移動ではコピー元を削除します。
		/// </summary>
		private void CopyFile(string file, string[] dests)
		{
			// Counts only destinations actually written; skipped, unchanged and declined ones
			// return false and so block the move's delete.
			int copied = 0;
			foreach (string d in dests)
			{
				if (CopyTo(file, d))
				{
					copied++;
				}
				// Returning here leaves the source in place and uncounted when an error halts the
				// run.
				if (stopped)
				{
					return;
				}
			}
			if (!hideProgress)
			{
				// done advances only when progress is shown, so it stays 0 while progress is
				// hidden.
				done++;
				Console.WriteLine("進捗 " + done + "/" + total + ": " + file);
			}
			// With two destinations where one was skipped, copied is 1 and the source file is
			// kept.
			if (delete && copied == dests.Length)
			{
				File.Delete(file);
				Log("削除: " + file);
			}
		}

		/// <summary>
		/// 1つのファイルをコピーします。既にあるファイルはスキップ、差分、上書き確認の順に判断します。
		/// </summary>
		private bool CopyTo(string file, string dest)
		{
			try
			{
				if (File.Exists(dest))
				{
					// Skipping takes precedence over both the unchanged check and the overwrite
					// switch.
					if (sw[2] == '1')
					{
						Log("スキップ: " + dest);
						return false;
					}
					FileInfo from = new FileInfo(file);
					FileInfo to = new FileInfo(dest);
					// Size and UTC last-write time alone decide that a file is unchanged; contents
					// are not compared.
					if (sw[4] == '1' && from.Length == to.Length && from.LastWriteTimeUtc == to.LastWriteTimeUtc)
					{
						Log("変更なし: " + dest);
						return false;
					}
					if (sw[1] == '0')
					{
						Console.Write(dest + " を上書きしますか? (Y/N): ");
						string answer = Console.ReadLine();
						// Any answer but "y" or "Y" skips, including null at the end of input.
						if (answer != "y" && answer != "Y")
						{
							Log("スキップ: " + dest);
							return false;
						}
					}
				}
				File.Copy(file, dest, true);
				if (attribute)
				{
					File.SetAttributes(dest, File.GetAttributes(file));
				}
				else
				{
					// Resetting to Normal clears flags such as read-only that the copy took from
					// the source.
					File.SetAttributes(dest, FileAttributes.Normal);
				}
				Log("コピー: " + file + " -> " + dest);
				return true;
			}
			catch (IOException e)
			{
				Fail(file, e);
			}
			catch (UnauthorizedAccessException e)
			{
				Fail(file, e);
			}
			// Reached only after a caught error.
			return false;
		}

		/// <summary>
		/// エラーを表示、記録し、続行しない設定ならコピーを止めます。
		/// </summary>
		private void Fail(string path, Exception e)
		{
			string text = "エラー: " + path + " (" + e.Message + ")";
			if (sw[0] == '1')
			{
				Console.WriteLine(text);
			}
			Log(text);
			// With continue off, one error halts the whole run, not just the current folder.
			if (sw[3] == '0')
			{
				stopped = true;
			}
		}

		/// <summary>
		/// ログに日時つきで1行書きます。ログファイルがなければコンソールへ出します。
		/// </summary>
		private void Log(string text)
		{
			if (!log)
			{
				return;
			}
			string line = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + " " + text;
			if (writer != null)
			{
				writer.WriteLine(line);
			}
			else
			{
				Console.WriteLine(line);
			}
		}
	}
}
