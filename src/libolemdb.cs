/*
 * Wraps an OLE DB connection to a Jet .mdb file. The caller sets StrDbName, StrUserName and
 * StrPasswd, then calls Create_Connection, which builds and tests the connection string; the
 * Create_Cmd methods then bind new commands to that one shared OleCon. The select, insert, update
 * and delete commands feed Create_Adapter, whose adapter Create_Cb hands to a command builder.
 * ExecuteSQL, Create_Catalog and InsertScript open the shared connection and close it again around
 * their own work. Most methods catch their exceptions, append a row to errlog.xml beside the
 * executable through WriteErrLog, and report failure as false or -1 instead of throwing.
 */
using System;
using System.Data;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Data.OleDb;
using JRO;

namespace Elbelor.Libs
{
	/// <summary>
	/// OPクラス ＯＬＥＤＢの拡張。
	/// </summary>
	public class libolemdb
	{
		// メッセージボックスのタイトルかんたんに呼び出せるように
		public static string	STR_ERMSG_TITLE = "libolemdb エラー";

		/// <summary>
		/// Built only by Create_Connection and read through StrCon; it stays null until that method
		/// has run.
		/// </summary>
		private string			strCon = null;				// コネクション取得
		/// <summary>
		/// These three values are read only when Create_Connection builds the string, so changing
		/// them later has no effect until it is called again.
		/// </summary>
		private string			strDbName = null;
		private string			strUserName = null;
		private string			strPasswd = null;



		// OleDbクラスオブジェクト
		public OleDbConnection	OleCon = null;				// OleDbコネクションオブジェクト
		/// <summary>
		/// Created by Create_Adapter from the four command fields below, so those commands must be
		/// created first or the adapter receives nulls.
		/// </summary>
		public OleDbDataAdapter	OleDa;						// OleDbアダプタ
		/// <summary>
		/// General command used by Create_Reader and InsertScript; each Create_Cmd call replaces it
		/// with a new command bound to the current OleCon.
		/// </summary>
		public OleDbCommand		OleCmd;						// OleDbコマンドオブジェクト
		/// <summary>
		/// Set by Create_Reader; InsertScript closes it in its finally block, and the field keeps
		/// the closed reader afterwards.
		/// </summary>
		public OleDbDataReader	OleRs = null;				// OleDbリーダーオブジェクト
		public OleDbCommandBuilder OleCb = null;			// OleDbコマンドビルダーオブジェクト

		/// <summary>
		/// Each of these four is created by its own Create_Cmd_ method on the current OleCon with
		/// no command text, so the caller must fill the text in.
		/// </summary>
		public OleDbCommand		OleCmdSelect;				// OleDbアダプター指定オブジェクト１ ＳＥＬＥＣＴ
		public OleDbCommand		OleCmdInsert;				// OleDbアダプター指定オブジェクト３ ＩＮＳＥＲＴ
		public OleDbCommand		OleCmdDelete;				// OleDbアダプター指定オブジェクト４ ＤＥＬＥＴＥ
		public OleDbCommand		OleCmdUpdate;				// OleDbアダプター指定オブジェクト２ ＵＰＤＡＴＥ


		/// <summary>
		/// Replaced by a new DataSet on each Create_Catalog call.
		/// </summary>
		public DataSet dsCatalog = null;	// スキーマカタログ情報


		/// <summary>
		/// 指定ファイルの存在チェック
		/// </summary>
		/// <param name="strFile"></param>
		/// <returns>true:存在 false:未存在</returns>
		public bool ExitsFile(string strFile) 
		{
			try 
			{
				// ファイルの存在チェック
				FileInfo fi = new FileInfo(strFile);
				// FileInfo.Exists gives false for a directory of that name, and a malformed path
				// makes the constructor throw, which lands in the catch below.
				if ( fi.Exists == true ) 
				{
					return true;
				}
				else 
				{
					return false;
				}
			} 
			catch ( Exception err ) 
			{
				// A failed check is logged and reported the same as a missing file.
				WriteErrLog("ExitsFile", err.Message, err.GetType());
				return false;
			}
		}


