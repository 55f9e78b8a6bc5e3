/*
 * Runs the program's entry point in-process with command-line style arguments, then checks what it
 * prints and what it leaves on disk. Each test gets a fresh scratch folder as the current
 * directory, holding a.txt, docs/d.txt, docs/d.log, docs/sub/s.txt and empty out1 and out2.
 * Dispose removes that folder again. Run swaps console output and input so that prompts can be
 * answered and messages inspected. Parallel runs are off because the current directory and the
 * console are shared by the whole process.
 */
using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Dalvalor.Sample.Tests
{
	/// <summary>
	/// cpExを利用者と同じように引数で実行するテストです。
	/// </summary>
	public class CpExTests : IDisposable
	{
		private string home = Directory.GetCurrentDirectory();
		/// <summary>
		/// A new GUID per test instance gives each test its own folder.
		/// </summary>
		private string scratch = Path.Combine(Path.GetTempPath(), "cpex" + Guid.NewGuid().ToString("n"));

		public CpExTests()
		{
			Directory.CreateDirectory(scratch);
			// The files below use relative paths, so they land in scratch.
			Directory.SetCurrentDirectory(scratch);
			File.WriteAllText("a.txt", "a");
			Directory.CreateDirectory("docs/sub");
			File.WriteAllText("docs/d.txt", "d");
			File.WriteAllText("docs/d.log", "l");
			File.WriteAllText("docs/sub/s.txt", "s");
			Directory.CreateDirectory("out1");
			Directory.CreateDirectory("out2");
		}

		public void Dispose()
		{
			// The current directory is moved out of scratch before scratch is deleted.
			Directory.SetCurrentDirectory(home);
			Directory.Delete(scratch, true);
		}

		/// <summary>
		/// プログラムを実行し、表示された文字列を返します。inputはコンソールへの入力です。
		/// </summary>
		private static string Run(string input, params string[] args)
		{
			StringWriter output = new StringWriter();
			// The console is not restored afterwards; each Run replaces both streams again.
			Console.SetOut(output);
			Console.SetIn(new StringReader(input));
			// The argument array is wrapped in an object array so it arrives as the entry point's
			// single string[] parameter.
			typeof(DalvalorTools.CopyEx).Assembly.EntryPoint.Invoke(null, new object[] { args });
			return output.ToString();
		}

		[Fact]
		public void UsageAndArgumentErrors()
		{
			Assert.Contains("使用法:", Run(""));
			// Each call is expected to fail before copying, which the still-empty out1 then
			// confirms.
			Assert.Contains("認識できないパラメータ", Run("", "/s:a.txt", "/d:out1", "/x:y"));
			Assert.Contains("コピー先(受け側)が必要です", Run("", "/s:a.txt"));
			Assert.Contains("存在しないコピー元", Run("", "/s:b.txt", "/d:out1"));
			Assert.Empty(Directory.GetFileSystemEntries("out1"));
		}

		[Fact]
		public void CopiesFilesAndFoldersIntoEveryTarget()
		{
			// One /s: value lists several sources and one /d: value several targets, separated by
			// slashes.
			Run("", "/s:a.txt/docs", "/d:out1/out2", "/search:*.txt");
			foreach (string t in new string[] { "out1", "out2" })
			{
				Assert.Equal("a", File.ReadAllText(t + "/a.txt"));
				Assert.Equal("d", File.ReadAllText(t + "/docs/d.txt"));
				Assert.Equal("s", File.ReadAllText(t + "/docs/sub/s.txt"));
				Assert.False(File.Exists(t + "/docs/d.log"));
			}
			Directory.Delete("out1", true);
			Directory.CreateDirectory("out1");
			// Pattern "f" matches no file, yet a.txt, given directly, is still copied, and the
			// folder tree is still built without files.
			Run("", "/s:a.txt/docs", "/d:out1", "/search:f");
			Assert.True(File.Exists("out1/a.txt"));
			Assert.True(Directory.Exists("out1/docs/sub"));
			Assert.Empty(Directory.GetFiles("out1/docs", "*", SearchOption.AllDirectories));
		}

		[Fact]
		public void DeleteMovesWhatWasCopied()
		{
			// Moves every .txt file; docs/sub ends empty and is removed, while docs keeps d.log
			// and stays.
			Run("", "/s:a.txt/docs", "/d:out1", "/search:*.txt", "/delete:y");
			Assert.True(File.Exists("out1/docs/sub/s.txt"));
			Assert.False(File.Exists("a.txt"));
			Assert.False(File.Exists("docs/d.txt"));
			Assert.False(Directory.Exists("docs/sub"));
			Assert.True(File.Exists("docs/d.log"));
		}

		[Fact]
		public void LogGoesToNewFileOnly()
		{
			Run("", "/s:a.txt", "/d:out1", "/p:log.txt");
			Assert.Contains("out1/a.txt", File.ReadAllText("log.txt"));
			// An existing log file is expected to be rejected with an error before anything is
			// copied.
			Assert.Contains("エラー: ファイルが既に存在しています。", Run("", "/s:a.txt", "/d:out2", "/p:./log.txt"));
			Assert.False(File.Exists("out2/a.txt"));
		}

		[Fact]
		public void AttributesAreCopiedOnlyWithA()
		{
			File.SetAttributes("a.txt", FileAttributes.ReadOnly);
			Run("", "/s:a.txt", "/d:out1", "/a:y");
			// a.txt is read-only here, so /a:n must clear that flag on the copy.
			Run("", "/s:a.txt", "/d:out2", "/a:n");
			Assert.True((File.GetAttributes("out1/a.txt") & FileAttributes.ReadOnly) != 0);
			Assert.True((File.GetAttributes("out2/a.txt") & FileAttributes.ReadOnly) == 0);
		}

		[Fact]
		public void ProgressCountsFiles()
		{
			// Without /search every file counts, so the four scratch files give a total of 4; /l:n
			// keeps log lines off the console.
			string output = Run("", "/s:a.txt/docs", "/d:out1", "/f:y", "/l:n");
			Assert.Contains("進捗 1/4: " + Path.GetFullPath("a.txt"), output);
			Assert.Contains("進捗 4/4: ", output);
		}

		[Fact]
		public void ExistingFilesFollowSkipIncrementalAndOverwrite()
		{
			File.WriteAllText("out1/a.txt", "o");
			File.SetLastWriteTimeUtc("out1/a.txt", new DateTime(2001, 1, 1));
			// Skip wins over overwrite, and a skipped file counts as not copied, so /delete keeps
			// the source.
			Run("", "/s:a.txt", "/d:out1", "/skip:y", "/o:y", "/delete:y");
			Assert.Equal("o", File.ReadAllText("out1/a.txt"));
			Assert.True(File.Exists("a.txt"));
			// Without /o the program asks, and the input string supplies the answer.
			Run("n", "/s:a.txt", "/d:out1");
			Assert.Equal("o", File.ReadAllText("out1/a.txt"));
			Run("y", "/s:a.txt", "/d:out1");
			Assert.Equal("a", File.ReadAllText("out1/a.txt"));
			File.WriteAllText("out1/a.txt", "o");
			// Equal one-byte sizes and equal write times make the target look unchanged, so it is
			// kept even with /o:y until /i:n turns that check off.
			File.SetLastWriteTimeUtc("out1/a.txt", File.GetLastWriteTimeUtc("a.txt"));
			Run("", "/s:a.txt", "/d:out1", "/o:y");
			Assert.Equal("o", File.ReadAllText("out1/a.txt"));
			Run("", "/s:a.txt", "/d:out1", "/o:y", "/i:n");
			Assert.Equal("a", File.ReadAllText("out1/a.txt"));
		}

		[Fact]
		public void CopyErrorsAreShownAndStopUnlessContinue()
		{
			File.WriteAllText("c.txt", "c");
			// Folders named a.txt in the targets make copying the file a.txt fail.
			Directory.CreateDirectory("out1/a.txt");
			Directory.CreateDirectory("out2/a.txt");
			// /c:y continues past the error and /m:n hides it, so c.txt is still copied.
			string output = Run("", "/s:a.txt/c.txt", "/d:out1", "/c:y", "/m:n", "/l:n");
			Assert.DoesNotContain("エラー: ", output);
			Assert.True(File.Exists("out1/c.txt"));
			// By default the first error stops the run, so c.txt, listed after a.txt, is never
			// copied.
			output = Run("", "/s:a.txt/c.txt", "/d:out2", "/l:n");
			Assert.Contains("エラー: " + Path.GetFullPath("a.txt"), output);
			Assert.False(File.Exists("out2/c.txt"));
		}
	}
}
