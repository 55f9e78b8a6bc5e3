/*
 * Reads command-line switches into copy settings, checks the source, destination and log paths
 * against the file system, and passes everything to CopyEx to run the copy. Each argument is
 * lowercased before matching, so switch names and their values, paths included, arrive in lower
 * case. A malformed or unknown switch prints the usage and an error through WrongParam, then ends
 * the program. Path checks run only after every argument is read, so a later switch of the same
 * kind overrides an earlier one.
 */
using System;
using System.IO;
using DalvalorTools;

namespace Dalvalor.Sample
{
	/// <summary>
	/// CopyExのサンプルアプリケーションです。
	/// CmdからCopyExを実行することができます。
	/// </summary>
	class CpEx
	{
		/// <summary>
		/// Main returns right after printing any error, so CopyEx is built only when every switch
		/// parsed and every path check passed.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			System.Console.WriteLine("CopyEx 1.0.1 Copyright(c) 2004 山田太郎");
			System.Console.WriteLine("デモ cpEx 0.2");
			if (args.Length == 0)
			{
				ShowUsage();
				return;
			}
			// "/?" is recognised only as the first argument; anywhere else it reaches the final
			// else branch and is reported as an unknown parameter.
			if (args[0] == "/?")
			{
				ShowUsage();
				return;
			}
			// s and t stay null until /s: or /d: is seen, which is how the required-switch checks
			// below detect them. The char flags hold '1' or '0' because they are later packed into
			// a char array.
			string[] s = null;
			string[] t = null;
			char m = '1';
			char o = '0';
			char skip = '0';
			char c = '0';
			char i = '1';
			bool delete = false;
			bool l = true;
			string p = "";
			bool a = true;
			bool f = true;
			string search = "*";
			string ls;
			foreach (string k in args)
			{
				ls = k.ToLower();
				if (ls.StartsWith("/s:"))
				{
					if (ls.Length == 3)
					{
						WrongParam(ls);
						return;
					}
					// The value is split on '/', so "/s:c:\a/c:\b" yields {"c:\a", "c:\b"}. A
					// doubled slash leaves an empty entry, which then fails the existence check.
					s = ls.Substring(3).Split(new char[] {'/'});
				}
				else if (ls.StartsWith("/d:"))
				{
					if (ls.Length == 3)
					{
						WrongParam(ls);
						return;
					}
					t = ls.Substring(3).Split(new char[] {'/'});
				}
				else if (ls.StartsWith("/m:"))
				{
					// Single-letter options must be exactly the prefix plus one letter. "/m:y" is
					// 4 long with 'y' at index 3, while "/m:yes" fails the length check.
					if (ls.Length != 4)
					{
						WrongParam(ls);
						return;
					}
					if (ls[3] == 'y')
					{
						m = '1';
						continue;
					}
					if (ls[3] == 'n')
					{
						m = '0';
						continue;
					}
					WrongParam(ls);
					return;
				}
				else if (ls.StartsWith("/o:"))
				{
					if (ls.Length != 4)
					{
						WrongParam(ls);
						return;
					}
					if (ls[3] == 'y')
					{
						o = '1';
						continue;
					}
					if (ls[3] == 'n')
					{
						o = '0';
						continue;
					}
					WrongParam(ls);
					return;
				}
				else if (ls.StartsWith("/skip:"))
				{
					// "/skip:" is six characters, so the letter sits at index 6 and the whole
					// argument must be 7 long.
					if (ls.Length != 7)
					{
						WrongParam(ls);
						return;
					}
					if (ls[6] == 'y')
					{
						skip = '1';
						continue;
					}
					if (ls[6] == 'n')
					{
						skip = '0';
						continue;
					}
					WrongParam(ls);
					return;
				}
				else if (ls.StartsWith("/c:"))
				{
					if (ls.Length != 4)
					{
						WrongParam(ls);
						return;
					}
					if (ls[3] == 'y')
					{
						c = '1';
						continue;
					}
					if (ls[3] == 'n')
					{
						c = '0';
						continue;
					}
					WrongParam(ls);
					return;
				}
				else if (ls.StartsWith("/i:"))
				{
					if (ls.Length != 4)
					{
						WrongParam(ls);
						return;
					}
					if (ls[3] == 'y')
					{
						i = '1';
						continue;
					}
					if (ls[3] == 'n')
					{
						i = '0';
						continue;
					}
					WrongParam(ls);
					return;
				}
				else if (ls.StartsWith("/delete:"))
				{
					// "/delete:" is eight characters, so the letter is at index 8 and the argument
					// must be 9 long.
					if (ls.Length != 9)
					{
						WrongParam(ls);
						return;
					}
					if (ls[8] == 'y')
					{
						delete = true;
						continue;
					}
					if (ls[8] == 'n')
					{
						delete = false;
						continue;
					}
					WrongParam(ls);
					return;
				}
				else if (ls.StartsWith("/l:"))
				{
					if (ls.Length != 4)
					{
						WrongParam(ls);
						return;
					}
					if (ls[3] == 'y')
					{
						l = true;
						continue;
					}
					if (ls[3] == 'n')
					{
						l = false;
						continue;
					}
					WrongParam(ls);
					return;
				}
				else if (ls.StartsWith("/p:"))
				{
					if (ls.Length == 3)
					{
						WrongParam(ls);
						return;
					}
					p = ls.Substring(3);
				}
				else if (ls.StartsWith("/a:"))
				{
					if (ls.Length != 4)
					{
						WrongParam(ls);
						return;
					}
					if (ls[3] == 'y')
					{
						a = true;
						continue;
					}
					if (ls[3] == 'n')
					{
						a = false;
						continue;
					}
					WrongParam(ls);
					return;
				}
				else if (ls.StartsWith("/f:"))
				{
					if (ls.Length != 4)
					{
						WrongParam(ls);
						return;
					}
					if (ls[3] == 'y')
					{
						f = false;
						continue;
					}
					if (ls[3] == 'n')
					{
						f = true;
						continue;
					}
					WrongParam(ls);
					return;
				}
				else if (ls.StartsWith("/search:"))
				{
					if (ls.Length == 8)
					{
						WrongParam(ls);
						return;
					}
					// Only the exact value "/search:f" (length 9) maps to an empty search string.
					// Any other value, such as "*.txt" or "f*", is passed on as the pattern.
					if (ls.Length == 9 && ls[8] == 'f')
					{
						search = "";
					}
					else
					{
						search = ls.Substring(8);
					}
				}
				else
				{
					WrongParam(ls);
					return;
				}
			}
			if (s == null)
			{
				ShowUsage();
				System.Console.WriteLine("\nエラー: コピー元(送り側)が必要です。");
				return;
			}
			if (t == null)
			{
				ShowUsage();
				System.Console.WriteLine("\nエラー: コピー先(受け側)が必要です。");
				return;
			}
			// Log path checks run only when logging is on and a path was given. An existing file
			// or a folder is refused, and the parent folder must exist. GetFullPath throws on a
			// malformed path, and the catch reports the same missing-folder message.
			if (l && p != "")
			{
				if (File.Exists(p))
				{
					System.Console.WriteLine("エラー: ファイルが既に存在しています。");
					return;
				}
				if (Directory.Exists(p))
				{
					System.Console.WriteLine("エラー: ログの保存ファイル名が必要です。");
					return;
				}
				try
				{
					if (!Directory.Exists(Path.GetDirectoryName(Path.GetFullPath(p))))
					{
						System.Console.WriteLine("エラー: ログの保存フォルダが存在しません。");
						return;
					}
				}
				catch
				{
					System.Console.WriteLine("エラー: ログの保存フォルダが存在しません。");
					return;
				}
			}
			// A source may be a file or a folder. Each entry is replaced in place by its full
			// path, so CopyEx receives absolute paths.
			for (int j = 0; j < s.Length; j++)
			{
				if (!Directory.Exists(s[j]) && !File.Exists(s[j]))
				{
					System.Console.WriteLine("エラー: 存在しないコピー元が指定されました。");
					return;
				}
				try
				{
					s[j] = Path.GetFullPath(s[j]);
				}
				catch
				{
					System.Console.WriteLine("エラー: 認識できないコピー元が指定されました。");
					return;
				}
			}
			// A destination must be an existing folder, so a path naming a file is rejected here.
			for (int k = 0; k < t.Length; k++)
			{
				if (!Directory.Exists(t[k]))
				{
					System.Console.WriteLine("エラー: 存在しないコピー先が指定されました。");
					return;
				}
				try
				{
					t[k] = Path.GetFullPath(t[k]);
				}
				catch
				{
					System.Console.WriteLine("エラー: 認識できないコピー先が指定されました。");
					return;
				}
			}
			// The five Y/N switches are packed in the fixed order m, o, skip, c, i.
			char[] ssw = new char[5];
			ssw[0] = m;
			ssw[1] = o;
			ssw[2] = skip;
			ssw[3] = c;
			ssw[4] = i;
			CopyEx ce = new CopyEx(s, t, false, ssw, delete, l, p, a, f, search);
			ce.StartCopy();
		}
		#region helpers