		/// <summary>
		/// .mdb 最適化処理
		/// </summary>
		/// <param name="strMdbFile">ターゲットファイル</param>
		/// <param name="DeleteTempFile">最適化処理に使われたファイルは削除する？　true:する</param>
		/// <returns></returns>
		public bool MdbOptimization(string strMdbFile, bool DeleteTempFile) 
		{
			bool	rtnValue;

			
			// 最適化用テンプファイル名は任意に付与する。現状:yyMMddHHmmss
			JetEngine jet		= new JetEngineClass();
			// The name carries the time only to the second, so two calls within one second get the
			// same temp name.
			string	strDbFile	= Application.StartupPath + @"\db" + DateTime.Now.ToString("yyMMddHHmmss") + ".mdb";

			try 
			{
				// 既存のテンプファイルは削除
				FileInfo	ti = new FileInfo (strDbFile);
				// CompactDatabase fails when the destination already exists, so a leftover file
				// with the same name is removed first.
				if ( ti.Exists == true )
				{
					ti.Delete();
				}

				// 最適化
				jet.CompactDatabase("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + strMdbFile, "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + strDbFile);
	
				// コピー
				FileInfo	fi = new FileInfo (strDbFile);
				// Overwrite is true, so the original .mdb is replaced by the compacted copy.
				fi.CopyTo(strMdbFile, true);

				// 最適化処理一次ファイル削除
				if ( DeleteTempFile == true ) 
				{
					// When DeleteTempFile is false, the compacted copy stays in the startup
					// folder.
					fi.Delete();
				}// if...

				rtnValue = true;
			} 
			catch ( Exception err ) 
			{
				WriteErrLog("MdbOptimization", err.Message, err.GetType());
				rtnValue = false;
			}

			return rtnValue;
		}



		/// <summary>
		/// OleDbCoonectionオブジェクト生成しコネクション取得
		/// </summary>
		/// <returns></returns>
		public bool Create_Connection () 
		{
			try 
			{
				// Each call makes a new connection object, and commands created before this call
				// stay bound to the previous one.
				OleCon			= new OleDbConnection();
				strCon = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + strDbName;
				if ( strUserName != string.Empty && strUserName != null ) 
				{
					strCon += ";User ID=" + strUserName;
				}

				if ( strPasswd != string.Empty && strPasswd != null ) 
				{
					strCon += ";Password=" + strPasswd;
				}

				OleCon.ConnectionString = strCon;

				// Opening and closing at once only proves that the string works; the connection is
				// left closed, and each later method opens it itself.
				OleCon.Open();
				OleCon.Close();
				return true;
			} 
			catch ( OleDbException oex ) 
			{
				WriteErrLog("Create_Connection OleDb Error", oex.Message, oex.GetType());
				return false;
			} 
			catch ( Exception err ) 
			{
				WriteErrLog("Create_Connection", err.Message, err.GetType());
				return false;
			}
		}



		/// <summary>
		/// OleDbコマンドオブジェクト生成
		/// </summary>
		/// <returns></returns>
		public bool Create_Cmd () 
		{
			try 
			{
				// 各OleDbコマンドオブジェクト初期化
				// 汎用
				OleCmd = new OleDbCommand();

				// Create_Connection must have run first; otherwise the thrown message is logged
				// and false returned, while OleCmd already holds the new, unbound command.
				if ( OleCon != null ) 
				{
					OleCmd.Connection = OleCon;
					return true;
				}
				else 
				{
					throw new Exception("OleDbConnection OleCon が Null です。");
				}
			} 
			catch ( Exception err ) 
			{
				WriteErrLog("Create_Cmd", err.Message, err.GetType());
				return false;
			}

		}// Create_Cmd...



		// ☆☆☆ CommandBuilder処理関連 ☆☆☆ //

		/// <summary>
		/// OleDbコマンドオブジェクト指定１  ＳＥＬＥＣＴ
		/// </summary>
		/// <returns></returns>
		public bool Create_Cmd_Select () 
		{
			// Same contract as Create_Cmd, applied to the adapter's select command.
			try 
			{
				// 各OleDbコマンドオブジェクト初期化
				// 更新処理用
				OleCmdSelect = new OleDbCommand();

				if ( OleCon != null ) 
				{
					OleCmdSelect.Connection = OleCon;
					return true;
				}
				else 
				{
					throw new Exception("OleDbConnection OleCon が Null です。");
				}
			} 
			catch ( Exception err ) 
			{
				WriteErrLog("Create_Cmd_Select", err.Message, err.GetType());
				return false;
			}
		}// Create_Cmd_Select...



