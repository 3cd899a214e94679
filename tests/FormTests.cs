/*
 * Checks the main window at start-up and the script editor's new, save, open and drop actions,
 * with modal dialogs answered through Ui.Answer. The start test calls Program.Main directly; a
 * timer on the UI thread inspects the window, then closes it so the call can return. The other
 * tests open frmSqlReader on a fresh SQLite file and close it at the end.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using Elbelor.Libs;

/// <summary>
/// 起動とスクリプトウィンドウ（新規・保存・開く・ドロップ）
/// </summary>
public class FormTests
{
	[Fact]
	public void Start_OpensTheWindowOnTheDatabase()
	{
		string db = Ui.MakeDb();
		string seen = null;
		// A WinForms timer ticks on the UI thread, so it runs inside the message loop that
		// Program.Main starts.
		Timer t = new Timer();
		t.Interval = 100;
		// 開いた窓を閉じる 最初の窓がメッセージボックスなら "unexpected"
		t.Tick += delegate
		{
			// Takes the last visible open form; while none is shown yet, the tick does nothing.
			Form w = Application.OpenForms.Cast<Form>().LastOrDefault(x => x.Visible);
			if (w == null) return;
			frmSqlReader f = w as frmSqlReader;
			// seen is set once, from the first window seen; later ticks only close whatever is
			// still open.
			if (seen == null && f == null) seen = "unexpected " + w.Text;
			if (seen == null)
			{
				ToolBar bar = Ui.Get<ToolBar>(f, "toolBar1");
				// Expected: 7 buttons, 6 images, the database path as root text, the error tab
				// titled Log, and the console and grid placed on the form.
				seen = bar.Buttons.Count + " " + bar.ImageList.Images.Count + " "
					+ Ui.Get<TreeView>(f, "treeView1").Nodes[0].Text + " "
					+ Ui.Get<TabPage>(f, "tab_ERR").Text + " "
					+ (Ui.Get<RichTextBox>(f, "txtConsole").Parent != null) + " "
					+ (Ui.Get<DataGrid>(f, "dataGrid").Parent != null);
			}
			w.Close();
		};
		t.Start();
		Program.Main(new string[] { db });
		t.Dispose();
		Assert.Equal("7 6 " + db + " Log True True", seen);
	}

	[Fact]
	public void New_AsksToSaveAChangedScript()
	{
		frmSqlReader f = Ui.Open(Ui.MakeDb());
		RichTextBox txt = Ui.Get<RichTextBox>(f, "txtConsole");
		DataGrid grid = Ui.Get<DataGrid>(f, "dataGrid");
		txt.Text = "SELECT * FROM emp";
		Ui.Click(f, "toolBar_enter");

		// 未変更はそのまま消え、結果は残る
		Assert.Empty(Ui.Answer(() => Ui.Click(f, "toolBar_new")));
		Assert.Equal("", txt.Text);
		Assert.NotNull(grid.DataSource);

		txt.Text = "SELECT 1";
		// Modified is set by hand so the form treats the text as edited.
		txt.Modified = true;
		// Cancel on the save question keeps both the script and the results.
		Ui.Answer(() => Ui.Click(f, "toolBar_new"), Ui.Press(DialogResult.Cancel));
		Assert.Equal("SELECT 1", txt.Text);
		Assert.NotNull(grid.DataSource);

		// No discards the script, and the grid is cleared as well.
		Ui.Answer(() => Ui.Click(f, "toolBar_new"), Ui.Press(DialogResult.No));
		Assert.Equal("", txt.Text);
		Assert.Null(grid.DataSource);

		txt.Text = "SELECT 2";
		txt.Modified = true;
		string file = Path.Combine(Ui.NewDir(), "new.sql");
		// 保存を取り消すか書けなければスクリプトは残る
		Ui.Answer(() => Ui.Click(f, "toolBar_new"), Ui.Press(DialogResult.Yes), Ui.Press(DialogResult.Cancel));
		Assert.Equal("SELECT 2", txt.Text);
		// new.sql does not exist yet, so a path using it as a folder cannot be written. The
		// failure message gets OK, and the script is kept.
		Ui.Answer(() => Ui.Click(f, "toolBar_new"), Ui.Press(DialogResult.Yes), Ui.FileName(f, "saveFileDialog1", Path.Combine(file, "x.sql")), Ui.Press(DialogResult.OK));
		Assert.Equal("SELECT 2", txt.Text);

		// Saving to the real file writes the script and then clears the editor.
		Ui.Answer(() => Ui.Click(f, "toolBar_new"), Ui.Press(DialogResult.Yes), Ui.FileName(f, "saveFileDialog1", file));
		Assert.Equal("SELECT 2", File.ReadAllText(file));
		Assert.Equal("", txt.Text);
		f.Close();
	}

	[Fact]
	public void SaveAndOpen_WriteAndReadTheScript()
	{
		frmSqlReader f = Ui.Open(Ui.MakeDb());
		RichTextBox txt = Ui.Get<RichTextBox>(f, "txtConsole");
		string file = Path.Combine(Ui.NewDir(), "script.sql");
		txt.Text = "SELECT name FROM emp";
		// A successful write brings no dialog after the file dialog.
		Ui.Answer(() => Ui.Click(f, "toolBar_save"), Ui.FileName(f, "saveFileDialog1", file));
		Assert.Equal("SELECT name FROM emp", File.ReadAllText(file));

		// 書けなければメッセージを出す
		Assert.Contains("none", Assert.Single(Ui.Answer(() => Ui.Click(f, "toolBar_save"),
			Ui.FileName(f, "saveFileDialog1", Path.Combine(file + ".none", "x.sql")), Ui.Press(DialogResult.OK))));

		txt.Text = string.Empty;
		// The open button field is named toolBar_road; the file is read back into the emptied
		// editor.
		Ui.Answer(() => Ui.Click(f, "toolBar_road"), Ui.FileName(f, "openFileDialog1", file));
		Assert.Equal("SELECT name FROM emp", txt.Text);
		f.Close();
	}

	[Fact]
	public void Drop_FileReplacesAndTextAppends()
	{
		frmSqlReader f = Ui.Open(Ui.MakeDb());
		RichTextBox txt = Ui.Get<RichTextBox>(f, "txtConsole");
		string file = Path.Combine(Ui.NewDir(), "drop.sql");
		File.WriteAllText(file, "SELECT * FROM");
		txt.Text = "old";
		// OnDragDrop is called directly with a dropped file list, and the file's content replaces
		// the old text.
		Ui.Call(txt, "OnDragDrop", new DragEventArgs(new DataObject(DataFormats.FileDrop, new string[] { file }), 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy));
		Assert.Equal("SELECT * FROM", txt.Text);

		// Dropped plain text is appended to the current text instead.
		Ui.Call(txt, "OnDragDrop", new DragEventArgs(new DataObject(DataFormats.Text, " emp"), 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy));
		Assert.Equal("SELECT * FROM emp", txt.Text);
		f.Close();
	}
}
