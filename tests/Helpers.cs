using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LanmeRia.Tests
{
	/// <summary>
	/// A fresh working folder for each test, the program's files beside the test host (as they lie
	/// beside LanmeRia.exe), access to the forms' controls, and a pump for their timers.
	/// </summary>
	static class Helpers
	{
		public static readonly string BinDir = AppDomain.CurrentDomain.BaseDirectory;

		public static string NewWorkFolder()
		{
			string dir = Path.Combine(Path.GetTempPath(), "lanmeria-" + Guid.NewGuid().ToString("N").Substring(0, 8));
			Directory.CreateDirectory(dir);
			Directory.SetCurrentDirectory(dir);
			foreach (string f in new[] { "devices.ini", "nvmdebugger.exe", "libkernel32.so" })
			{
				string target = Path.Combine(Application.StartupPath, f);
				if (!File.Exists(target) || File.GetLastWriteTimeUtc(target) < File.GetLastWriteTimeUtc(Path.Combine(BinDir, f)))
					File.Copy(Path.Combine(BinDir, f), target, true);
			}
			return dir;
		}

		public static T Get<T>(object o, string name)
		{
			return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(o);
		}

		public static object Call(object o, string name, params object[] args)
		{
			for (Type t = o.GetType(); t != null; t = t.BaseType)
			{
				MethodInfo m = t.GetMethod(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
				if (m != null)
					return m.Invoke(o, args);
			}
			throw new MissingMethodException(name);
		}

		public static void Pump(int ms)
		{
			Stopwatch w = Stopwatch.StartNew();
			while (w.ElapsedMilliseconds < ms)
			{
				Application.DoEvents();
				Thread.Sleep(10);
			}
		}

		public static bool WaitFor(Func<bool> condition, int ms = 5000)
		{
			Stopwatch w = Stopwatch.StartNew();
			while (!condition())
			{
				if (w.ElapsedMilliseconds > ms)
					return false;
				Application.DoEvents();
				Thread.Sleep(10);
			}
			return true;
		}

		public static frmDisplay OpenDisplay(string simulationIni = "")
		{
			File.WriteAllText("Simulation_1.dat", simulationIni);
			frmDisplay f = new frmDisplay();
			frmDisplay.MainDisplay = f;
			frmDisplay.EmulationOn = false;
			f.Show();
			Pump(300);
			return f;
		}

		public static void Close(Form f)
		{
			f.Close();
			f.Dispose();
			Pump(100);
		}

		/// <summary>Runs the action and answers every message box it shows; returns their texts.</summary>
		public static List<string> AnswerMessageBoxes(Action action)
		{
			List<string> texts = new List<string>();
			System.Windows.Forms.Timer t = new System.Windows.Forms.Timer();
			t.Interval = 50;
			t.Tick += delegate
			{
				foreach (Form f in Application.OpenForms)
				{
					FieldInfo text = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
					if (text != null && f.Visible)
					{
						texts.Add((string)text.GetValue(f));
						f.Close();
						break;
					}
				}
			};
			t.Start();
			try
			{
				action();
				Pump(100);
			}
			finally
			{
				t.Dispose();
			}
			return texts;
		}

		/// <summary>Starts the unit's simulator stand-in in the working folder, as Run does.</summary>
		public static Process StartUnit(params string[] args)
		{
			ProcessStartInfo si = new ProcessStartInfo(Path.Combine(BinDir, "nvmdebugger.exe"), "-startedbysim " + string.Join(" ", args));
			si.UseShellExecute = false;
			si.RedirectStandardOutput = true;
			si.WorkingDirectory = Directory.GetCurrentDirectory();
			return Process.Start(si);
		}

		/// <summary>Starts LanmeRia.exe itself under Mono in the working folder.</summary>
		public static Process StartProgram(params string[] args)
		{
			ProcessStartInfo si = new ProcessStartInfo("mono", "\"" + Path.Combine(BinDir, "LanmeRia.exe") + "\" " + string.Join(" ", args));
			si.UseShellExecute = false;
			si.WorkingDirectory = Directory.GetCurrentDirectory();
			si.EnvironmentVariables["MONO_IOMAP"] = "all";
			return Process.Start(si);
		}

		public static string BlockName()
		{
			return "MCX" + Directory.GetCurrentDirectory() + "_1";
		}

		/// <summary>
		/// The bytes of this folder's shared block, at TEmulationIO's offsets (after
		/// TSharedMemory's 8-byte header); the kernel32 stand-in keeps the block in /dev/shm.
		/// </summary>
		public static byte[] Block(string name)
		{
			using (FileStream f = BlockFile(name))
			{
				byte[] b = new byte[f.Length - 8];
				f.Seek(8, SeekOrigin.Begin);
				f.Read(b, 0, b.Length);
				return b;
			}
		}

		/// <summary>Writes bytes into the block as the unit would.</summary>
		public static void Poke(string name, int offset, params byte[] data)
		{
			using (FileStream f = BlockFile(name))
			{
				f.Seek(8 + offset, SeekOrigin.Begin);
				f.Write(data, 0, data.Length);
			}
		}

		static FileStream BlockFile(string name)
		{
			name = name.Replace("\\", "").Replace(":", "").Replace(" ", "");
			return new FileStream("/dev/shm/" + name.Replace('/', '_'), FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
		}
	}
}