		/// <summary>
		/// OleDbコマンドオブジェクト指定３  ＤＥＬＥＴＥ
		/// </summary>
		/// <returns></returns>
		public bool Create_Cmd_Delete () 
		{
			// Same contract as Create_Cmd, applied to the adapter's delete command.
			try 
			{
				// 各OleDbコマンドオブジェクト初期化
				// 更新処理用
				OleCmdDelete = new OleDbCommand();

				if ( OleCon != null ) 
				{
					OleCmdDelete.Connection = OleCon;
					return true;
				}
				else 
				{
					throw new Exception("OleDbConnection OleCon が Null です。");
				}
			} 
			catch ( Exception err ) 
			{
				WriteErrLog("Create_Cmd_Delete", err.Message, err.GetType());
				return false;
			}
		}// Create_Cmd_Delete...



		/// <summary>
		/// OleDbコマンドオブジェクト指定２  ＵＰＤＡＴＥ
		/// </summary>
		/// <returns></returns>
		public bool Create_Cmd_Update () 
		{
			try 
			{
				OleCmdUpdate = new OleDbCommand();

				if ( OleCon != null ) 
				{
					OleCmdUpdate.Connection = OleCon;
					return true;
				}
				else 
				{
					throw new Exception("OleDbConnection OleCon が Null です。");
				}
			} 
			catch ( Exception err ) 
			{
				WriteErrLog("Create_Cmd_Update", err.Message, err.GetType());
				return false;
			}
		}// Create_Cmd_Update...



		/// <summary>
		/// OleDbコマンドオブジェクト指定４  ＩＮＳＥＲＴ
		/// </summary>
		/// <returns></returns>
		public bool Create_Cmd_Insert () 
		{
			try 
			{
				OleCmdInsert = new OleDbCommand();

				if ( OleCon != null ) 
				{
					OleCmdInsert.Connection = OleCon;
					return true;
				}
				else 
				{
					throw new Exception("OleDbConnection OleCon が Null です。");
				}
			} 
			catch ( Exception err ) 
			{
				WriteErrLog("Create_Cmd_Insert", err.Message, err.GetType());
				return false;
			}
		}// Create_Cmd_Insert...


		/// <summary>
		/// OleDbリーダーオブジェクト生成
		/// </summary>
		/// <returns></returns>
		public bool Create_Reader () 
		{
			try 
			{
				// OleCmd needs its CommandText, and OleCon must already be open because nothing
				// here opens it; otherwise ExecuteReader throws and false is returned.
				OleRs = OleCmd.ExecuteReader();
				return true;
			} 
			catch ( Exception err ) 
			{
				WriteErrLog("Create_Reader", err.Message, err.GetType());
				return false;
			}

		}// Create_Reader...



		/// <summary>
		/// OleDbアダプター取得
		/// </summary>
		/// <returns></returns>
		public bool Create_Adapter() 
		{
			try 
			{
				// Commands not yet created are assigned as null; Fill needs the select command to
				// have text.
				OleDa = new OleDbDataAdapter();
				OleDa.SelectCommand = OleCmdSelect;
				OleDa.DeleteCommand = OleCmdDelete;
				OleDa.UpdateCommand = OleCmdUpdate;
				OleDa.InsertCommand = OleCmdInsert;
				return true;
			} 
			catch ( Exception err ) 
			{
				WriteErrLog("Create_Adapter", err.Message, err.GetType());
				return false;
			}
		}// Create_Adapter...


		/// <summary>
		/// OleDbコマンドビルダー生成
		/// </summary>
		/// <returns></returns>
		public bool Create_Cb() 
		{
			try 
			{
				// The builder registers itself with the adapter and generates insert, update and
				// delete statements from the select command; RefreshSchema discards any it had
				// already generated.
				OleCb = new OleDbCommandBuilder(OleDa);
				if ( OleCb != null ) 
				{
					OleCb.RefreshSchema();
				}

					return true;
			} 
			catch ( Exception err ) 
			{
				WriteErrLog("Create_Cb", err.Message, err.GetType());
				return false;
			}
		}// Cb_Create...


