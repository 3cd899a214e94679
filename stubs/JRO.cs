// JRO（Jet Replication Objects）COM ライブラリの代替スタブ。
// Jet の最適化(CompactDatabase)の代わりに、接続文字列の Data Source が指す SQLite データベースを
// Mono.Data.Sqlite の VACUUM INTO で別ファイルへ最適化コピーする。
using System;
using System.Data.Common;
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
			string strSrc = DataSource(SourceConnection);
			string strDst = DataSource(Destconnection);
			if (!File.Exists(strSrc))
			{
				throw new FileNotFoundException("最適化元のデータベースがありません。", strSrc);
			}
			if (File.Exists(strDst))
			{
				throw new IOException("最適化先のファイルが既に存在します。: " + strDst);
			}

			using (SqliteConnection con = new SqliteConnection("Data Source=" + strSrc + ";FailIfMissing=True"))
			using (SqliteCommand cmd = new SqliteCommand("VACUUM INTO @dst", con))
			{
				cmd.Parameters.AddWithValue("@dst", strDst);
				con.Open();
				cmd.ExecuteNonQuery();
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
