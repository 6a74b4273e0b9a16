namespace CanvasChanger
{
    partial class Form1
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows フォーム デザイナーで生成されたコード

        private void InitializeComponent()
        {
            this.btnExec = new System.Windows.Forms.Button();
            this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.label1 = new System.Windows.Forms.Label();
            this.lblExplain = new System.Windows.Forms.Label();
            this.richTxtOutputPath = new System.Windows.Forms.RichTextBox();
            this.SuspendLayout();
            // 
            // btnExec
            // 
            this.btnExec.Location = new System.Drawing.Point(12, 12);
            this.btnExec.Name = "btnExec";
            this.btnExec.Size = new System.Drawing.Size(291, 24);
            this.btnExec.TabIndex = 1;
            this.btnExec.Text = "Canvasに変換するSVGファイルを指定して実行する";
            this.btnExec.UseVisualStyleBackColor = true;
            this.btnExec.Click += new System.EventHandler(this.btnExec_Click);
            // 
            // openFileDialog
            // 
            this.openFileDialog.FileName = "openFileDialog";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.label1.Location = new System.Drawing.Point(10, 113);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(290, 12);
            this.label1.TabIndex = 6;
            this.label1.Text = "※htmlファイルはCanvasに対応したブラウザで開いてください。";
            // 
            // lblExplain
            // 
            this.lblExplain.AutoSize = true;
            this.lblExplain.Location = new System.Drawing.Point(10, 51);
            this.lblExplain.Name = "lblExplain";
            this.lblExplain.Size = new System.Drawing.Size(285, 12);
            this.lblExplain.TabIndex = 7;
            this.lblExplain.Text = "変換されたhtmlファイルが以下のディレクトリに出力されます。";
            // 
            // richTxtOutputPath
            // 
            this.richTxtOutputPath.Location = new System.Drawing.Point(12, 68);
            this.richTxtOutputPath.Name = "richTxtOutputPath";
            this.richTxtOutputPath.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.Vertical;
            this.richTxtOutputPath.Size = new System.Drawing.Size(291, 37);
            this.richTxtOutputPath.TabIndex = 8;
            this.richTxtOutputPath.Text = "";
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(316, 140);
            this.Controls.Add(this.richTxtOutputPath);
            this.Controls.Add(this.lblExplain);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.btnExec);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "Form1";
            this.Text = "CanvasChanger from SVG";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button btnExec;
        private System.Windows.Forms.OpenFileDialog openFileDialog;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label lblExplain;
        private System.Windows.Forms.RichTextBox richTxtOutputPath;
    }
}
