/*
 * Starts the app by opening the reader form, giving it the first command-line argument as its
 * database name when one is passed.
 */
using System;
using System.Windows.Forms;

namespace Elbelor.Libs
{
	/// <summary>
	/// 起動クラス 第１引数のデータベースファイルで frmSqlReader を開く。
	/// </summary>
	public class Program
	{
		/// <summary>
		/// Windows Forms needs a single-threaded apartment on the UI thread.
		/// </summary>
		[STAThread]
		public static void Main(string[] args)
		{
			frmSqlReader frm = new frmSqlReader();
			// ロード前にデータベース名をセットする
			if (args.Length > 0)
			{
				frm.StrDbName = args[0];
			}
			Application.Run(frm);
		}
	}
}
