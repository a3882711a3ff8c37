// Stand-in for AutoCAD's application, document, editor, colour and profile API (AutoCAD cannot be had
// here). System variables live in one table; the command line is a queue the host program fills from
// standard input; the profile is a plain text file named by ACAD_PROFILE (else ~/.acadhost-profile).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Windows;

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
	public static class Application
	{
		/// <summary>
		/// Only these seven variables exist in this stub; any other name throws from
		/// GetSystemVariable, whereas AutoCAD knows all of its system variables.
		/// </summary>
		private static readonly Dictionary<string, object> sysvars_ = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
		{
			{ "LAYERDLGMODE", (short)1 }, { "TILEMODE", (short)1 }, { "CVPORT", (short)2 }, { "CLAYER", "0" },
			{ "PSTYLEMODE", (short)1 }, { "LAYERMANAGERSTATE", (short)0 }, { "CLEANSCREENSTATE", (short)0 },
		};

		static Application()
		{
			// AutoCAD's process has WPF, which registers the pack: URIs that name the plug-in's art
			if (!UriParser.IsKnownScheme("pack"))
				UriParser.Register(new GenericUriParser(GenericUriParserOptions.GenericAuthority), "pack", -1);
		}

		public static DocumentCollection DocumentManager { get; } = new DocumentCollection();
		public static Window MainWindow { get; set; }
		public static UserConfigurationManager UserConfigurationManager { get; } = new UserConfigurationManager();

		public static event SystemVariableChangedEventHandler SystemVariableChanged;
		public static event EventHandler QuitWillStart;
		public static event BeginQuitEventHandler BeginQuit;

		public static object GetSystemVariable(string name)
		{
			object value;
			if (!sysvars_.TryGetValue(name, out value))
				throw new Runtime.Exception(ErrorStatus.InvalidInput, "Unknown system variable " + name);
			return value;
		}

		/// <summary>Sets a known system variable, kept in the type it has, and raises SystemVariableChanged.</summary>
		public static void SetSystemVariable(string name, object value)
		{
			object old = GetSystemVariable(name);
			sysvars_[name] = Convert.ChangeType(value, old.GetType());
			SystemVariableChanged?.Invoke(null, new SystemVariableChangedEventArgs(name.ToUpperInvariant(), !Equals(old, sysvars_[name])));
		}

		/// <summary>What QUIT does: QuitWillStart, then BeginQuit.</summary>
		public static void Quit()
		{
			QuitWillStart?.Invoke(null, EventArgs.Empty);
			BeginQuit?.Invoke(null, new BeginQuitEventArgs());
		}
	}
}

namespace Autodesk.AutoCAD.ApplicationServices
{
	/// <summary>The members of AutoCAD's Application that the plug-in calls unqualified; forwards to Core.</summary>
	public static class Application
	{
		public static object GetSystemVariable(string name) { return Core.Application.GetSystemVariable(name); }
		public static UserConfigurationManager UserConfigurationManager => Core.Application.UserConfigurationManager;
	}

	public class SystemVariableChangedEventArgs : EventArgs
	{
		public SystemVariableChangedEventArgs(string name, bool changed) { Name = name; Changed = changed; }
		public string Name { get; }
		public bool Changed { get; }
	}

	public delegate void SystemVariableChangedEventHandler(object sender, SystemVariableChangedEventArgs e);

	public class BeginQuitEventArgs : EventArgs { }

	public delegate void BeginQuitEventHandler(object sender, BeginQuitEventArgs e);

	/// <summary>The command line: lines queued by SendStringToExecute run before the typed ones.</summary>
	public static class CommandLine
	{
		public static readonly Queue<string> Pending = new Queue<string>();
		public static readonly BlockingCollection<string> Typed = new BlockingCollection<string>();

		/// <summary>The next line to run, or null when the input has ended.</summary>
		public static string Next()
		{
			if (Pending.Count > 0)
				return Pending.Dequeue();
			string line;
			return Typed.TryTake(out line, -1) ? line : null;
		}
	}

	public class DocumentCollection
	{
		public Document MdiActiveDocument { get; set; }
	}

	public class Document
	{
		public Document(Database db) { Database = db; }

		public Database Database { get; }
		public Editor Editor { get; } = new Editor();
		public TransactionManager TransactionManager => Database.TransactionManager;
		public DocumentLock LockDocument() { return new DocumentLock(); }

		/// <summary>
		/// In this stub the command is only split at newlines and queued for CommandLine.Next. The
		/// activate, wrapUpInactiveDoc and echoCommand arguments are ignored, whereas AutoCAD
		/// honours them.
		/// </summary>
		public void SendStringToExecute(string command, bool activate, bool wrapUpInactiveDoc, bool echoCommand)
		{
			string[] lines = command.Split('\n');
			foreach (string line in lines.Take(command.EndsWith("\n") ? lines.Length - 1 : lines.Length))
				CommandLine.Pending.Enqueue(line);
		}
	}

	/// <summary>
	/// No lock is taken and Dispose does nothing in this stub, unlike AutoCAD, where LockDocument
	/// locks the document until the lock is disposed.
	/// </summary>
	public sealed class DocumentLock : IDisposable
	{
		public void Dispose() { }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ConfigurationSectionNameAttribute : Attribute
	{
		public ConfigurationSectionNameAttribute(string name) { Name = name; }
		public string Name { get; }
	}

	public interface IConfigurationSection : IDisposable
	{
		IConfigurationSection OpenSubsection(string name);
		IConfigurationSection CreateSubsection(string name);
		bool ContainsSubsection(string name);
		object ReadProperty(string name, object defaultValue);
		void WriteProperty(string name, object value);
	}