		/// <summary>
		/// コネクション情報をそのまま返す
		/// </summary>
		public string StrCon
		{
			// Null until Create_Connection runs, and it includes the password when one was set.
			get { return strCon; }
		}//属性‥.


		/// <summary>
		/// Read only when Create_Connection builds the connection string.
		/// </summary>
		public string StrUserName 
		{
			get { return strUserName; }
			set { strUserName = value; }
		}


		/// <summary>
		/// パスワードを入力
		/// </summary>
		public string StrPasswd 
		{
			get { return strPasswd; }
			set { strPasswd = value; }
		}

		/// <summary>
		/// .mdbファイル名入力：Full Path OR UNC
		/// </summary>
		public string StrDbName 
		{
			get { return strDbName; }
			set { strDbName = value; }
		}


		/// <summary>
		/// ログを残す。
		/// </summary>
		/// <param name="strCName"></param>
		/// <param name="strMsg"></param>
		/// <param name="ex"></param>
		/// <returns></returns>
		public bool WriteErrLog(string strCName, string strMsg, Type ex) 
		{
			Dataset1	ds		= new Dataset1();
			bool		wrtErr;
			// The log path is the startup folder plus errlog.xml, with a separator added only when
			// the folder doesn't already end in one, e.g. C:\app becomes C:\app\errlog.xml.
			string		strPth	= String.Empty;


			// ファイル名のパス名
			if ( Application.StartupPath.EndsWith("\\") ) 
			{
				strPth = Application.StartupPath + "errlog.xml";
			}
			else 
			{
				strPth = Application.StartupPath + Path.DirectorySeparatorChar + "errlog.xml";
			}


			try  
			{
				// ファイルが存在しない場合は作成
				if ( ExitsFile(strPth) == false ) 
				{
					// Writing the empty dataset first guarantees that ReadXml below has a file to
					// read.
					ds.WriteXml(strPth);
				}

				// xmlの読み込み
				ds.ReadXml(strPth);

				// Each call reads the whole log, adds one row and rewrites the file, so the work
				// grows with the size of the log.
				DataRow		dr = ds.tblerror.NewRow();

				dr["hiduke"]	= DateTime.Now;
				dr["basyo"]		= strCName;
				dr["msg"]		= strMsg;
				// ToString on the Type gives its full name, e.g. System.Data.OleDb.OleDbException.
				dr["extype"]	= ex.ToString();

				// ログテーブルの作成
				ds.tblerror.Rows.Add(dr);

				// ログ保存
				ds.WriteXml(strPth);
				wrtErr = true;
			} 
			catch 
			{
				// A failure while logging is swallowed and reported only as false, so callers
				// never see an exception from here.
				wrtErr = false;
			}
			finally 
			{
				ds.Dispose();
			}

			return wrtErr;

		}//WriteErrLog




		/// <summary>
		/// クエリーの実行
		/// </summary>
		/// <param name="strSQL"></param>
		/// <returns>-1:Error 0以上は成功</returns>
		public int ExecuteSQL(String strSQL) 
		{
			// Unlike most methods here, this throws to the caller, and a failing Open also
			// propagates because it happens before the try.
			if ( OleCon == null ) 
			{
				throw new Exception("コネクションが作成されていません。");
			}

			int		rtmInt;
			
			OleCon.Open();
			OleDbCommand		vCmd	= new OleDbCommand(strSQL, OleCon);
			// Running inside a transaction lets a failing statement be rolled back before the
			// error is logged.
			OleDbTransaction	tran	= OleCon.BeginTransaction();
			vCmd.Transaction			= tran;
			try 
			{
				// The value returned is the number of affected rows, so a statement that matches
				// nothing returns 0, not -1. A statement with no row count, such as DDL, gives -1
				// from ExecuteNonQuery, and that is returned as 0 too.
				rtmInt = vCmd.ExecuteNonQuery();
				tran.Commit();
				return Math.Max(rtmInt, 0);
			} 
			catch ( Exception err ) 
			{
				tran.Rollback();
				WriteErrLog("ExecuteSQL", err.Message, err.GetType());
				// -1 is reserved for failure, since success is clamped to zero or more.
				return -1;
			}
			finally 
			{
				if ( OleCon != null ) 
				{
					// The connection is closed on success and on failure, so it is back in its
					// closed state on return.
					OleCon.Close();
				}
			}
		}// volExecuteSQL


