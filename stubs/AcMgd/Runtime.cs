// Stand-in for AutoCAD's Autodesk.AutoCAD.Runtime namespace (AutoCAD cannot be had here):
// command and extension attributes, the runtime exception, registry access and extension loading.
using System;
using System.Reflection;

namespace Autodesk.AutoCAD.Runtime
{
	[Flags]
	public enum CommandFlags { Modal = 0, Transparent = 1, Session = 0x200000 }

	public enum ErrorStatus { OK = 0, InvalidInput = 5, NotApplicable = 6 }

	[AttributeUsage(AttributeTargets.Method)]
	public sealed class CommandMethodAttribute : Attribute
	{
		/// <summary>
		/// Only the global name is kept; the group, localized name id and flags are dropped, while
		/// AutoCAD's attribute exposes them.
		/// </summary>
		public CommandMethodAttribute(string groupName, string globalName, string localizedNameId, CommandFlags flags)
		{
			GlobalName = globalName;
		}

		public string GlobalName { get; }
	}

	[AttributeUsage(AttributeTargets.Assembly)]
	public sealed class ExtensionApplicationAttribute : Attribute
	{
		public ExtensionApplicationAttribute(Type type) { Type = type; }
		public Type Type { get; }
	}

	public interface IExtensionApplication
	{
		void Initialize();
		void Terminate();
	}

	public class Exception : System.Exception
	{
		public Exception(ErrorStatus status, string message) : base(message) { ErrorStatus = status; }
		public ErrorStatus ErrorStatus { get; }
	}

	/// <summary>AutoCAD's registry access, handed on to Microsoft.Win32.Registry (Mono keeps it in files).</summary>
	public sealed class Registry
	{
		public static readonly RegistryKey LocalMachine = new RegistryKey(Microsoft.Win32.Registry.LocalMachine);
	}

	public sealed class RegistryKey : IDisposable
	{
		private readonly Microsoft.Win32.RegistryKey key_;

		internal RegistryKey(Microsoft.Win32.RegistryKey key) { key_ = key; }

		public RegistryKey OpenSubKey(string name, bool writable)
		{
			Microsoft.Win32.RegistryKey key = key_.OpenSubKey(name, writable);
			return key == null ? null : new RegistryKey(key);
		}

		public string[] GetValueNames() { return key_.GetValueNames(); }
		public object GetValue(string name) { return key_.GetValue(name); }
		public void Dispose() { key_.Dispose(); }
	}

	public static class ExtensionLoader
	{
		/// <summary>Loads the assembly and runs its ExtensionApplication's Initialize.</summary>
		public static void Load(string path)
		{
			Assembly assembly = Assembly.LoadFrom(path);
			var attribute = assembly.GetCustomAttribute<ExtensionApplicationAttribute>();
			if (attribute != null)
				((IExtensionApplication)Activator.CreateInstance(attribute.Type)).Initialize();
		}
	}

	public static class SystemObjects
	{
		public static readonly DynamicLinker DynamicLinker = new DynamicLinker();
	}

	public sealed class DynamicLinker
	{
		/// <summary>
		/// A fixed locale here, where AutoCAD reports the running product's.
		/// </summary>
		public int ProductLcid => 1033;
	}
}
