// JRO（Jet Replication Objects）COM ライブラリの代替スタブ。
// Jet の最適化(CompactDatabase)の代わりに、接続文字列の Data Source が指す SQLite データベースを
// Mono.Data.Sqlite の VACUUM INTO で別ファイルへ最適化コピーする。
using System;
using System.Data.Common;
using System.Data.OleDb;
using System.IO;
using Mono.Data.Sqlite;

namespace JRO
{
	public interface JetEngine
	{
		void CompactDatabase(string SourceConnection, string Destconnection);
	}

	public class JetEngineClass : JetEngine
	{
		/// <summary>
		/// 最適化 Jet と同じく元ファイルが無いとき、先ファイルが既にあるときは失敗する
		/// </summary>
		public void CompactDatabase(string SourceConnection, string Destconnection)
		{
			string strDst = DataSource(Destconnection);
			if (File.Exists(strDst))
			{
				throw new IOException("最適化先のファイルが既に存在します。: " + strDst);
			}

			// 元の接続は OLE DB スタブと同じ 元ファイルが無ければ Open で失敗する
			OleDbConnection con = new OleDbConnection();
			con.ConnectionString = SourceConnection;
			using (SqliteCommand cmd = new SqliteCommand("VACUUM INTO @dst", con.Con))
			{
				cmd.Parameters.AddWithValue("@dst", strDst);
				con.Open();
				try
				{
					cmd.ExecuteNonQuery();
				}
				finally
				{
					con.Close();
				}
			}
		}

		// 接続文字列から Data Source を取り出す
		private static string DataSource(string strCon)
		{
			DbConnectionStringBuilder sb = new DbConnectionStringBuilder();
			sb.ConnectionString = strCon;
			return (string)sb["Data Source"];
		}
	}
}
