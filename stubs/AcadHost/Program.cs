// Stand-in for AutoCAD the program (AutoCAD cannot be had here): opens a plain text drawing, shows a
// main window, loads the AcLayer plug-in and runs the command line read from standard input.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using AcadApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace AcadHost
{
	public static class Program
	{
		private static readonly Dictionary<string, MethodInfo> commands_ = new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);
		private static readonly Dictionary<Type, object> instances_ = new Dictionary<Type, object>();
		private static Form main_;
		private static bool bBusy_;

		[STAThread]
		public static int Main(string[] args)
		{
			if (args.Length != 1)
			{
				Console.Error.WriteLine("usage: AcadHost <drawing file>");
				return 2;
			}
			Open(args[0]);
			LoadPlugIn();
			RunPending();
			new Thread(() =>
			{
				string line;
				while (null != (line = Console.ReadLine()))
					CommandLine.Typed.Add(line);
				CommandLine.Typed.CompleteAdding();
			}) { IsBackground = true }.Start();

			var timer = new System.Windows.Forms.Timer { Interval = 50 };
			timer.Tick += (s, e) =>
			{
				if (System.Windows.Forms.Application.OpenForms.Cast<Form>().Any(f => f.Modal))
					return;		// no command line while a modal dialog shows
				string line = null;
				if (!bBusy_ && CommandLine.Pending.Count > 0)
					line = CommandLine.Pending.Dequeue();
				if (bBusy_ || (null == line && !CommandLine.Typed.TryTake(out line)))
				{
					if (CommandLine.Typed.IsCompleted && !bBusy_)
						line = "QUIT";
					else
						return;
				}
				if (!Execute(line))
					timer.Stop();
			};
			timer.Start();
			System.Windows.Forms.Application.Run(main_);
			return 0;
		}

		/// <summary>Makes the drawing the active document.</summary>
		public static void Open(string drawing)
		{
			AcadApp.DocumentManager.MdiActiveDocument = new Document(Database.Read(drawing));
			instances_.Clear();
			if (null == main_)
			{
				main_ = new Form { Text = "AcadHost", Width = 900, Height = 600 };
				AcadApp.MainWindow = new Autodesk.AutoCAD.Windows.Window(main_.Handle);
			}
			main_.Text = "AcadHost - " + Path.GetFileName(drawing);
		}

		/// <summary>Loads the plug-in beside this program and finds its commands.</summary>
		public static void LoadPlugIn()
		{
			string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AcLayer.dll");
			ExtensionLoader.Load(path);
			foreach (MethodInfo method in Assembly.LoadFrom(path).GetTypes().SelectMany(t => t.GetMethods()))
			{
				var attribute = method.GetCustomAttribute<CommandMethodAttribute>();
				if (null != attribute)
					commands_[attribute.GlobalName] = method;
			}
		}

		/// <summary>Runs one command line, then the lines it queued. False after QUIT.</summary>
		public static bool Execute(string line)
		{
			Console.WriteLine("Command: " + line);
			string[] words = line.Trim().Split(new[] { ' ' }, 2);
			MethodInfo method;
			bBusy_ = true;
			try
			{
				if (words[0].Equals("QUIT", StringComparison.OrdinalIgnoreCase))
				{
					AcadApp.Quit();
					System.Windows.Forms.Application.Exit();
					return false;
				}
				if (commands_.TryGetValue(words[0], out method))
				{
					object instance;
					if (!instances_.TryGetValue(method.DeclaringType, out instance))
						instances_[method.DeclaringType] = instance = Activator.CreateInstance(method.DeclaringType);
					method.Invoke(instance, null);
				}
				else if (2 == words.Length)
					AcadApp.SetSystemVariable(words[0], words[1].Trim());
				else
					Console.WriteLine(words[0].ToUpperInvariant() + " = " + AcadApp.GetSystemVariable(words[0]));
			}
			catch (Autodesk.AutoCAD.Runtime.Exception)
			{
				// not a system variable: a line for AutoCAD itself (-LAYER, -VPLAYER, ...), left alone here
			}
			catch (System.Exception e)
			{
				Console.WriteLine("Error: " + (e.InnerException ?? e).Message);
			}
			finally
			{
				bBusy_ = false;
			}
			RunPending();
			return true;
		}

		private static void RunPending()
		{
			while (CommandLine.Pending.Count > 0)
				Execute(CommandLine.Pending.Dequeue());
		}
	}
}
