/*
 * Builds in code a DataSet with one table, tblerror, holding a DateTime column and three string
 * columns, the shape that errlog.xml rows are read into.
 */
using System;
using System.Data;

namespace Elbelor.Libs
{
	/// <summary>
	/// エラーログ(errlog.xml)のスキーマ。
	/// </summary>
	public class Dataset1 : DataSet
	{
		public Dataset1()
		{
			this.DataSetName = "Dataset1";
			DataTable t = this.Tables.Add("tblerror");
			t.Columns.Add("hiduke", typeof(DateTime));	// 日付
			t.Columns.Add("basyo", typeof(string));		// 場所
			t.Columns.Add("msg", typeof(string));		// メッセージ
			t.Columns.Add("extype", typeof(string));	// 例外の型
		}

		/// <summary>
		/// エラーログテーブル
		/// </summary>
		public DataTable tblerror
		{
			// Looked up by name on each get, so it gives null if the table was removed from
			// Tables.
			get { return this.Tables["tblerror"]; }
		}
	}
}
