/*
 * Starts a Windows Forms application that runs a Produire script stored in this program's own
 * resources. The static constructor loads four library assemblies from embedded resource bytes
 * into the shared list, keyed by full name, and registers Resolve so that later assembly requests
 * are answered from that list. Main then calls RunCode, which hands the list to PluginManager and
 * loads the four assemblies as standard plugins. It then builds a ScriptEngine and runs the script
 * file if it can be loaded.
 */
using System;
using Produire;

/// <summary>
/// 起動クラス
/// </summary>
internal partial class MainClass {
	#region 宣言

	/// <summary>スクリプトエンジン</summary>
	private static ScriptEngine se;
	/// <summary>
	/// AssemblyResolveが必要とするリスト
	/// </summary>
	public static System.Collections.Generic.Dictionary<string, System.Reflection.Assembly> list = new System.Collections.Generic.Dictionary<string, System.Reflection.Assembly>();

	//リソースマネージャー
	private static System.Resources.ResourceManager rm = new System.Resources.ResourceManager("Dropboxのサムネイルを修復.PApplication", typeof(MainClass).Assembly);
	#endregion
	#region Assemblyの解決

	/// <summary>
	/// Answers an assembly request from the list, or else from a resource whose name equals the
	/// requested full name.
	/// </summary>
	private static System.Reflection.Assembly Resolve(object sender, ResolveEventArgs e) {
		string key = e.Name;
		if (!list.ContainsKey(key)) {
			// The key is set to null before the load is tried, so a failed or repeated request
			// returns null and is not retried.
			list[key] = null;
			//リソースから探す
			try {
				// If no such resource exists, Load throws and the catch leaves the entry null.
				var asm = System.Reflection.Assembly.Load((byte[])rm.GetObject(key));
				// The assembly is stored under its own full name; if that differs from the
				// requested name, the requested key still returns null.
				list[asm.FullName] = asm;
			}
			catch { }
		}
		return list[key];
	}
	#endregion
	#region 例外処理

	/// <summary>
	/// 処理されなかった例外の内容をメッセージボックスで表示する
	/// </summary>
	private static void HandleException(object sender, UnhandledExceptionEventArgs e) {
		System.Windows.Forms.MessageBox.Show(e.ExceptionObject.ToString());
	}
	#endregion

	#region 初期化

	/// <summary>
	/// Runs before Main, because Main is a static member of this class.
	/// </summary>
	static MainClass() {
		AppDomain.CurrentDomain.UnhandledException += HandleException;

		//リソースから必要なアセンブリを作る(メソッドの外に置いておいて事前にロードしておくことで
		//アセンブリに対してデータを取得できるようにする。後、リストアップするトリガ)

		var asm = System.Reflection.Assembly.Load((byte[])rm.GetObject("utopiat.Host, Version=0.1.0.0, Culture=neutral, PublicKeyToken=cdfd51753ea89a11"));
		list[asm.FullName] = asm;
		asm = System.Reflection.Assembly.Load((byte[])rm.GetObject("Produire.Core, Version=0.1.0.0, Culture=neutral, PublicKeyToken=cdfd51753ea89a11"));
		list[asm.FullName] = asm;
		asm = System.Reflection.Assembly.Load((byte[])rm.GetObject("utopiat.Control, Version=1.0.0.0, Culture=neutral, PublicKeyToken=cdfd51753ea89a11"));
		list[asm.FullName] = asm;
		asm = System.Reflection.Assembly.Load((byte[])rm.GetObject("Produire.WinControl, Version=1.0.0.0, Culture=neutral, PublicKeyToken=cdfd51753ea89a11"));
		list[asm.FullName] = asm;

		// The handler is added only after the four entries exist, so Resolve can find them.
		AppDomain.CurrentDomain.AssemblyResolve += Resolve;
	}

	[STAThread]
	public static void Main(string[] args) {
		System.Windows.Forms.Application.EnableVisualStyles();
		System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
		RuntimeHelper.InitApp();
		var execute = new MainClass();
		execute.RunCode(args);
	}
	#endregion

	#region メイン処理
	internal void RunCode(string[] args) {
		//リストから未解決のものを別アセンブリから探して補充する
		list = Produire.TypeModel.PluginManager.GetResourceAssemblies(list);
		// From here on, this handler no longer serves assembly requests.
		AppDomain.CurrentDomain.AssemblyResolve -= Resolve;

		//アセンブリの解決に使う基礎ライブラリをロードする
		Produire.TypeModel.PluginManager.LoadBaseLibrary();
		//プラグインをメモリ上に読み込むクラス
		Produire.TypeModel.PluginManager pm = new Produire.TypeModel.PluginManager();
		//スクリプトエンジンに必要なアセンブリをロードする
		pm.LoadAsStandard(list["utopiat.Host, Version=0.1.0.0, Culture=neutral, PublicKeyToken=cdfd51753ea89a11"], "utopiat.Host.dll");
		pm.LoadAsStandard(list["Produire.Core, Version=0.1.0.0, Culture=neutral, PublicKeyToken=cdfd51753ea89a11"], "Produire.Core.dll");
		pm.LoadAsStandard(list["utopiat.Control, Version=1.0.0.0, Culture=neutral, PublicKeyToken=cdfd51753ea89a11"], "utopiat.Control.dll");
		pm.LoadAsStandard(list["Produire.WinControl, Version=1.0.0.0, Culture=neutral, PublicKeyToken=cdfd51753ea89a11"], "Produire.WinControl.dll");
		//ここより、クラスがTypeManagerを使える

		var asm = System.Reflection.Assembly.GetEntryAssembly();

		// This is an assembly-qualified type name that points into the preloaded
		// Produire.WinControl.
		ScriptEngine.SetMessageNotifierName("Produire.CoreLibrary.WinFormMessageNotifier, Produire.WinControl, Version=1.0.0.0, Culture=neutral, PublicKeyToken=cdfd51753ea89a11");
		//スクリプトエンジンに渡す情報
		se = new ScriptEngine();
		//アプリケーション引数セット
		se.ApplicationArguments = args;
		//Invokeするコントロールセット
		se.SetInvokeControl();
		//スクリプトエンジンにアセンブリテーブルと、基礎AssemblyLoaderを登録する
		se.LoadAppResource("Dropboxのサムネイルを修復.PApplication");

		//rdrxからスクリプトファイルを読み込み
		var f = ProduireFile.Load(asm, "Dropboxのサムネイルを修復", "Dropboxのサムネイルを修復.rdrx");
		// When the script file can't be loaded, nothing runs and the program exits.
		if (f != null) {
			se.Run(f, pm);
		}
	}
	#endregion
}