		/// <summary>
		/// パラメータの間違いを表示するヘルパメソッド
		/// </summary>
		static private void WrongParam(string s)
		{
			// Usage is printed first so that the offending argument appears as the last line.
			ShowUsage();
			System.Console.WriteLine("\nエラー: 認識できないパラメータが指定されました -> " + s);
		}

		/// <summary>
		/// 使い方を表示するヘルパメソッド
		/// </summary>
		static private void ShowUsage()
		{
			System.Console.WriteLine("使用法:");
			System.Console.WriteLine("/S:             コピー元ファイル(またはフォルダ) 複数指定可 区切り(/)");
			System.Console.WriteLine("/D:             コピー先フォルダ 複数指定可 区切り(/)");
			System.Console.WriteLine("/M:[Y/N]        エラー発生時メッセージ表示する(Y)／しない(N)");
			System.Console.WriteLine("/O:[Y/N]        上書き確認画面表示なしで無条件上書きする(Y)／しない(N)");
			System.Console.WriteLine("/SKIP:[Y/N]     同じファイル名のファイルは上書きしないでスキップする(Y)／しない(N)");
			System.Console.WriteLine("/C:[Y/N]        エラー発生時でも処理を続ける(Y)／続けない(N)");
			System.Console.WriteLine("/I:[Y/N]        上書きは差分(Y)／完全(N)");
			System.Console.WriteLine("/DELETE:[Y/N]   コピー後、コピー元のファイルを削除する(Y)／しない(N)");
			System.Console.WriteLine("/L:[Y/N]        ログを出力する(Y)／しない(N)");
			System.Console.WriteLine("/P:             ログファイルへのパス");
			System.Console.WriteLine("/A:[Y/N]        属性もコピーする(Y)しない(N)");
			System.Console.WriteLine("/F:[Y/N]        進捗画面表示する(Y)／しない(N)");
			// The "f" value described here is the one Main turns into an empty search string.
			System.Console.WriteLine("/Search:        コピーするファイルのパターン文字 すべてのファイル(*) フォルダのみ(f)");
			System.Console.WriteLine("\n/S: /D: は指定必須です、他は指定されなければ、デフォルトが適当されます。");
		}

		#endregion

	}
}