		/// <summary>
		/// スキーマカタログ取得
		/// </summary>
		/// <returns></returns>
		public bool Create_Catalog () 
		{
			DataTable	dt_db, dt_tbl, dt_vw, dt_idx, dt_key, dt_typ;
			DataRow		dr;

			try 
			{
				if ( OleCon == null ) 
				{
					throw new Exception("コネクションが作成されていません。");
				}
				// DataSetオブジェクト初期化	
				// ここで完結
				dsCatalog = new DataSet();

				// ServerVersion and GetOleDbSchemaTable need an open connection; the finally block
				// closes it again.
				OleCon.Open();

				// DataTableオブジェクト生成

				// 接続しているデータベース
				dt_db = new DataTable("DATABASE");
				dt_db.Columns.Add(new DataColumn("DATABASE_NAME"));
				dt_db.Columns.Add(new DataColumn("DATASOURCE"));
				dt_db.Columns.Add(new DataColumn("PROVIDER"));
				dt_db.Columns.Add(new DataColumn("SERVER_VERSION"));
				dt_db.Columns.Add(new DataColumn("CONNECTION_TXT"));
				dr = dt_db.NewRow();

				dr["DATABASE_NAME"]		= OleCon.Database.ToString();		// データベース名
				dr["DATASOURCE"]		= OleCon.DataSource.ToString();		// データ元
				dr["PROVIDER"]			= OleCon.Provider.ToString();	// データベースプロバイダ
				dr["SERVER_VERSION"]	= OleCon.ServerVersion.ToString();	// サーバーバージョン
				dr["CONNECTION_TXT"]	= OleCon.ConnectionString.ToString();	// 接続文字列
				dt_db.Rows.Add(dr);


				// 表
				dt_tbl = OleCon.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new Object[] {null, null, null, "TABLE"});
				// Renaming lets callers find each table by name, e.g. dsCatalog.Tables["TABLES"];
				// the names must differ because a DataSet rejects duplicates.
				dt_tbl.TableName = "TABLES";

				// 接続しているtableのビュー取得
				dt_vw = OleCon.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new Object[] {null, null, null, "VIEW"});
				dt_vw.TableName = "VIEWS";

				// インデックス取得
				dt_idx = OleCon.GetOleDbSchemaTable(OleDbSchemaGuid.Indexes, new Object[] {null, null, null});
				dt_idx.TableName = "INDEXES";

				// 主キー取得
				dt_key = OleCon.GetOleDbSchemaTable(OleDbSchemaGuid.Primary_Keys, new Object[] {null, null, null});
				dt_key.TableName = "PKEYS";

				// タイプ取得
				dt_typ = OleCon.GetOleDbSchemaTable(OleDbSchemaGuid.Provider_Types, new Object[] {});
				dt_typ.TableName = "TYPES";

				// DataSetにDataTableを登録
				dsCatalog.Tables.Add(dt_db);
				// Tables are added only after every query has succeeded, so a failure leaves
				// dsCatalog as an empty DataSet.
				dsCatalog.Tables.Add(dt_tbl);
				dsCatalog.Tables.Add(dt_vw);
				dsCatalog.Tables.Add(dt_idx);
				dsCatalog.Tables.Add(dt_key);
				dsCatalog.Tables.Add(dt_typ);

