// A plain stand-in for the script engine's runtime, which cannot be had here. It holds only the
// members that MainClass calls, and in place of running the script it reports what it was handed.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Resources;
using Produire.TypeModel;

namespace Produire {
	public static class RuntimeHelper {
		public static void InitApp() { }
	}

	public class ProduireFile {
		public string FileName;
		public string Text;

		/// <summary>The manifest resource name + "." + fileName of asm as UTF-8 text; null without it.</summary>
		public static ProduireFile Load(Assembly asm, string name, string fileName) {
			using (var stream = asm.GetManifestResourceStream(name + "." + fileName)) {
				if (stream == null) return null;
				using (var reader = new StreamReader(stream, System.Text.Encoding.UTF8)) {
					return new ProduireFile { FileName = fileName, Text = reader.ReadToEnd() };
				}
			}
		}
	}

	public class ScriptEngine {
		private static string notifierName;
		private readonly string messageNotifierName = notifierName;

		public string[] ApplicationArguments { get; set; }

		public static void SetMessageNotifierName(string typeName) {
			notifierName = typeName;
		}

		public void SetInvokeControl() { }

		public void LoadAppResource(string name) { }

		public void Run(ProduireFile f, PluginManager pm) {
			foreach (var library in pm.StandardLibraries) {
				Console.WriteLine("standard library: " + library.Key + " = " + library.Value.FullName);
			}
			Console.WriteLine("message notifier: " + messageNotifierName);
			Console.WriteLine("script: " + f.FileName);
			foreach (var arg in ApplicationArguments) {
				Console.WriteLine("argument: " + arg);
			}
			Console.WriteLine(f.Text);
		}
	}
}

namespace Produire.TypeModel {
	public class PluginManager {
		internal readonly Dictionary<string, Assembly> StandardLibraries = new Dictionary<string, Assembly>();

		/// <summary>
		/// The stand-in's assemblies carry no key, so their full names end in PublicKeyToken=null and
		/// MainClass files them under those, yet looks them up under the keys of its resources. So
		/// each bytes entry whose key the list lacks or holds as null is loaded and filed under it.
		/// </summary>
		public static Dictionary<string, Assembly> GetResourceAssemblies(Dictionary<string, Assembly> list) {
			var entry = Assembly.GetEntryAssembly();
			foreach (var name in entry.GetManifestResourceNames()) {
				if (!name.EndsWith(".resources")) continue;
				using (var reader = new ResourceReader(entry.GetManifestResourceStream(name))) {
					foreach (DictionaryEntry item in reader) {
						var key = (string)item.Key;
						list.TryGetValue(key, out var known);
						if (known == null && item.Value is byte[] bytes) {
							list[key] = Assembly.Load(bytes);
						}
					}
				}
			}
			return list;
		}

		public static void LoadBaseLibrary() { }

		public void LoadAsStandard(Assembly asm, string fileName) {
			StandardLibraries[fileName] = asm;
		}
	}
}
