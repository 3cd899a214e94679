/*
 * Shows a fixed dialog with a progress bar and a counter label. The three properties only store
 * numbers. Nothing reaches the controls until InitialValueSet, PresentLocationSet or ShowCounter
 * copies the numbers across, so setting a property alone changes nothing on screen.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Elbelor.Libs
{
	/// <summary>
	/// 進捗表示フォーム MinValue MaxValue をセットして InitialValueSet、
	/// PresentValue をセットして PresentLocationSet ShowCounter を呼ぶ。
	/// </summary>
	public class frmProgressBar : System.Windows.Forms.Form
	{
		#region コントロール変数
		private System.Windows.Forms.ProgressBar progressBar1;
		private System.Windows.Forms.Label lblCounter;
		#endregion

		#region フィールド変数
		/// <summary>
		/// All zero until set. The bar keeps its own range until InitialValueSet runs.
		/// </summary>
		private int _minValue = 0;
		private int _maxValue = 0;
		private int _presentValue = 0;
		#endregion

		#region コンストラクタ
		public frmProgressBar()
		{
			//Windows フォーム デザイナ サポートに必要です。
			InitializeComponent();
		}
		#endregion

		#region Windows フォーム デザイナで生成されたコード 
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。
		/// </summary>
		private void InitializeComponent()
		{
			this.progressBar1 = new System.Windows.Forms.ProgressBar();
			this.lblCounter = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// progressBar1
			// 
			this.progressBar1.Location = new System.Drawing.Point(12, 12);
			this.progressBar1.Name = "progressBar1";
			this.progressBar1.Size = new System.Drawing.Size(320, 20);
			this.progressBar1.TabIndex = 0;
			// 
			// lblCounter
			// 
			this.lblCounter.Location = new System.Drawing.Point(12, 40);
			this.lblCounter.Name = "lblCounter";
			this.lblCounter.Size = new System.Drawing.Size(320, 16);
			this.lblCounter.TabIndex = 1;
			this.lblCounter.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// frmProgressBar
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.ClientSize = new System.Drawing.Size(344, 66);
			this.ControlBox = false;
			this.Controls.Add(this.progressBar1);
			this.Controls.Add(this.lblCounter);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "frmProgressBar";
			this.ShowInTaskbar = false;
			this.Text = "処理中...";
			this.ResumeLayout(false);
		}
		#endregion

		#region プロパティ
		/// <summary>
		/// 最小値
		/// </summary>
		public int MinValue
		{
			get { return _minValue; }
			set { _minValue = value; }
		}

		/// <summary>
		/// 最大値
		/// </summary>
		public int MaxValue
		{
			get { return _maxValue; }
			set { _maxValue = value; }
		}

		/// <summary>
		/// 現在値
		/// </summary>
		public int PresentValue
		{
			get { return _presentValue; }
			set { _presentValue = value; }
		}
		#endregion

		#region メソッド
		/// <summary>
		/// 最小値・最大値をプログレスバーに設定する
		/// </summary>
		public void InitialValueSet()
		{
			// ProgressBar throws ArgumentOutOfRangeException for a negative Minimum or for a Value
			// outside Minimum to Maximum, and that check happens here, not when the properties are
			// set.
			this.progressBar1.Minimum = _minValue;
			this.progressBar1.Maximum = _maxValue;
			this.progressBar1.Value = _minValue;
		}

		/// <summary>
		/// 現在値までプログレスバーを進める
		/// </summary>
		public void PresentLocationSet()
		{
			this.progressBar1.Value = _presentValue;
		}

		/// <summary>
		/// 件数を表示する 現在値 / 最大値
		/// </summary>
		public void ShowCounter()
		{
			// Shows the raw present value, not counted from the minimum: min 5, max 10, present 7
			// gives "7 / 10".
			this.lblCounter.Text = _presentValue.ToString() + " / " + _maxValue.ToString();
		}
		#endregion
	}
}
