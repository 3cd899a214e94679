/*
 * A Windows Forms window for running SQL against an OLE DB database through the libolemdb instance
 * held in L. At Load it copies StrDbName into L and prepares the connection, select command,
 * adapter and catalog. It then builds a tree of database info, tables, views, indexes, primary
 * keys and data types from L.dsCatalog. EnterSQL runs the text of txtConsole, fills the shared
 * DataSet ds through L.OleDa and binds its "Table" to the grid. From there the toolbar can write
 * edits back or export ds as CSV or XML. Tree nodes can be dragged into the console, expanded to
 * list their columns, or opened and exported as INSERT scripts from the context menu.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Text;
using Elbelor.Libs;

namespace Elbelor.Libs 
{
	/// <summary>
	/// StrDbName プロパティに接続文字列をセットする。
	/// 必要なもの libolemdb.cs
	/// </summary>
	public class frmSqlReader : System.Windows.Forms.Form
	{
		#region コントロールプライベート変数
        // 確認メッセージ
		private const string STR_FILTER_CSV = "(*.csv)CSVファイル|*.csv|(*.txt)テキストファイル|*.txt|(*.*)すべてのファイル|*.* ";
		private const string STR_FILTER_XML = "XMLファイル(*.xml)|*.xml";
		/// <summary>
		/// Shared by the open, save and INSERT export dialogs.
		/// </summary>
		private const string STR_FILTER_SQL = "(*.sql)SQLスクリプト|*.sql|(*.txt)テキストファイル|*.txt|(*.*)すべてのファイル|*.*";
		/// <summary>
		/// Appended to the messages raised in Load and EnterSQL, which are also written by
		/// L.WriteErrLog.
		/// </summary>
		private const string STR_ERRLOG		= "\r\n詳細はエラーログを確認してください。";
		private const string STR_EXPORTOK	= "エクスポートが完了しました。";
		#endregion

		#region コントロール変数
		private System.Windows.Forms.ToolBar toolBar1;
		private System.Windows.Forms.ToolBarButton toolBar_save;
		private System.Windows.Forms.ToolBarButton toolBar_road;
		private System.Windows.Forms.ToolBarButton toolBar_enter;
		private System.Windows.Forms.SaveFileDialog saveFileDialog1;
		private System.Windows.Forms.OpenFileDialog openFileDialog1;
		private System.Windows.Forms.ToolBarButton toolBar_update;
		private System.Windows.Forms.ToolBarButton toolBar_xml;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.TreeView treeView1;
		private System.Windows.Forms.ContextMenu contextMenu1;
		private System.Windows.Forms.Splitter splitter1;
		private System.Windows.Forms.Splitter splitter2;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.TabPage tab_SQL;
		private System.Windows.Forms.TabPage tab_ERR;
		private System.Windows.Forms.MenuItem conmenu_open;
		private System.Windows.Forms.ToolBarButton toolBar_new;
		private System.Windows.Forms.ToolBarButton toolBar_csv;
		private System.Windows.Forms.Panel panel3;
		private System.Windows.Forms.StatusBar statusBar1;
		private System.Windows.Forms.StatusBarPanel statusBarPanel1;
		private System.Windows.Forms.RichTextBox txtConsole;
		private System.Windows.Forms.DataGrid dataGrid;
		private System.Windows.Forms.TextBox txtLog;
		private System.Windows.Forms.MenuItem conmenu_insert;
		private System.Windows.Forms.ImageList imageList1;
		private System.ComponentModel.IContainer components;
		#endregion

		#region フィールド変数
		// libolemdbの実体作成
		private libolemdb L		= new libolemdb();
		// データセット
		private DataSet ds		= new DataSet("SqlReader");
		/// <summary>
		/// Copied into L at Load and used as the root node's text, so it must be set before the
		/// form is shown; later changes do not reach L.
		/// </summary>
		private string _strDbName = string.Empty;
		#endregion
		
		#region コンストラクタ
		public frmSqlReader()
		{
			//Windows フォーム デザイナ サポートに必要です。
			InitializeComponent();
		}
		#endregion
		
		#region リソース クリーンアップ
		/// <summary>
		/// 使用されているリソースに後処理を実行します。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Only managed components are released here; the designer registers imageList1 in
			// components.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion

		#region Windows フォーム デザイナで生成されたコード 
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を 
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = 
					new System.Resources.ResourceManager(typeof(frmSqlReader));
			this.toolBar1 = new System.Windows.Forms.ToolBar();
			this.toolBar_new = new System.Windows.Forms.ToolBarButton();
			this.toolBar_save = new System.Windows.Forms.ToolBarButton();
			this.toolBar_road = new System.Windows.Forms.ToolBarButton();
			this.toolBar_enter = new System.Windows.Forms.ToolBarButton();
			this.toolBar_update = new System.Windows.Forms.ToolBarButton();
			this.toolBar_xml = new System.Windows.Forms.ToolBarButton();
			this.toolBar_csv = new System.Windows.Forms.ToolBarButton();
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
			this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
			this.panel2 = new System.Windows.Forms.Panel();
			this.txtConsole = new System.Windows.Forms.RichTextBox();
			this.splitter1 = new System.Windows.Forms.Splitter();
			this.treeView1 = new System.Windows.Forms.TreeView();
			this.contextMenu1 = new System.Windows.Forms.ContextMenu();
			this.conmenu_open = new System.Windows.Forms.MenuItem();
			this.conmenu_insert = new System.Windows.Forms.MenuItem();
			this.splitter2 = new System.Windows.Forms.Splitter();
			this.panel1 = new System.Windows.Forms.Panel();
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.tab_SQL = new System.Windows.Forms.TabPage();
			this.dataGrid = new System.Windows.Forms.DataGrid();
			this.tab_ERR = new System.Windows.Forms.TabPage();
			this.txtLog = new System.Windows.Forms.TextBox();
			this.panel3 = new System.Windows.Forms.Panel();
			this.statusBar1 = new System.Windows.Forms.StatusBar();
			this.statusBarPanel1 = new System.Windows.Forms.StatusBarPanel();
			this.panel2.SuspendLayout();
			this.panel1.SuspendLayout();
			this.tabControl1.SuspendLayout();
			this.tab_SQL.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.dataGrid)).BeginInit();
			this.tab_ERR.SuspendLayout();
			this.panel3.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanel1)).BeginInit();
			this.SuspendLayout();
			// 
			// toolBar1
			// 
			this.toolBar1.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
																						this.toolBar_new,
																						this.toolBar_save,
																						this.toolBar_road,
																						this.toolBar_enter,
																						this.toolBar_update,
																						this.toolBar_xml,
																						this.toolBar_csv});
			this.toolBar1.ButtonSize = new System.Drawing.Size(25, 25);
			this.toolBar1.DropDownArrows = true;
			this.toolBar1.ImageList = this.imageList1;
			this.toolBar1.Location = new System.Drawing.Point(0, 0);
			this.toolBar1.Name = "toolBar1";
			this.toolBar1.ShowToolTips = true;
			this.toolBar1.Size = new System.Drawing.Size(792, 31);
			this.toolBar1.TabIndex = 1;
			this.toolBar1.TextAlign = System.Windows.Forms.ToolBarTextAlign.Right;
			this.toolBar1.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBar1_ButtonClick);
			// 
			// toolBar_new
			// 
			this.toolBar_new.ImageIndex = 0;
			this.toolBar_new.ToolTipText = "新規SQLステートメント";
			// 
			// toolBar_save
			// 
			this.toolBar_save.ImageIndex = 2;
			this.toolBar_save.ToolTipText = "スクリプト保存";
			// 
			// toolBar_road
			// 
			this.toolBar_road.ImageIndex = 5;
			this.toolBar_road.ToolTipText = "スクリプトを開く";
			// 
			// toolBar_enter
			// 
			this.toolBar_enter.ImageIndex = 4;
			this.toolBar_enter.ToolTipText = "SQL実行";
			// 
			// toolBar_update
			// 
			this.toolBar_update.ImageIndex = 1;
			this.toolBar_update.ToolTipText = "更新";
			// 
			// toolBar_xml
			// 
			this.toolBar_xml.ImageIndex = 3;
			this.toolBar_xml.ToolTipText = "xml形式で出力";
			// 
			// toolBar_csv
			// 
			this.toolBar_csv.ImageIndex = 3;
			this.toolBar_csv.ToolTipText = "表形式でエクスポート";
			// 
			// imageList1
			// 
			this.imageList1.ImageSize = new System.Drawing.Size(16, 16);
			this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
			this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// saveFileDialog1
			// 
			this.saveFileDialog1.Title = "名前を付けて保存";
			// 
			// openFileDialog1
			// 
			this.openFileDialog1.Title = "ファイルを開く";
			// 
			// panel2
			// 
			this.panel2.Controls.Add(this.txtConsole);
			this.panel2.Controls.Add(this.splitter1);
			this.panel2.Controls.Add(this.treeView1);
			this.panel2.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel2.Font = new System.Drawing.Font("MS UI Gothic", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.panel2.Location = new System.Drawing.Point(0, 31);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(792, 225);
			this.panel2.TabIndex = 3;
			// 
			// txtConsole
			// 
			this.txtConsole.AcceptsTab = true;
			this.txtConsole.AllowDrop = true;
			this.txtConsole.Dock = System.Windows.Forms.DockStyle.Fill;
			this.txtConsole.Font = new System.Drawing.Font("MS UI Gothic", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.txtConsole.ForeColor = System.Drawing.Color.Indigo;
			this.txtConsole.Location = new System.Drawing.Point(0, 0);
			this.txtConsole.Name = "txtConsole";
			this.txtConsole.Size = new System.Drawing.Size(600, 225);
			this.txtConsole.TabIndex = 0;
			this.txtConsole.Text = "";
			this.txtConsole.WordWrap = false;
			this.txtConsole.DragDrop += new System.Windows.Forms.DragEventHandler(this.txtConsole_DragDrop);
			this.txtConsole.DragEnter += new System.Windows.Forms.DragEventHandler(this.txtConsole_DragEnter);
			// 
			// splitter1
			// 
			this.splitter1.Dock = System.Windows.Forms.DockStyle.Right;
			this.splitter1.Font = new System.Drawing.Font("MS UI Gothic", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.splitter1.Location = new System.Drawing.Point(600, 0);
			this.splitter1.Name = "splitter1";
			this.splitter1.Size = new System.Drawing.Size(8, 225);
			this.splitter1.TabIndex = 2;
			this.splitter1.TabStop = false;
			// 
			// treeView1
			// 
			this.treeView1.ContextMenu = this.contextMenu1;
			this.treeView1.Dock = System.Windows.Forms.DockStyle.Right;
			this.treeView1.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.treeView1.ImageIndex = -1;
			this.treeView1.Location = new System.Drawing.Point(608, 0);
			this.treeView1.Name = "treeView1";
			this.treeView1.SelectedImageIndex = -1;
			this.treeView1.Size = new System.Drawing.Size(184, 225);
			this.treeView1.TabIndex = 1;
			this.treeView1.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeView1_AfterSelect);
			this.treeView1.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.treeView1_BeforeExpand);
			this.treeView1.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.treeView1_ItemDrag);
			// 
			// contextMenu1
			// 
			this.contextMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						 this.conmenu_open,
																						 this.conmenu_insert});
			// 
			// conmenu_open
			// 
			this.conmenu_open.Enabled = false;
			this.conmenu_open.Index = 0;
			this.conmenu_open.Text = "開く(&O)";
			this.conmenu_open.Click += new System.EventHandler(this.conmenu_open_Click);
			// 
			// conmenu_insert
			// 
			this.conmenu_insert.Enabled = false;
			this.conmenu_insert.Index = 1;
			this.conmenu_insert.Text = "INSERT文でエクスポート(&E)";
			this.conmenu_insert.Click += new System.EventHandler(this.conmenu_insert_Click);
			// 
			// splitter2
			// 
			this.splitter2.Dock = System.Windows.Forms.DockStyle.Top;
			this.splitter2.Location = new System.Drawing.Point(0, 256);
			this.splitter2.Name = "splitter2";
			this.splitter2.Size = new System.Drawing.Size(792, 8);
			this.splitter2.TabIndex = 5;
			this.splitter2.TabStop = false;
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.tabControl1);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel1.Location = new System.Drawing.Point(0, 264);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(792, 230);
			this.panel1.TabIndex = 4;
			// 
			// tabControl1
			// 
			this.tabControl1.Alignment = System.Windows.Forms.TabAlignment.Bottom;
			this.tabControl1.Controls.Add(this.tab_SQL);
			this.tabControl1.Controls.Add(this.tab_ERR);
			this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabControl1.ItemSize = new System.Drawing.Size(60, 17);
			this.tabControl1.Location = new System.Drawing.Point(0, 0);
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.Size = new System.Drawing.Size(792, 230);
			this.tabControl1.TabIndex = 6;
			// 
			// tab_SQL
			// 
			this.tab_SQL.Controls.Add(this.dataGrid);
			this.tab_SQL.Location = new System.Drawing.Point(4, 4);
			this.tab_SQL.Name = "tab_SQL";
			this.tab_SQL.Size = new System.Drawing.Size(784, 205);
			this.tab_SQL.TabIndex = 0;
			this.tab_SQL.Text = "実行結果";
			// 
			// dataGrid
			// 
			this.dataGrid.AlternatingBackColor = System.Drawing.Color.GhostWhite;
			this.dataGrid.BackColor = System.Drawing.Color.GhostWhite;
			this.dataGrid.BackgroundColor = System.Drawing.SystemColors.ControlDark;
			this.dataGrid.CaptionBackColor = System.Drawing.Color.RoyalBlue;
			this.dataGrid.CaptionForeColor = System.Drawing.Color.White;
			this.dataGrid.CaptionVisible = false;
			this.dataGrid.DataMember = "";
			this.dataGrid.Dock = System.Windows.Forms.DockStyle.Fill;
			this.dataGrid.FlatMode = true;
			this.dataGrid.Font = new System.Drawing.Font("Tahoma", 8F);
			this.dataGrid.ForeColor = System.Drawing.Color.MidnightBlue;
			this.dataGrid.GridLineColor = System.Drawing.Color.RoyalBlue;
			this.dataGrid.HeaderBackColor = System.Drawing.Color.MidnightBlue;
			this.dataGrid.HeaderFont = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
			this.dataGrid.HeaderForeColor = System.Drawing.Color.Lavender;
			this.dataGrid.LinkColor = System.Drawing.Color.Teal;
			this.dataGrid.Location = new System.Drawing.Point(0, 0);
			this.dataGrid.Name = "dataGrid";
			this.dataGrid.ParentRowsBackColor = System.Drawing.Color.Lavender;
			this.dataGrid.ParentRowsForeColor = System.Drawing.Color.MidnightBlue;
			this.dataGrid.PreferredColumnWidth = 85;
			this.dataGrid.PreferredRowHeight = 20;
			this.dataGrid.RowHeaderWidth = 50;
			this.dataGrid.SelectionBackColor = System.Drawing.Color.Teal;
			this.dataGrid.SelectionForeColor = System.Drawing.Color.PaleGreen;
			this.dataGrid.Size = new System.Drawing.Size(784, 205);
			this.dataGrid.TabIndex = 0;
			// 
			// tab_ERR
			// 
			this.tab_ERR.Controls.Add(this.txtLog);
			this.tab_ERR.Location = new System.Drawing.Point(4, 4);
			this.tab_ERR.Name = "tab_ERR";
			this.tab_ERR.Size = new System.Drawing.Size(784, 205);
			this.tab_ERR.TabIndex = 1;
			this.tab_ERR.Text = "Log";
			this.tab_ERR.Visible = false;
			// 
			// txtLog
			// 
			this.txtLog.Dock = System.Windows.Forms.DockStyle.Fill;
			this.txtLog.Font = new System.Drawing.Font("MS UI Gothic", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.txtLog.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(192)));
			this.txtLog.Location = new System.Drawing.Point(0, 0);
			this.txtLog.Multiline = true;
			this.txtLog.Name = "txtLog";
			this.txtLog.Size = new System.Drawing.Size(784, 205);
			this.txtLog.TabIndex = 0;
			this.txtLog.TabStop = false;
			this.txtLog.Text = "";
			// 
			// panel3
			// 
			this.panel3.Controls.Add(this.statusBar1);
			this.panel3.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panel3.Location = new System.Drawing.Point(0, 494);
			this.panel3.Name = "panel3";
			this.panel3.Size = new System.Drawing.Size(792, 24);
			this.panel3.TabIndex = 6;
			// 
			// statusBar1
			// 
			this.statusBar1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.statusBar1.Location = new System.Drawing.Point(0, 0);
			this.statusBar1.Name = "statusBar1";
			this.statusBar1.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
																						 this.statusBarPanel1});
			this.statusBar1.ShowPanels = true;
			this.statusBar1.Size = new System.Drawing.Size(792, 24);
			this.statusBar1.TabIndex = 0;
			// 
			// statusBarPanel1
			// 
			this.statusBarPanel1.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
			this.statusBarPanel1.Width = 776;
			// 
			// frmSqlReader
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.ClientSize = new System.Drawing.Size(792, 518);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.panel3);
			this.Controls.Add(this.splitter2);
			this.Controls.Add(this.panel2);
			this.Controls.Add(this.toolBar1);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "frmSqlReader";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "frmSqlReader SQLリーダー";
			this.Load += new System.EventHandler(this.frmSqlReader_Load);
			this.panel2.ResumeLayout(false);
			this.panel1.ResumeLayout(false);
			this.tabControl1.ResumeLayout(false);
			this.tab_SQL.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.dataGrid)).EndInit();
			this.tab_ERR.ResumeLayout(false);
			this.panel3.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanel1)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		#region プロパティ
		/// <summary>
		/// データベース名をセットします。
		/// </summary>
		public string StrDbName
		{
			get{ return _strDbName; }
			set{ _strDbName = value; }
		}
		#endregion

		//*************************************************************
		// イベントハンドラ
		//*************************************************************
		#region フォームロードイベント
		private void frmSqlReader_Load(object sender, System.EventArgs e)
		{
			// データベース名を保持
			L.StrDbName = this._strDbName;
			
			// Each step runs only after the one before it succeeded. A false return becomes an
			// exception so that one handler logs and shows it, and the tree is built only when all
			// four steps pass.
			try
			{
				// コネクションを作成
				if (!L.Create_Connection())
				{
					throw new Exception("Connection Error! データベースに接続できませんでした。" + STR_ERRLOG);
				}
				// コマンドに実行オブジェクトをセット
				if (!L.Create_Cmd_Select())
				{
					throw new Exception("Command Error! SELECTコマンドを用意できませんでした。" + STR_ERRLOG);
				}
				// データセットアダプタを作成
				if (!L.Create_Adapter())
				{
					throw new Exception("DataAdapter Error! データアダプタを用意できませんでした。" + STR_ERRLOG);
				}
				//　データ定義情報を取得
				if (!L.Create_Catalog())
				{
					throw new Exception("データベース簡易カタログを作成できませんでした。" + STR_ERRLOG);
				}
				// ツリービューを作成
				CreateTreeView();
			}
			catch(Exception ex)
			{
				// エラー通知
				L.WriteErrLog(this.Name, ex.Message, ex.GetType());
				// After a failure the form stays open with an empty tree.
				MessageBox.Show(ex.Message, "Error"
								, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
		#endregion

		#region ツールバークリックイベント
		// ツールバークリック
		private void toolBar1_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			//---------------------------------------------------------------------------
			// CSVにエクスポート
			if (e.Button == toolBar_csv && dataGrid.DataSource != null)
			{
				// 保存ダイログを開く
				this.saveFileDialog1.Filter = STR_FILTER_CSV;
				if (saveFileDialog1.ShowDialog() == DialogResult.OK)
				{
					// The grid is bound only after a query returned a table, so the export reads
					// ds.Tables["Table"], the name DataAdapter.Fill gives its first result.
					Cursor.Current = Cursors.WaitCursor;
					// CSV形式でエクスポート実行
					if (L.ExportCsvForm(ds.Tables["Table"],saveFileDialog1.FileName, true, true))
					{
						MessageBox.Show(STR_EXPORTOK, "確認", MessageBoxButtons.OK, MessageBoxIcon.Question);
					}
					Cursor.Current = Cursors.Default;
				}
			}

			//---------------------------------------------------------------------------
			// 新規
			if (e.Button == toolBar_new)
			{
				// When nothing was edited, the script is cleared without asking and the grid keeps
				// its last result.
				if (txtConsole.Modified)
				{
					DialogResult result;
					result = MessageBox.Show("スクリプトウィンドウが変更されています。\r\n"
										+ "変更を保存しますか？"
										, "確認"
										, MessageBoxButtons.YesNoCancel
										, MessageBoxIcon.Exclamation);
					// SavingFile returns false when the dialog is cancelled or writing throws, so
					// the reset is abandoned and the script survives.
					if (result == DialogResult.Yes && ! SavingFile())
					{
						result = DialogResult.Cancel;
					}
					// Yes after a save, and No, clear the script and the grid; Cancel, or a save
					// that was cancelled or failed, keeps them.
					if (result != DialogResult.Cancel)
					{
						txtConsole.Text = string.Empty;
						dataGrid.DataSource = null;
					}
				}
				else
				{
					txtConsole.Text = string.Empty;
				}
			}

			//---------------------------------------------------------------------------
			// SQL文を実行
			if (e.Button == toolBar_enter)
			{
				Cursor.Current = Cursors.WaitCursor;
				EnterSQL(this.txtConsole.Text);
				Cursor.Current = Cursors.Default;
			}

			//---------------------------------------------------------------------------
			// 更新
			if (e.Button == toolBar_update)
			{
				try
				{
					// Sends rows added, changed or deleted in the grid through L.OleDa. Errors are
					// appended to the Log tab and the error log instead of being shown in a
					// message box.
					L.OleDa.Update(ds);
				}
				catch(Exception ex)
				{
					txtLog.Text += ex.Message + "\n";
					this.tabControl1.SelectedTab = tab_ERR;
					L.WriteErrLog(this.Name, ex.Message, ex.GetType());
				}
			}

			//---------------------------------------------------------------------------
			// XMLに出力
			if (e.Button == toolBar_xml)
			{
				try
				{
					// Writes every table in ds, and only when a result is bound to the grid.
					if (dataGrid.DataSource != null)
					{
						saveFileDialog1.Filter = STR_FILTER_XML;
						if (saveFileDialog1.ShowDialog() == DialogResult.OK)
						{
							if (ds != null)
							{
								Cursor.Current = Cursors.WaitCursor;
								ds.WriteXml(saveFileDialog1.FileName);
								Cursor.Current = Cursors.Default;
								MessageBox.Show(STR_EXPORTOK, "確認", MessageBoxButtons.OK, MessageBoxIcon.Information);
							}
						}
					}
				}
				catch(Exception ex)
				{
					MessageBox.Show(ex.Message, "Error"
						, MessageBoxButtons.OK, MessageBoxIcon.Error);
					L.WriteErrLog(this.Name, ex.Message, ex.GetType());
				}
			}

			//---------------------------------------------------------------------------
			// 保存
			if (e.Button == toolBar_save)
			{
				Cursor.Current = Cursors.WaitCursor;
				SavingFile();
				Cursor.Current = Cursors.Default;
			}

			//---------------------------------------------------------------------------
			// 開く
			if (e.Button == toolBar_road)
			{
				try
				{
					this.openFileDialog1.Filter = STR_FILTER_SQL;
					// Read with Encoding.Default, as SavingFile writes, so a saved script reopens
					// unchanged. If reading fails, the console keeps its previous text.
					if (openFileDialog1.ShowDialog() == DialogResult.OK)
					{
						// ファイルを読む
						StreamReader sReader = new StreamReader(openFileDialog1.FileName, Encoding.Default);
						this.txtConsole.Text = sReader.ReadToEnd();
						sReader.Close();
					}
				}
				catch(System.Exception ex)
				{
					MessageBox.Show(ex.Message, "Error"
						, MessageBoxButtons.OK, MessageBoxIcon.Error);
					L.WriteErrLog(this.Name, ex.Message, ex.GetType());
				}
			}
		}
		#endregion

		#region SQL実行
		// ****************************************** 汎用の処理
		private void EnterSQL(string strSQL)
		{
			// Unbinds first so the grid does not show a table while it is being cleared and
			// refilled.
			dataGrid.DataSource = null;
			
			L.OleCmdSelect.CommandText = strSQL;
			// Without clearing, Fill would merge the new result into the existing "Table", mixing
			// the rows and columns of two queries.
			ds.Tables.Clear();
			try
			{
				L.OleDa.Fill(ds);
				
				// A statement that returns no result set, such as INSERT or DDL, leaves ds without
				// tables and takes the else branch, which only logs that it ran.
				if (ds.Tables.Count > 0)
				{
					// UPDATE文生成
					if (! L.Create_Cb())
					{
						// When Create_Cb fails, the grid stays unbound and the message reaches the
						// Log tab through the catch below.
						throw new Exception("DMLステートメントを自動生成できませんでした。"
										+ STR_ERRLOG);
					}
					
					dataGrid.DataSource = ds.Tables["Table"];
					this.tabControl1.SelectedTab = tab_SQL;
					// For a result of 120 rows and 5 columns the status reads 取得件数 行->120 列->5.
					this.statusBarPanel1.Text = "取得件数 行->" 
						+ ds.Tables["Table"].Rows.Count.ToString()
						+ " 列->" + ds.Tables["Table"].Columns.Count.ToString();
				}
				else
				{
					this.txtLog.Text += "処理されました。\n";
					this.tabControl1.SelectedTab = tab_ERR;
					this.txtConsole.Focus();
					this.statusBarPanel1.Text = "実行しました。\n";
				}
			}
			catch(Exception ex)
			{
				// Messages are appended rather than replaced, so the Log tab keeps earlier errors.
				txtLog.Text += ex.Message + "\r\n";
				this.tabControl1.SelectedTab = tab_ERR;
				this.statusBarPanel1.Text = "エラーが発生しました。";
				L.WriteErrLog(this.Name, ex.Message, ex.GetType());
			}
		}
		#endregion

		#region ツリービュー作成
		/// <summary>
		/// Builds one root named after L.StrDbName with six category nodes, reading the DATABASE,
		/// TABLES, VIEWS, INDEXES, PKEYS and TYPES tables of L.dsCatalog, which Create_Catalog must
		/// have filled. The labels テーブル and ビュー are compared by text in the expand, select and
		/// context menu handlers, so renaming them here needs the same change there.
		/// </summary>
		private void CreateTreeView()
		{
			// ルートに接続データベース
			TreeNode root = new TreeNode(L.StrDbName);

			TreeNode Ndatabase = new TreeNode("データベース情報");
			TreeNode Ntables = new TreeNode("テーブル");
			TreeNode Nview = new TreeNode("ビュー");
			TreeNode Nindex = new TreeNode("インデックス");
			TreeNode Nprimekey = new TreeNode("主キー");
			TreeNode Ntypes = new TreeNode("利用可能なデータ型");

			// ---------------- データベース情報の抜粋してツリービューに挿入
			for(int i=0; i < L.dsCatalog.Tables["DATABASE"].Columns.Count; i++)
			{
				// Only the first row of DATABASE is read, and each column with a non-empty value
				// becomes one child. With no rows, Rows[0] throws.
				if (L.dsCatalog.Tables["DATABASE"].Rows[0][i].ToString() != string.Empty)
				{
					TreeNode Ndatabasechild = new TreeNode();
					Ndatabasechild.Text = L.dsCatalog.Tables["DATABASE"].Rows[0][i].ToString();
					Ndatabase.Nodes.Add(Ndatabasechild);
				}
			}
			root.Nodes.Add(Ndatabase);

			// ------------------- テーブルをツリービューの挿入
			for(int i=0; i < L.dsCatalog.Tables["TABLES"].Rows.Count; i++)
			{
				TreeNode Ntablechild = new TreeNode();
				Ntablechild.Text = L.dsCatalog.Tables["TABLES"].Rows[i]["TABLE_NAME"].ToString();
				// The empty child gives the node an expand button; treeView1_BeforeExpand clears
				// it and loads the real columns.
				Ntablechild.Nodes.Add("");   // カラムを展開するためのノードを作成
				Ntables.Nodes.Add(Ntablechild);
			}
			root.Nodes.Add(Ntables);

			// ------------------- ビューをツリービューの挿入
			for(int i=0; i < L.dsCatalog.Tables["VIEWS"].Rows.Count; i++)
			{
				TreeNode Nviewchild = new TreeNode();
				Nviewchild.Text = L.dsCatalog.Tables["VIEWS"].Rows[i]["TABLE_NAME"].ToString();
				Nviewchild.Nodes.Add("");   // カラムを展開するためのノードを作成
				Nview.Nodes.Add(Nviewchild);
			}
			root.Nodes.Add(Nview);
			
			// ------------------- インデックスをツリービューの挿入
			for(int i=0; i < L.dsCatalog.Tables["INDEXES"].Rows.Count; i++)
			{
				TreeNode Nindexchild = new TreeNode();
				Nindexchild.Text = L.dsCatalog.Tables["INDEXES"].Rows[i]["INDEX_NAME"].ToString();
				Nindex.Nodes.Add(Nindexchild);
			}
			root.Nodes.Add(Nindex);

			// ------------------- 主キーをツリービューの挿入
			for(int i=0; i < L.dsCatalog.Tables["PKEYS"].Rows.Count; i++)
			{
				TreeNode Nprimekeychild = new TreeNode();
				Nprimekeychild.Text = L.dsCatalog.Tables["PKEYS"].Rows[i]["PK_NAME"].ToString();
				Nprimekey.Nodes.Add(Nprimekeychild);
			}
			root.Nodes.Add(Nprimekey);

			// ------------------- 利用可能なデータ型をツリービューの挿入
			for(int i=0; i < L.dsCatalog.Tables["TYPES"].Rows.Count; i++)
			{
				TreeNode Ntypeschild = new TreeNode();
				Ntypeschild.Text = L.dsCatalog.Tables["TYPES"].Rows[i]["TYPE_NAME"].ToString();
				Ntypes.Nodes.Add(Ntypeschild);
			}

			root.Nodes.Add(Ntypes);
			
			// Each call adds another root, so the tree is built once, at Load.
			treeView1.Nodes.Add(root);
		}
		#endregion
		
		#region ノードに子ノードを登録（テーブルとビュー）
		// ---------------------------------- ノードを開く前にノードに子ノードを登録（テーブルとビュー）
		private void treeView1_BeforeExpand(object sender, System.Windows.Forms.TreeViewCancelEventArgs e)
		{
			// Only direct children of the テーブル and ビュー nodes load columns; other nodes expand with
			// what CreateTreeView gave them.
			TreeNode selectedNode = e.Node;
				
			// テーブルが展開されたら
			if ((selectedNode.Parent != null) 
				&& (selectedNode.Parent.Text == "テーブル"))
			{
				// 子ノードを初期化
				selectedNode.Nodes.Clear();
				
				// The connection is open only for the schema query. The restrictions are catalog,
				// schema, table name and column name, so only the table name filters. Children are
				// rebuilt on every expansion.
				this.L.OleCon.Open();
				DataTable dt = new DataTable("COLUMNS");
	             
				// データベース定義情報を取得するのに必要なパラメータを準備
				// テーブルのカラム情報を取得
				dt = this.L.OleCon.GetOleDbSchemaTable(System.Data.OleDb.OleDbSchemaGuid.Columns
					, new object[]{ null, null, selectedNode.Text, null});
	                    
				// カラムを展開
				for (int i=0; i < dt.Rows.Count; i++)
				{
					TreeNode nColumn = new TreeNode();
					nColumn.Text = dt.Rows[i]["COLUMN_NAME"].ToString();
					selectedNode.Nodes.Add(nColumn);
				}
				this.L.OleCon.Close();
				return;
			}
            
			// ビューが展開されたら
			if ((selectedNode.Parent != null) 
				&& (selectedNode.Parent.Text == "ビュー"))
			{
				selectedNode.Nodes.Clear();
                	
				this.L.OleCon.Open();
				// Same lookup as for tables, since OleDbSchemaGuid.Columns also lists the columns
				// of views.
				DataTable dt = new DataTable("COLUMNS");
				// テーブルのカラム情報を取得
				dt = this.L.OleCon.GetOleDbSchemaTable(System.Data.OleDb.OleDbSchemaGuid.Columns
					, new object[]{ null, null, selectedNode.Text, null});
	                   
				// カラムを展開
				for (int i=0; i < dt.Rows.Count; i++)
				{
					TreeNode nColumn = new TreeNode();
					nColumn.Text = dt.Rows[i]["COLUMN_NAME"].ToString();
					selectedNode.Nodes.Add(nColumn);
				}
				this.L.OleCon.Close();
			}
		}
		#endregion
		
		#region テキストボックスのドラッグイベント
		// テキストボックスのドラッグ
		private void txtConsole_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
		{
			// Accepts a copy of any data, including the node text sent by treeView1_ItemDrag.
			e.Effect = DragDropEffects.Copy;
		}

		private void txtConsole_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
		{
			string[] filepath = null;
			// A file drop replaces the script with the first dropped file, and any further files
			// are ignored. Other drops append their text at the end, not at the caret: dropping
			// node Orders onto "SELECT * FROM " gives "SELECT * FROM Orders".
			if (e.Data.GetDataPresent(DataFormats.FileDrop))
			{
				// Cleared before reading, so a file that cannot be read leaves the console empty.
				txtConsole.Text = string.Empty;
				filepath = (string[])e.Data.GetData(DataFormats.FileDrop);
			}
			else
			{
				txtConsole.Text += (string)e.Data.GetData(DataFormats.Text);
			}

			if (filepath != null)
			{
				// ファイルを読む
				try
				{
					StreamReader sReader = new StreamReader(filepath[0], Encoding.Default);
					this.txtConsole.Text = sReader.ReadToEnd();
					sReader.Close();
				}
				catch(Exception ex)
				{
					L.WriteErrLog(this.Name, ex.Message, ex.GetType());
					MessageBox.Show(ex.Message, "エラー"
						, MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
		}
		#endregion

		#region テキストボックスへのドロップ
		// テキストボックスへのドロップ
		private void treeView1_ItemDrag(object sender, System.Windows.Forms.ItemDragEventArgs e)
		{
			
			TreeNode sNode = (TreeNode)e.Item;
			try
			{
				// ドラッグを開始する
				string Data = sNode.Text;
				// Carries the node's label as a plain string. Any node can be dragged, including
				// category and column nodes.
				this.treeView1.DoDragDrop(Data, DragDropEffects.Copy);
			}
			catch(Exception ex)
			{
				L.WriteErrLog(this.Name, ex.Message, ex.GetType());
				MessageBox.Show(ex.Message, "エラー"
					, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
		#endregion
		
		#region ノードを選択したとき
		// ------------------------- ノードを選択したとき（テーブルとビュー）
		private void treeView1_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			TreeNode selectedNode = e.Node;
				
			// テーブルが選択されたら
			if (selectedNode.Parent != null)
			{
				if (selectedNode.Parent.Text == "テーブル")
				{
					this.conmenu_open.Enabled = true;
					this.conmenu_insert.Enabled = true;
				}
				else if(selectedNode.Parent.Text == "ビュー")
				{
					this.conmenu_open.Enabled = true;
					this.conmenu_insert.Enabled = true;
				}
				else
				{
					this.conmenu_open.Enabled = false;
					this.conmenu_insert.Enabled = false;
				}
			}
			else
			{
				this.conmenu_open.Enabled = false;
				this.conmenu_insert.Enabled = false;
			}
		}
		#endregion

		#region ビューワーコンテクストメニュー
		// ------------------------ ビューワーコンテクストメニュー（テーブル　ビュー専用）
		// 開く
		private void conmenu_open_Click(object sender, System.EventArgs e)
		{
			TreeNode selectedNode = treeView1.SelectedNode;
				
			// Checked again here because the menu items keep the state set by the last
			// AfterSelect. The brackets keep a name with spaces as one identifier.
			if (selectedNode.Parent != null)
			{
				if ((selectedNode.Parent.Text == "テーブル")
					|| (selectedNode.Parent.Text == "ビュー"))
				{
					Cursor.Current = Cursors.WaitCursor;
					EnterSQL("SELECT * FROM [" + selectedNode.Text + "]");
					Cursor.Current = Cursors.Default;
				}
			}
		}
		
		// INSERT文でエクスポート
		private void conmenu_insert_Click(object sender, System.EventArgs e)
		{
			TreeNode selectedNode = treeView1.SelectedNode;
			
			if (selectedNode.Parent != null)
			{
				if ((selectedNode.Parent.Text == "テーブル")
					|| (selectedNode.Parent.Text == "ビュー"))
				{
					this.saveFileDialog1.Filter = STR_FILTER_SQL;
					if (saveFileDialog1.ShowDialog() == DialogResult.OK)
					{
						// INSEST文スクリプト生成＆出力
						Cursor.Current = Cursors.WaitCursor;
						// Passes the table name, the chosen file and an empty third argument. A
						// confirmation appears only for counts above zero.
						int intCnt = L.InsertScript(selectedNode.Text, saveFileDialog1.FileName, string.Empty);
						Cursor.Current = Cursors.Default;
						if (intCnt > 0)
						{
							MessageBox.Show(intCnt.ToString() + " 件エクスポートしました。", "確認"
								, MessageBoxButtons.OK, MessageBoxIcon.Information);
						}
					}
				}
			}
		}
		#endregion

		#region ファイル保存メソッド
		// ファイル保存 true:保存した false:取り消したか書けなかった
		private bool SavingFile()
		{
			// Overwrites the chosen file in Encoding.Default and returns true only after the
			// writer is closed. Cancel or an exception returns false.
			try
			{
				this.saveFileDialog1.Filter = STR_FILTER_SQL;
				if (saveFileDialog1.ShowDialog() == DialogResult.OK)
				{
					// ファイルに書き出す
					StreamWriter sWriter = new StreamWriter(saveFileDialog1.FileName, false, Encoding.Default);
					sWriter.Write(this.txtConsole.Text);
					sWriter.Close();
					return true;
				}
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message, "Error"
					, MessageBoxButtons.OK, MessageBoxIcon.Error);
				L.WriteErrLog(this.Name, ex.Message, ex.GetType());
			}
			return false;
		}
		#endregion
	}
}
