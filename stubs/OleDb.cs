// Jet OLE DB プロバイダ（System.Data.OleDb）の代替スタブ。
// 接続文字列の Data Source は .mdb の代わりに SQLite データベースファイルを指し、
// 処理はすべて Mono.Data.Sqlite に渡す。libolemdb と frmSqlReader が呼ぶメンバーだけを持つ。
// SQLite のファイルにはユーザーが無く、Debian の SQLite には暗号化も無いので、
// 接続文字列の User ID と Password は SQLite へは渡さない。
using System;
using System.Data;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
	/// <summary>
	/// GetOleDbSchemaTable に渡すスキーマ名
	/// </summary>
	public sealed class OleDbSchemaGuid
	{
		/// <summary>
		/// These are strings in this stub, whereas in System.Data.OleDb these fields are Guid
		/// values and GetOleDbSchemaTable takes a Guid.
		/// </summary>
		public static readonly string Tables = "Tables";
		public static readonly string Columns = "Columns";
		public static readonly string Indexes = "Indexes";
		public static readonly string Primary_Keys = "Primary_Keys";
		public static readonly string Provider_Types = "Provider_Types";
	}

	public class OleDbException : Exception
	{
		public OleDbException(string message, Exception inner) : base(message, inner) { }
	}

	public class OleDbConnection
	{
		internal SqliteConnection Con = new SqliteConnection();
		private string strCon;
		private string strProvider;

		/// <summary>
		/// "Provider=...;Data Source=ファイル" Jet と同じく、ファイルが無ければ Open は失敗する
		/// </summary>
		public string ConnectionString
		{
			get { return strCon; }
			set
			{
				DbConnectionStringBuilder sb = new DbConnectionStringBuilder();
				sb.ConnectionString = value;
				SqliteConnectionStringBuilder lb = new SqliteConnectionStringBuilder();
				lb.DataSource = (string)sb["Data Source"];
				lb.FailIfMissing = true;
				Con.ConnectionString = lb.ToString();
				// Provider is kept only for the Provider property and never picks a driver, so
				// every connection goes to SQLite. System.Data.OleDb instead loads the named
				// provider.
				strProvider = sb.ContainsKey("Provider") ? (string)sb["Provider"] : string.Empty;
				strCon = value;
			}
		}

		public string Provider { get { return strProvider; } }
		public string Database { get { return Con.Database; } }
		public string DataSource { get { return Con.DataSource; } }
		public string ServerVersion { get { return Con.ServerVersion; } }

		public void Open()
		{
			try
			{
				Con.Open();
			}
			catch (SqliteException ex)
			{
				throw new OleDbException(ex.Message, ex);
			}
		}

		public void Close() { Con.Close(); }

		public OleDbTransaction BeginTransaction() { return new OleDbTransaction(Con.BeginTransaction()); }

		/// <summary>
		/// Jet のスキーマ表を SQLite の GetSchema から作る
		/// </summary>
		public DataTable GetOleDbSchemaTable(string schema, object[] restrictions)
		{
			string[] r = Array.ConvertAll(restrictions, o => (string)o);
			DataTable dt;
			if (schema == OleDbSchemaGuid.Tables)
			{
				// 制限 3 の "TABLE" "VIEW" で表とビューを分ける
				return r[3] == "VIEW" ? Con.GetSchema("Views") : Con.GetSchema("Tables", r);
			}
			if (schema == OleDbSchemaGuid.Primary_Keys)
			{
				dt = new DataView(Con.GetSchema("Indexes"), "PRIMARY_KEY = true", null, DataViewRowState.CurrentRows).ToTable();
				dt.Columns["INDEX_NAME"].ColumnName = "PK_NAME";
				return dt;
			}
			if (schema == OleDbSchemaGuid.Provider_Types)
			{
				dt = Con.GetSchema("DataTypes");
				dt.Columns["TypeName"].ColumnName = "TYPE_NAME";
				return dt;
			}
			// Columns と Indexes は同じ名前のスキーマ
			return Con.GetSchema(schema, r);
		}
	}

	public class OleDbTransaction
	{
		internal SqliteTransaction Tran;
		internal OleDbTransaction(SqliteTransaction tran) { Tran = tran; }
		public void Commit() { Tran.Commit(); }
		public void Rollback() { Tran.Rollback(); }
	}

	public class OleDbCommand
	{
		internal SqliteCommand Cmd = new SqliteCommand();

		public OleDbCommand() { }

		public OleDbCommand(string cmdText, OleDbConnection connection)
		{
			CommandText = cmdText;
			Connection = connection;
		}

		/// <summary>
		/// Setter only, and a null value throws here. OleDbCommand in System.Data.OleDb also has a
		/// getter and accepts null.
		/// </summary>
		public OleDbConnection Connection { set { Cmd.Connection = value.Con; } }
		public OleDbTransaction Transaction { set { Cmd.Transaction = value.Tran; } }
		public string CommandText
		{
			get { return Cmd.CommandText; }
			set { Cmd.CommandText = value; }
		}

		public int ExecuteNonQuery() { return Cmd.ExecuteNonQuery(); }
		public object ExecuteScalar() { return Cmd.ExecuteScalar(); }
		public OleDbDataReader ExecuteReader() { return new OleDbDataReader(Cmd.ExecuteReader()); }
	}

	public class OleDbDataReader
	{
		private SqliteDataReader Rs;
		internal OleDbDataReader(SqliteDataReader rs) { Rs = rs; }
		public bool Read() { return Rs.Read(); }
		public int FieldCount { get { return Rs.FieldCount; } }
		public string GetName(int i) { return Rs.GetName(i); }
		public Type GetFieldType(int i) { return Rs.GetFieldType(i); }
		public object this[int i] { get { return Rs[i]; } }
		public void Close() { Rs.Close(); }
	}

	public class OleDbDataAdapter
	{
		internal SqliteDataAdapter Da = new SqliteDataAdapter();

		public OleDbCommand SelectCommand { set { Da.SelectCommand = Inner(value); } }
		public OleDbCommand InsertCommand { set { Da.InsertCommand = Inner(value); } }
		public OleDbCommand UpdateCommand { set { Da.UpdateCommand = Inner(value); } }
		public OleDbCommand DeleteCommand { set { Da.DeleteCommand = Inner(value); } }

		/// <summary>
		/// 結果セットの無いステートメントは表を追加しない
		/// </summary>
		public int Fill(DataSet ds) { return Da.Fill(ds); }
		public int Update(DataSet ds) { return Da.Update(ds); }

		private static SqliteCommand Inner(OleDbCommand cmd) { return cmd == null ? null : cmd.Cmd; }
	}

	/// <summary>
	/// アダプタの最後の SELECT から Update 用の UPDATE INSERT DELETE を作る
	/// </summary>
	public class OleDbCommandBuilder
	{
		private SqliteCommandBuilder Cb;
		public OleDbCommandBuilder(OleDbDataAdapter adapter) { Cb = new SqliteCommandBuilder(adapter.Da); }
		public void RefreshSchema() { Cb.RefreshSchema(); }
	}
}
