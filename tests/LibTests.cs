/*
 * Calls libolemdb directly, without a form: error logging with no connection, database compaction,
 * CSV export of a DataView, running SQL and writing INSERT scripts. Tests that need data make
 * their own SQLite file with Ui.MakeDb and check results with Ui.Sql. Errors are checked as rows
 * of errlog.xml, read through Dataset1 or Ui.LastError.
 */
using System;
using System.Data;
using System.IO;
using System.Windows.Forms;
using Xunit;
using Elbelor.Libs;

/// <summary>
/// libolemdb エラーログ、最適化、CSV(DataView)、ExecuteSQL、InsertScript の抽出条件と NULL
/// </summary>
public class LibTests
{
	/// <summary>
	/// Returns a libolemdb already connected to db, failing the test at once if the connection
	/// cannot be made.
	/// </summary>
	static libolemdb Connected(string db)
	{
		libolemdb L = new libolemdb();
		L.StrDbName = db;
		Assert.True(L.Create_Connection());
		return L;
	}

	[Fact]
	public void ErrLog_IsCreatedOnFirstUseAndGrowsByARowPerError()
	{
		// Deleting the log first leaves the three rows read below as the only ones.
		File.Delete(Ui.ErrLogPath);
		libolemdb L = new libolemdb();
		// A fresh libolemdb has no connection, so each call returns false and appends one row, in
		// call order.
		Assert.False(L.Create_Cmd());
		Assert.False(L.Create_Cmd_Insert());
		Assert.False(L.Create_Catalog());
		Dataset1 ds = new Dataset1();
		ds.ReadXml(Ui.ErrLogPath);
		Assert.Equal(3, ds.tblerror.Rows.Count);
		DataRow dr = ds.tblerror.Rows[0];
		Assert.Equal("Create_Cmd", dr["basyo"]);
		Assert.Equal("OleDbConnection OleCon が Null です。", dr["msg"]);
		Assert.Equal("System.Exception", dr["extype"]);
		// The timestamp must lie within the last minute.
		Assert.InRange((DateTime)dr["hiduke"], DateTime.Now.AddMinutes(-1), DateTime.Now);
		Assert.Equal("Create_Cmd_Insert", ds.tblerror.Rows[1]["basyo"]);
		// The place logged for Create_Catalog is CreateCatalog.
		Assert.Equal("CreateCatalog", ds.tblerror.Rows[2]["basyo"]);
	}

	[Fact]
	public void MdbOptimization_KeepsTheDataAndDeletesTheCopyWhenAsked()
	{
		string db = Ui.MakeDb();
		// Two rows of 8000 hex characters each are written and dropped, leaving free pages that
		// compaction can remove.
		Ui.Sql(db, "CREATE TABLE big(x TEXT); INSERT INTO big SELECT hex(randomblob(4000)) FROM emp; DROP TABLE big;");
		long before = new FileInfo(db).Length;
		// Copies are looked for in the parent of the startup folder, with a pattern made of the
		// startup folder's name, a backslash and db*.mdb. Old matches are removed so the counts
		// below start from zero.
		string dir = Path.GetDirectoryName(Application.StartupPath);
		string copies = Path.GetFileName(Application.StartupPath) + @"\db*.mdb";
		foreach (string old in Directory.GetFiles(dir, copies)) File.Delete(old);

		libolemdb L = new libolemdb();
		// With true the file shrinks, keeps its data, and no copy is left.
		Assert.True(L.MdbOptimization(db, true));
		Assert.True(new FileInfo(db).Length < before);
		Assert.Equal("O'Neil", Ui.Sql(db, "SELECT name FROM emp WHERE id = 1"));
		Assert.Empty(Directory.GetFiles(dir, copies));

		// With false exactly one copy stays, holding both rows, and the test deletes it.
		Assert.True(L.MdbOptimization(db, false));
		string copy = Assert.Single(Directory.GetFiles(dir, copies));
		Assert.Equal(2L, Ui.Sql(copy, "SELECT COUNT(*) FROM emp"));
		File.Delete(copy);

		// A missing source returns false and logs under MdbOptimization.
		Assert.False(L.MdbOptimization(db + ".none", true));
		Assert.Equal("MdbOptimization", Ui.LastError()["basyo"]);
	}

	[Fact]
	public void ExportCsvForm_WritesADataViewInItsOrder()
	{
		DataTable t = new DataTable();
		t.Columns.Add("a");
		t.Columns.Add("b");
		t.Rows.Add(new object[] { "1", "x" });
		t.Rows.Add(new object[] { "2", "y" });
		string file = Path.Combine(Ui.NewDir(), "view.csv");
		// The view's sort, a DESC, sets the line order; with both flags false the lines carry no
		// header and no quotes.
		Assert.True(new libolemdb().ExportCsvForm(new DataView(t, "", "a DESC", DataViewRowState.CurrentRows), file, false, false));
		Assert.Equal(new string[] { "2,y", "1,x" }, File.ReadAllLines(file));
	}

	[Fact]
	public void ExecuteSQL_CommitsOrRollsBackTheWholeStatement()
	{
		string db = Ui.MakeDb();
		libolemdb L = Connected(db);
		// Returns the affected row count.
		Assert.Equal(2, L.ExecuteSQL("UPDATE emp SET name = 'X'"));
		// The second INSERT repeats key 1, so the call returns -1 and the first INSERT, id 3, is
		// undone as well.
		Assert.Equal(-1, L.ExecuteSQL("INSERT INTO emp(id, name) VALUES(3, 'a'); INSERT INTO emp(id, name) VALUES(1, 'dup')"));
		Assert.Equal("1:X,2:X", Ui.Sql(db, "SELECT group_concat(id || ':' || name) FROM (SELECT * FROM emp ORDER BY id)"));
		Assert.Equal("ExecuteSQL", Ui.LastError()["basyo"]);
	}

	[Fact]
	public void InsertScript_TakesAFilterAndWritesTimesAndNulls()
	{
		string db = Ui.MakeDb();
		string file = Path.Combine(Ui.NewDir(), "one.sql");
		libolemdb L = Connected(db);
		// The third argument filters rows, and the result is the number of rows written.
		Assert.Equal(1, L.InsertScript("emp", file, "id = 2"));
		Assert.StartsWith("INSERT INTO emp(id,name,born) VALUES(2,'Sato',", Assert.Single(File.ReadAllLines(file)));
		// A filter with no match returns 0.
		Assert.Equal(0, L.InsertScript("emp", file, "id = 7"));

		// DATETIME text is read as DateTime and NULL is written bare. Dates and 1.5 are formatted
		// in the current culture, so the expected lines call ToString too.
		Ui.Sql(db, "CREATE TABLE t(d DATETIME, n REAL); INSERT INTO t VALUES('2001-02-03 10:20:30', NULL); INSERT INTO t VALUES(NULL, 1.5);");
		Assert.Equal(2, L.InsertScript("t", file, string.Empty));
		Assert.Equal(new string[] {
			"INSERT INTO t(d,n) VALUES('" + new DateTime(2001, 2, 3, 10, 20, 30).ToString() + "',NULL);",
			"INSERT INTO t(d,n) VALUES(NULL," + 1.5.ToString() + ");" }, File.ReadAllLines(file));
	}
}
