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
		private char[] sw;
		private bool delete;
		private bool log;
		private string logPath;
		private bool attribute;
		private bool hideProgress;
		private string search;
		private StreamWriter writer;
		private int total;
		private int done;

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
					// copies no file at all.
					if (File.Exists(s))
					{
						total++;
					}
					else if (search != "")
					{
						total += Directory.GetFiles(s, search, SearchOption.AllDirectories).Length;
					}
				}
				foreach (string s in source)
				{
					CopyItem(s, target);
				}
			}
			finally
			{
				if (writer != null)
				{
					writer.Close();
				}
			}
		}

		/// <summary>
		/// ファイルまたはフォルダを、各フォルダの中へ同じ名前でコピーします。
		/// </summary>
		private void CopyItem(string path, string[] folders)
		{
			string[] dests = new string[folders.Length];
			for (int j = 0; j < folders.Length; j++)
			{
				dests[j] = Path.Combine(folders[j], Path.GetFileName(path));
			}
			if (File.Exists(path))
			{
				CopyFile(path, dests);
				return;
			}
			string[] files = new string[0];
			if (search != "")
			{
				files = Directory.GetFiles(path, search);
			}
			string[] subs = Directory.GetDirectories(path);
			foreach (string d in dests)
			{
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
			if (delete && Directory.GetFileSystemEntries(path).Length == 0)
			{
				Directory.Delete(path);
			}
		}

		/// <summary>
		/// 1つのファイルを各コピー先へコピーし、すべてへコピーできたら移動ではコピー元を削除します。
		/// </summary>
		private void CopyFile(string file, string[] dests)
		{
			int copied = 0;
			foreach (string d in dests)
			{
				File.Copy(file, d, true);
				if (attribute)
				{
					File.SetAttributes(d, File.GetAttributes(file));
				}
				else
				{
					File.SetAttributes(d, FileAttributes.Normal);
				}
				Log("コピー: " + file + " -> " + d);
				copied++;
			}
			if (!hideProgress)
			{
				done++;
				Console.WriteLine("進捗 " + done + "/" + total + ": " + file);
			}
			if (delete && copied == dests.Length)
			{
				File.Delete(file);
				Log("削除: " + file);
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
