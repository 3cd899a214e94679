/*
 * Drives frmSqlReader against a two-row SQLite file, pressing toolbar buttons and context menu
 * items through the Ui helpers. It checks the tree, grid, log, status bar, error log and written
 * files. Most tests open the form on a new file from Ui.MakeDb, and every test closes its form at
 * the end. Message boxes and file dialogs are answered in order through Ui.Answer.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using Elbelor.Libs;

/// <summary>
/// 画面からのデータベース操作 ツリー、SQL 実行、開く、更新、エクスポート
/// </summary>
public class DatabaseTests
{
	/// <summary>
	/// Returns the texts of a node's direct children in tree order, so a whole group can be
	/// compared at once.
	/// </summary>
	static string[] Texts(TreeNode n) { return n.Nodes.Cast<TreeNode>().Select(c => c.Text).ToArray(); }

	[Fact]
	public void Load_ShowsTheCatalogInTheTree()
	{
		string db = Ui.MakeDb();
		frmSqlReader f = Ui.Open(db);
		TreeNode root = Ui.Get<TreeView>(f, "treeView1").Nodes[0];
		// The six groups come in this fixed order, and the asserts below index them by position,
		// so reordering the groups breaks them.
		Assert.Equal(new string[] { "データベース情報", "テーブル", "ビュー", "インデックス", "主キー", "利用可能なデータ型" }, Texts(root));
		// The information group shows a Jet-style connection string built from the SQLite path;
		// the OleDb stub uses only its Data Source to connect.
		Assert.Contains("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + db, Texts(root.Nodes[0]));
		Assert.Equal(new string[] { "emp" }, Texts(root.Nodes[1]));
		Assert.Equal(new string[] { "v_emp" }, Texts(root.Nodes[2]));
		// Contains rather than Equal, so the group may hold other entries besides ix_name.
		Assert.Contains("ix_name", Texts(root.Nodes[3]));
		// emp has one primary key, id, so exactly one entry is expected.
		Assert.Single(Texts(root.Nodes[4]));
		// Type names are compared ignoring case.
		Assert.Contains("text", Texts(root.Nodes[5]), StringComparer.OrdinalIgnoreCase);
		f.Close();
	}

	[Fact]
	public void Load_MissingFileShowsAndLogsTheConnectionError()
	{
		// The path sits in a new empty folder, so the file surely does not exist.
		string db = Path.Combine(Ui.NewDir(), "none.db");
		frmSqlReader f = new frmSqlReader();
		f.StrDbName = db;
		// Showing the form must raise exactly one message box; Single fails on none or on several.
		string msg = Ui.Answer(() => f.Show(), Ui.Press(DialogResult.OK)).Single();
		Assert.StartsWith("Connection Error!", msg);
		Assert.Equal("frmSqlReader", Ui.LastError()["basyo"]);
		Assert.Empty(Ui.Get<TreeView>(f, "treeView1").Nodes);
		// The stub connection sets FailIfMissing, so the failed open must not create the file.
		Assert.False(File.Exists(db));
		f.Close();
	}

	[Fact]
	public void Expand_ListsTheColumnsOfTablesAndViews()
	{
		frmSqlReader f = Ui.Open(Ui.MakeDb());
		TreeNode emp = Ui.Node(f, "テーブル", "emp");
		emp.Expand();
		// Columns come back in declared order, and the view exposes only name.
		Assert.Equal(new string[] { "id", "name", "born" }, Texts(emp));
		TreeNode view = Ui.Node(f, "ビュー", "v_emp");
		view.Expand();
		Assert.Equal(new string[] { "name" }, Texts(view));
		f.Close();
	}

	[Fact]
	public void Enter_RunsTheScript()
	{
		string db = Ui.MakeDb();
		frmSqlReader f = Ui.Open(db);
		RichTextBox txt = Ui.Get<RichTextBox>(f, "txtConsole");
		TextBox log = Ui.Get<TextBox>(f, "txtLog");
		StatusBarPanel status = Ui.Get<StatusBarPanel>(f, "statusBarPanel1");

		txt.Text = "SELECT * FROM emp";
		Ui.Click(f, "toolBar_enter");
		// Both rows reach the grid, and the status shows 2 rows and 3 columns (id, name, born).
		Assert.Equal(2, ((DataTable)Ui.Get<DataGrid>(f, "dataGrid").DataSource).Rows.Count);
		Assert.Equal("取得件数 行->2 列->3", status.Text);

		// Only name is given, so SQLite assigns id itself. The count comes back as a long, hence
		// 3L.
		txt.Text = "INSERT INTO emp(name) VALUES('Kato')";
		Ui.Click(f, "toolBar_enter");
		Assert.Equal("処理されました。\n", log.Text);
		Assert.Equal(3L, Ui.Sql(db, "SELECT COUNT(*) FROM emp"));

		// A misspelled keyword: SQLite's message, containing "syntax error", must reach the log
		// and the error log, and the error tab must be brought to the front.
		txt.Text = "SELEC name FROM emp";
		Ui.Click(f, "toolBar_enter");
		Assert.Contains("syntax error", log.Text);
		Assert.Equal("エラーが発生しました。", status.Text);
		Assert.Same(Ui.Get<TabPage>(f, "tab_ERR"), Ui.Get<TabControl>(f, "tabControl1").SelectedTab);
		Assert.Contains("syntax error", (string)Ui.LastError()["msg"]);
		f.Close();
	}

	[Fact]
	public void ContextMenu_OpensTablesAndViewsOnly()
	{
		frmSqlReader f = Ui.Open(Ui.MakeDb());
		TreeView tree = Ui.Get<TreeView>(f, "treeView1");
		MenuItem open = Ui.Get<MenuItem>(f, "conmenu_open");
		DataGrid grid = Ui.Get<DataGrid>(f, "dataGrid");

		// An index node leaves Open disabled; of the nodes tried here, table and view nodes enable
		// it.
		tree.SelectedNode = Ui.Node(f, "インデックス", "ix_name");
		Assert.False(open.Enabled);
		tree.SelectedNode = Ui.Node(f, "テーブル", "emp");
		Assert.True(open.Enabled);
		open.PerformClick();
		Assert.Equal(2, ((DataTable)grid.DataSource).Rows.Count);

		// Opening a view shows only its single column.
		tree.SelectedNode = Ui.Node(f, "ビュー", "v_emp");
		open.PerformClick();
		Assert.Equal("name", ((DataTable)grid.DataSource).Columns[0].ColumnName);
		Assert.Single(((DataTable)grid.DataSource).Columns.Cast<DataColumn>());
		f.Close();
	}

	[Fact]
	public void Update_WritesTheGridBack()
	{
		string db = Ui.MakeDb();
		frmSqlReader f = Ui.Open(db);
		// The key column id is selected so the command builder can form UPDATE and DELETE
		// statements for the edited rows.
		Ui.Get<RichTextBox>(f, "txtConsole").Text = "SELECT id, name FROM emp";
		Ui.Click(f, "toolBar_enter");
		DataTable t = (DataTable)Ui.Get<DataGrid>(f, "dataGrid").DataSource;
		// One row is renamed, one deleted and one added. An empty log afterwards means Update
		// wrote no error.
		t.Rows[0]["name"] = "Suzuki";
		t.Rows[1].Delete();
		t.Rows.Add(new object[] { 9, "Kato" });
		Ui.Click(f, "toolBar_update");
		Assert.Equal("", Ui.Get<TextBox>(f, "txtLog").Text);
		// The inner ORDER BY id fixes the concatenation order.
		Assert.Equal("1:Suzuki,9:Kato", Ui.Sql(db, "SELECT group_concat(id || ':' || name) FROM (SELECT * FROM emp ORDER BY id)"));
		f.Close();
	}

	[Fact]
	public void Export_WritesCsvAndXml()
	{
		frmSqlReader f = Ui.Open(Ui.MakeDb());
		// ORDER BY id makes O'Neil the first data line and Sato row 1 of the XML.
		Ui.Get<RichTextBox>(f, "txtConsole").Text = "SELECT id, name FROM emp ORDER BY id";
		Ui.Click(f, "toolBar_enter");
		string dir = Ui.NewDir();
		string csv = Path.Combine(dir, "out.csv");
		string xml = Path.Combine(dir, "out.xml");

		Assert.Equal(new string[] { "エクスポートが完了しました。" },
			Ui.Answer(() => Ui.Click(f, "toolBar_csv"), Ui.FileName(f, "saveFileDialog1", csv), Ui.Press(DialogResult.OK)));
		// Every field, header included, is double quoted, while the single quote in O'Neil stays
		// as is.
		Assert.Equal(new string[] { "\"id\",\"name\"", "\"1\",\"O'Neil\"", "\"2\",\"Sato\"" }, File.ReadAllLines(csv));

		Ui.Answer(() => Ui.Click(f, "toolBar_xml"), Ui.FileName(f, "saveFileDialog1", xml), Ui.Press(DialogResult.OK));
		DataSet back = new DataSet();
		back.ReadXml(xml);
		// Read back under the name Table, the default table name a data adapter fills.
		Assert.Equal("Sato", back.Tables["Table"].Rows[1]["name"]);
		f.Close();
	}

	[Fact]
	public void ContextMenu_ExportsInsertStatements()
	{
		frmSqlReader f = Ui.Open(Ui.MakeDb());
		Ui.Get<TreeView>(f, "treeView1").SelectedNode = Ui.Node(f, "テーブル", "emp");
		string file = Path.Combine(Ui.NewDir(), "emp.sql");
		Assert.Equal(new string[] { "2 件エクスポートしました。" },
			Ui.Answer(() => Ui.Get<MenuItem>(f, "conmenu_insert").PerformClick(), Ui.FileName(f, "saveFileDialog1", file), Ui.Press(DialogResult.OK)));
		// Single quotes are doubled as in SQL. born is written with DateTime.ToString in the
		// current culture, so the expected lines use the same call.
		Assert.Equal(new string[] {
			"INSERT INTO emp(id,name,born) VALUES(1,'O''Neil','" + new DateTime(2001, 2, 3).ToString() + "');",
			"INSERT INTO emp(id,name,born) VALUES(2,'Sato','" + new DateTime(1999, 12, 31).ToString() + "');" }, File.ReadAllLines(file));
		f.Close();
	}
}
