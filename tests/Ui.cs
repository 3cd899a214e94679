/*
 * Makes temporary SQLite files and reads a form's private fields through reflection. It raises the
 * protected handlers a click or a drop would, and answers modal dialogs from a timer while a
 * blocking call runs. Answer relies on the WinForms timer ticking inside each modal's message
 * loop, and on private members of the message box and file dialog forms.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Mono.Data.Sqlite;
using Xunit;
using Elbelor.Libs;

// フォームはひとつのスレッドで順に動かす
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// テスト補助 SQLite ファイル作成、フォームの操作、モーダルダイアログへの応答
/// </summary>
static class Ui
{
	/// <summary>
	/// Public and non-public instance members; joined with DeclaredOnly below to search one class
	/// level at a time.
	/// </summary>
	const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

	public static string NewDir()
	{
		// A GUID in N form gives each call its own empty folder, so tests never share files.
		string dir = Path.Combine(Path.GetTempPath(), "sqlreader-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		return dir;
	}

	// 表 emp（主キー id）、インデックス ix_name、ビュー v_emp、２行
	public static string MakeDb()
	{
		string db = Path.Combine(NewDir(), "test.db");
		// The file is created here, since Sql's connection string leaves FailIfMissing off.
		Sql(db, "CREATE TABLE emp(id INTEGER PRIMARY KEY, name TEXT, born DATETIME);"
			+ "CREATE INDEX ix_name ON emp(name); CREATE VIEW v_emp AS SELECT name FROM emp;"
			+ "INSERT INTO emp VALUES(1, 'O''Neil', '2001-02-03'); INSERT INTO emp VALUES(2, 'Sato', '1999-12-31');");
		return db;
	}

	public static object Sql(string db, string sql)
	{
		// A new connection per call, closed on return. The result is the first column of the first
		// row, null for a script without rows, and integers come back as long.
		using (SqliteConnection con = new SqliteConnection("Data Source=" + db))
		using (SqliteCommand cmd = new SqliteCommand(sql, con))
		{
			con.Open();
			return cmd.ExecuteScalar();
		}
	}

	// errlog.xml の行 libolemdb.WriteErrLog と同じ場所
	public static string ErrLogPath { get { return Path.Combine(Application.StartupPath, "errlog.xml"); } }

	public static DataRow LastError()
	{
		Dataset1 ds = new Dataset1();
		ds.ReadXml(ErrLogPath);
		// Reads the whole log and returns its newest row; it throws if the log is missing or has
		// no rows.
		return ds.tblerror.Rows[ds.tblerror.Rows.Count - 1];
	}

	public static frmSqlReader Open(string db)
	{
		frmSqlReader f = new frmSqlReader();
		f.StrDbName = db;
		// Show rather than ShowDialog, so the form loads and the call returns at once.
		f.Show();
		return f;
	}

	public static T Get<T>(object o, string name)
	{
		// Walks from the runtime type up through its bases, because a private field of a base
		// class is not found by asking the derived type.
		for (Type t = o.GetType(); t != null; t = t.BaseType)
		{
			FieldInfo fi = t.GetField(name, All | BindingFlags.DeclaredOnly);
			if (fi != null) return (T)fi.GetValue(o);
		}
		throw new MissingFieldException(name);
	}

	public static void Call(object o, string name, params object[] args)
	{
		for (Type t = o.GetType(); t != null; t = t.BaseType)
		{
			// GetMethod throws if one level declares several overloads with this name.
			MethodInfo mi = t.GetMethod(name, All | BindingFlags.DeclaredOnly);
			if (mi != null) { mi.Invoke(o, args); return; }
		}
		throw new MissingMethodException(name);
	}

	// ツールバーのボタンを押す
	public static void Click(frmSqlReader f, string button)
	{
		// Raises the toolbar's protected OnButtonClick with the named button, as a real click
		// would, so the form's click handler runs.
		Call(Get<ToolBar>(f, "toolBar1"), "OnButtonClick", new ToolBarButtonClickEventArgs(Get<ToolBarButton>(f, button)));
	}

	public static TreeNode Node(frmSqlReader f, string group, string name)
	{
		TreeNode root = Get<TreeView>(f, "treeView1").Nodes[0];
		// First throws if the group or the node is absent.
		return root.Nodes.Cast<TreeNode>().First(n => n.Text == group).Nodes.Cast<TreeNode>().First(n => n.Text == name);
	}

	/// <summary>
	/// Setting DialogResult on a modal form closes it with that result.
	/// </summary>
	public static Action<Form> Press(DialogResult r) { return m => m.DialogResult = r; }

	// ファイルダイアログにファイル名を入れて OK
	public static Action<Form> FileName(frmSqlReader f, string dialog, string path)
	{
		// The dialog is fetched now. The returned action ignores the modal it receives, types the
		// path into the dialog's private name box and presses its open/save button.
		FileDialog d = Get<FileDialog>(f, dialog);
		return m =>
		{
			Get<ComboBox>(d, "fileNameComboBox").Text = path;
			Get<Button>(d, "openSaveButton").PerformClick();
		};
	}

	/// <summary>
	/// act の間に開くモーダルへ順に答える 見たメッセージボックスの本文を返す
	/// 答えの尽きた後のモーダルは Cancel で閉じ、"unexpected" として返す
	/// </summary>
	public static List<string> Answer(Action act, params Action<Form>[] answers)
	{
		// Answers are used front to back, one per modal. For example, Press(Yes) then
		// Press(Cancel) answers a message box with Yes and the next modal with Cancel; a third
		// modal would be cancelled and reported as unexpected.
		Queue<Action<Form>> left = new Queue<Action<Form>>(answers);
		List<string> seen = new List<string>();
		Form done = null;
		Timer t = new Timer();
		t.Interval = 50;
		t.Tick += delegate
		{
			// Only the last visible modal is handled; done keeps a modal that is still closing
			// from being answered twice.
			Form m = Application.OpenForms.Cast<Form>().LastOrDefault(x => x.Modal && x.Visible);
			if (m == null || m == done) return;
			done = m;
			// A message box's body text is recorded before it is answered.
			if (m.GetType().Name == "MessageBoxForm") seen.Add(Get<string>(m, "msgbox_text"));
			if (left.Count > 0) left.Dequeue()(m);
			else { seen.Add("unexpected " + m.Text); m.DialogResult = DialogResult.Cancel; }
		};
		t.Start();
		// act blocks while a modal is open, and the timer keeps ticking in that modal's loop. The
		// timer is disposed even if act throws, so it cannot answer a later test's dialogs.
		try { act(); }
		finally { t.Dispose(); }
		Assert.Empty(left);
		return seen;
	}
}