	/// <summary>The user's profile: "section/path|property=value" lines in one text file.</summary>
	public class UserConfigurationManager
	{
		private string path_;
		private readonly List<string> sections_ = new List<string>();
		private readonly Dictionary<string, string> values_ = new Dictionary<string, string>();

		public IConfigurationSection OpenCurrentProfile() { return Open("Profile"); }

		public IConfigurationSection OpenDialogSection(object dialog)
		{
			var attribute = (ConfigurationSectionNameAttribute)Attribute.GetCustomAttribute(dialog.GetType(), typeof(ConfigurationSectionNameAttribute));
			return Open("Profile/Dialogs/" + (attribute?.Name ?? dialog.GetType().Name));
		}

		private IConfigurationSection Open(string section)
		{
			string path = Environment.GetEnvironmentVariable("ACAD_PROFILE") ??
				Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".acadhost-profile");
			if (path != path_)
			{
				path_ = path;
				sections_.Clear();
				values_.Clear();
				foreach (string line in File.Exists(path) ? File.ReadAllLines(path) : new string[0])
				{
					int bar = line.IndexOf('|'), eq = line.IndexOf('=');
					if (eq < 0)
						sections_.Add(line.Substring(0, bar));
					else
						values_[line.Substring(0, eq)] = line.Substring(eq + 1);
				}
			}
			Add(section);
			return new Section(this, section);
		}

		private void Add(string section)
		{
			if (!sections_.Contains(section))
			{
				sections_.Add(section);
				Save();
			}
		}

		private void Save()
		{
			File.WriteAllLines(path_, sections_.Select(s => s + "|").Concat(values_.Select(kv => kv.Key + "=" + kv.Value)));
		}

		private sealed class Section : IConfigurationSection
		{
			private readonly UserConfigurationManager owner_;
			private readonly string path_;

			public Section(UserConfigurationManager owner, string path) { owner_ = owner; path_ = path; }

			public IConfigurationSection OpenSubsection(string name) { return CreateSubsection(name); }

			public IConfigurationSection CreateSubsection(string name)
			{
				owner_.Add(path_ + "/" + name);
				return new Section(owner_, path_ + "/" + name);
			}

			public bool ContainsSubsection(string name) { return owner_.sections_.Contains(path_ + "/" + name); }

			public object ReadProperty(string name, object defaultValue)
			{
				string value;
				if (!owner_.values_.TryGetValue(path_ + "|" + name, out value))
					return defaultValue;
				return defaultValue == null ? value : Convert.ChangeType(value, defaultValue.GetType());
			}

			public void WriteProperty(string name, object value)
			{
				owner_.values_[path_ + "|" + name] = Convert.ToString(value);
				owner_.Save();
			}

			public void Dispose() { }
		}
	}
}

namespace Autodesk.AutoCAD.EditorInput
{
	public enum PromptStatus { None = 5000, OK = 5100, Cancel = -5002 }

	public class PromptStringOptions
	{
		public PromptStringOptions(string message) { Message = message; }
		public string Message { get; }
		public bool AllowSpaces { get; set; }
	}

	public class PromptResult
	{
		internal PromptResult(PromptStatus status, string result) { Status = status; StringResult = result; }
		public PromptStatus Status { get; }
		public string StringResult { get; }
	}

	public class Editor
	{
		/// <summary>Prints the prompt and takes the next line of the command line.</summary>
		public PromptResult GetString(PromptStringOptions options)
		{
			Console.Write(options.Message.TrimStart('\n'));
			string line = ApplicationServices.CommandLine.Next();
			Console.WriteLine(line);
			if (line == null)
				return new PromptResult(PromptStatus.Cancel, "");
			return new PromptResult(PromptStatus.OK, options.AllowSpaces ? line : line.Split(' ')[0]);
		}

		public void WriteMessage(string message) { Console.WriteLine(message.TrimStart('\n')); }
	}
}

namespace Autodesk.AutoCAD.Colors
{
	public enum ColorMethod { ByLayer = 0xC0, ByBlock = 0xC1, ByColor = 0xC2, ByAci = 0xC3, None = 0xC8 }

	public sealed class Color : IComparable
	{
		private static readonly string[] names_ = { "black", "red", "yellow", "green", "cyan", "blue", "magenta", "white" };

		private readonly int rgb_;

		private Color(ColorMethod method, short index, int rgb = 0) { ColorMethod = method; ColorIndex = index; rgb_ = rgb; }

		public static Color FromColorIndex(ColorMethod method, short index) { return new Color(method, index); }
		public static Color FromRgb(byte red, byte green, byte blue) { return new Color(ColorMethod.ByColor, 0, red << 16 | green << 8 | blue); }
		public ColorMethod ColorMethod { get; }
		public short ColorIndex { get; }
		public bool IsByColor => ColorMethod == ColorMethod.ByColor;
		public byte Red => (byte)(rgb_ >> 16);
		public byte Green => (byte)(rgb_ >> 8);
		public byte Blue => (byte)rgb_;

		public int CompareTo(object obj)
		{
			Color other = (Color)obj;
			return ColorMethod != other.ColorMethod ? ColorMethod.CompareTo(other.ColorMethod)
				: ColorIndex != other.ColorIndex ? ColorIndex.CompareTo(other.ColorIndex) : rgb_.CompareTo(other.rgb_);
		}

		public override bool Equals(object obj) { return obj is Color && CompareTo(obj) == 0; }
		public override int GetHashCode() { return ColorIndex; }

		public override string ToString()
		{
			if (ColorMethod == ColorMethod.ByLayer || ColorMethod == ColorMethod.ByBlock)
				return ColorMethod.ToString();
			if (IsByColor)
				return Red + "," + Green + "," + Blue;
			return ColorIndex > 0 && ColorIndex < names_.Length ? names_[ColorIndex] : ColorIndex.ToString();
		}
	}
}