				return true;
			} 
			catch ( Exception err ) 
			{
				WriteErrLog("CreateCatalog", err.Message, err.GetType());
				return false;
			}
			finally 
			{
				if ( OleCon != null ) 
				{
					OleCon.Close();
				}
			}
		}// vfCreateCatalog...

		/// <summary>
		/// テーブルのInsertのスクリプト作成
		/// type []の対応はしていない
		/// </summary>
		/// <param name="strTableName">テーブル名</param>
		/// <param name="strFileName">生成ファイル名</param>
		/// <param name="strFilter">抽出条件</param>
		/// <returns>-1:Error -1以上はRecord件数</returns>
		public int InsertScript(string strTableName, string strFileName, string strFilter) 
		{
			StreamWriter	wr = null;
			string			strWkBuff = string.Empty;
			int				intCnt = 0;

			// Create_Connection replaces OleCon and Create_Cmd builds OleCmd on it, so commands
			// made earlier stay on the old connection.
			if ( Create_Connection() == false ) 
			{
				return -1;
			}

			if ( Create_Cmd() == false ) 
			{
				return -1;
			}

			// The table name and filter are inserted as given, and an empty filter leaves out the
			// WHERE clause.
			OleCmd.CommandText = "SELECT * FROM " + strTableName;
			if ( strFilter != string.Empty ) 
			{
				OleCmd.CommandText += " WHERE " + strFilter;
			}

			// Opened here because Create_Reader doesn't open the connection; it is closed in the
			// finally block.
			OleCon.Open();
			try 
			{
				// ExecuteScalar returns null when the query yields no row, so an empty result
				// gives 0 records and no file is written.
				if ( OleCmd.ExecuteScalar() == null ) 
				{
					return 0;
				}
			
				if ( Create_Reader() == false ) 
				{
					return -1;
				}

				// Encoding.Default is the system ANSI code page, and false overwrites an existing
				// file.
				wr = new StreamWriter(strFileName, false, Encoding.Default);

				while ( OleRs.Read() ) 
				{
					// One line per row, with the column list repeated each time; e.g. columns A =
					// O'Neil and B = 5 in table T give INSERT INTO T(A,B) VALUES('O''Neil',5);
					strWkBuff = "INSERT INTO " + strTableName + "(";
	
					// フィールド名書き込み
					for ( int i = 0; i < OleRs.FieldCount; i ++ ) 
					{
						strWkBuff += OleRs.GetName(i) + ",";
					}

					// 最後の','をトリムして Values追加
					strWkBuff = strWkBuff.Substring(0, strWkBuff.Length - 1) + ") VALUES(";

					// データ書き込み
					for ( int i = 0; i < OleRs.FieldCount; i ++ ) 
					{
						// The format is chosen by the full name of the field's .NET type.
						switch ( OleRs.GetFieldType(i).ToString() ) 
						{
							case "System.String":
								// Single quotes are doubled; a DBNull string comes out as ''
								// because DBNull.ToString returns an empty string.
								strWkBuff += "'" + OleRs[i].ToString().Replace("'", "''") + "',";
								break;
							case "System.DateTime":
							case "datetime":
								// The date and time are written in the current culture's general
								// format. A DBNull date is written as NULL.
								strWkBuff += ( OleRs[i] is DBNull ) ? "NULL," : "'" + OleRs[i].ToString() + "',";
								break;
							default:
								// Other types are written through ToString in the current culture,
								// and a DBNull is written as NULL.
								strWkBuff += ( ( OleRs[i] is DBNull ) ? "NULL" : OleRs[i].ToString() ) + ",";
								break;
						}
					}// ... for データ書き込み
				
					// 最後の','をトリムして ");"を付与
					strWkBuff = strWkBuff.Substring(0, strWkBuff.Length - 1) + ");";

					// データ書き込み
					wr.WriteLine(strWkBuff);
					// Cleared so the next row starts from an empty buffer.
					strWkBuff = string.Empty;
					intCnt ++;
				}// .. while
				// The count is the number of rows, and so of INSERT lines, written.
				return intCnt;
			} 
			catch ( Exception err ) 
			{
				WriteErrLog("InsertScript", err.Message, err.GetType());
				return -1;
			}
			finally 
			{
				if ( wr != null ) 
				{
					wr.Close();
				}

				if ( OleRs != null ) 
				{
					OleRs.Close();
				}

				OleCon.Close();
			}

		}//function End... InsertScript


		/// <summary>
		/// CSV保存処理 progressbar付
		/// </summary>
		/// <param name="strFile">保存Filename</param>
		/// <param name="addCols">カラム追加有無 true:追加</param>
		/// <param name="addQuotation">カラム囲い文字 true:"</param>
		/// <returns></returns>
		public bool ExportCsvForm(object sender, String strFile, bool addCols, bool addQuotation ) 
		{
			StreamWriter	wr	 = null;
			string			strw = null;
			int				i	 = 0;
			// The progress form is shown without blocking, and DoEvents lets it paint before the
			// file is opened.
			frmProgressBar	fp = new frmProgressBar();

			try 
			{
				fp.StartPosition = FormStartPosition.CenterScreen;
				fp.Show();
				Application.DoEvents();
		
				wr = new StreamWriter(strFile, false, Encoding.Default);

				fp.MinValue = 0;

				// The exact type is compared, so only a DataTable or a DataView is written; any
				// other type leaves an empty file and still returns true, and a null sender
				// returns false through the catch.
				if ( sender.GetType() == typeof(DataTable) ) 
				{
					DataTable	t = (DataTable)sender;

					fp.MaxValue = t.Rows.Count;
					fp.InitialValueSet();

					// カラム追加
					if ( addCols == true ) 
					{
						foreach ( DataColumn dc in t.Columns ) 
						{
						
							if ( addQuotation == false ) 
							{
								strw += dc.ColumnName.ToString() + ",";
							}
							else 
							{
								strw += @"""" + dc.ColumnName.ToString() + @""",";
							}
						}

						// 最後の、トリム
						strw = strw.Substring(0, strw.Length - 1);

						// 書込
						wr.WriteLine(strw);
						strw = string.Empty;
					}

			
					foreach ( DataRow dr in t.Rows ) 
					{
						foreach ( DataColumn dc in t.Columns ) 
						{
						
							if ( addQuotation == false ) 
							{
								strw += dr[dc].ToString() + ",";
							}
							else 
							{
								// In quoted mode, quotes inside a value are doubled, e.g. a"b
								// becomes "a""b"; unquoted mode writes commas and line breaks as
								// they are.
								strw += @"""" + dr[dc].ToString().Replace(@"""", @"""""") + @""",";
							}
						}

						// 最後の、トリム
						strw = strw.Substring(0, strw.Length - 1);

						// 書込
						wr.WriteLine(strw);
						strw = string.Empty;
						i ++;

						// Progress is updated after each row, and DoEvents keeps the form
						// responsive during long exports.
						fp.PresentValue = i;
						fp.PresentLocationSet();
						fp.ShowCounter();
						Application.DoEvents();
					}// foreach
				}
				else if ( sender.GetType() == typeof(DataView) ) 
				{
					// Rows come in the view's sort and filter order, while the columns come from
					// the underlying table.
					DataView	t = (DataView)sender;

					fp.MaxValue = t.Count;
					fp.InitialValueSet();

					// カラム追加
					if ( addCols == true ) 
					{
						foreach ( DataColumn dc in t.Table.Columns ) 
						{
						
							if ( addQuotation == false ) 
							{
								strw += dc.ColumnName.ToString() + ",";
							}
							else 
							{
								strw += @"""" + dc.ColumnName.ToString() + @""",";
							}
						}

						// 最後の、トリム
						strw = strw.Substring(0, strw.Length - 1);

						// 書込
						wr.WriteLine(strw);
						strw = string.Empty;
					}

					for ( int j = 0; j < t.Count; j ++ ) 
					{
						foreach ( DataColumn dc in t.Table.Columns ) 
						{
						
							if ( addQuotation == false ) 
							{
								// Row gives the underlying DataRow, so values are read from it by
								// column.
								strw += t[j].Row[dc].ToString() + ",";
							}
							else 
							{
								strw += @"""" + t[j].Row[dc].ToString().Replace(@"""", @"""""") + @""",";
							}
						}

						// 最後の、トリム
						strw = strw.Substring(0, strw.Length - 1);

						// 書込
						wr.WriteLine(strw);
						strw = string.Empty;
						i ++;

						fp.PresentValue = i;
						fp.PresentLocationSet();
						fp.ShowCounter();
						Application.DoEvents();
					}// foreach
				}

				return true;
			} 
			catch ( Exception err ) 
			{
				WriteErrLog("ExportCsvForm", err.Message, err.GetType());
				return false;
			}
			finally 
			{
				if ( wr != null ) 
				{
					wr.Close();
					wr = null;
				}
				// The progress form is closed and disposed on both success and failure.
				fp.Close();
				fp.Dispose();
			}
		}// ExportCsvForm

	}// end ...class
}// end...namespace
