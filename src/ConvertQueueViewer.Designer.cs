namespace CloudRecorderClient
{
    partial class ConvertQueueViewer
    {
        /// <summary>
        /// 必要なデザイナ変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースが破棄される場合 true、破棄されない場合は false です。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region フォーム デザイナで生成されたコード

        /// <summary>
        /// デザイナ サポートに必要なメソッドです。このメソッドの内容を
        /// コード エディタで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConvertQueueViewer));
            this.convertQueueDataGridView = new System.Windows.Forms.DataGridView();
            this.FileName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.FilePath = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Recorded = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.CallerIdName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.CallerIdNumber = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Length = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.TransferBeginAt = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.TransferEndAt = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ActualBandwidth = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Status = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Log = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.RetryTime = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ReUpload = new System.Windows.Forms.DataGridViewButtonColumn();
            this.clearQueueButton = new System.Windows.Forms.Button();
            this.refreshButton = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.convertQueueDataGridView)).BeginInit();
            this.SuspendLayout();
            // 
            // convertQueueDataGridView
            // 
            this.convertQueueDataGridView.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.convertQueueDataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.convertQueueDataGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.FileName,
            this.FilePath,
            this.Recorded,
            this.CallerIdName,
            this.CallerIdNumber,
            this.Length,
            this.TransferBeginAt,
            this.TransferEndAt,
            this.ActualBandwidth,
            this.Status,
            this.Log,
            this.RetryTime,
            this.ReUpload});
            this.convertQueueDataGridView.Location = new System.Drawing.Point(12, 12);
            this.convertQueueDataGridView.Name = "convertQueueDataGridView";
            this.convertQueueDataGridView.RowTemplate.Height = 21;
            this.convertQueueDataGridView.Size = new System.Drawing.Size(922, 383);
            this.convertQueueDataGridView.TabIndex = 0;
            this.convertQueueDataGridView.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.convertQueueDataGridView_CellContentClick);
            this.convertQueueDataGridView.CellPainting += new System.Windows.Forms.DataGridViewCellPaintingEventHandler(this.convertQueueDataGridView_CellPainting);
            // 
            // FileName
            // 
            this.FileName.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.ColumnHeader;
            this.FileName.DataPropertyName = "FileName";
            this.FileName.HeaderText = "ファイル名";
            this.FileName.Name = "FileName";
            this.FileName.Visible = false;
            // 
            // FilePath
            // 
            this.FilePath.DataPropertyName = "FilePath";
            this.FilePath.HeaderText = "ファイルパス";
            this.FilePath.Name = "FilePath";
            this.FilePath.Visible = false;
            // 
            // Recorded
            // 
            this.Recorded.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this.Recorded.DataPropertyName = "Recorded";
            this.Recorded.HeaderText = "記録日時";
            this.Recorded.Name = "Recorded";
            this.Recorded.Width = 61;
            // 
            // CallerIdName
            // 
            this.CallerIdName.DataPropertyName = "CallerIdName";
            this.CallerIdName.HeaderText = "相手番号";
            this.CallerIdName.Name = "CallerIdName";
            // 
            // CallerIdNumber
            // 
            this.CallerIdNumber.DataPropertyName = "CallerIdNumber";
            this.CallerIdNumber.HeaderText = "通話相手";
            this.CallerIdNumber.Name = "CallerIdNumber";
            // 
            // Length
            // 
            this.Length.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this.Length.DataPropertyName = "Length";
            this.Length.HeaderText = "録音時間";
            this.Length.Name = "Length";
            this.Length.Width = 61;
            // 
            // TransferBeginAt
            // 
            this.TransferBeginAt.DataPropertyName = "TransferBeginAt";
            this.TransferBeginAt.HeaderText = "転送開始日時";
            this.TransferBeginAt.Name = "TransferBeginAt";
            // 
            // TransferEndAt
            // 
            this.TransferEndAt.DataPropertyName = "TransferEndAt";
            this.TransferEndAt.HeaderText = "転送終了日時";
            this.TransferEndAt.Name = "TransferEndAt";
            // 
            // ActualBandwidth
            // 
            this.ActualBandwidth.DataPropertyName = "ActualBandwidthText";
            this.ActualBandwidth.HeaderText = "平均使用帯域";
            this.ActualBandwidth.Name = "ActualBandwidth";
            // 
            // Status
            // 
            this.Status.DataPropertyName = "StatusText";
            this.Status.HeaderText = "ステータス";
            this.Status.Name = "Status";
            // 
            // Log
            // 
            this.Log.DataPropertyName = "Log";
            this.Log.HeaderText = "ログ";
            this.Log.Name = "Log";
            this.Log.Visible = false;
            // 
            // RetryTime
            // 
            this.RetryTime.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.ColumnHeader;
            this.RetryTime.DataPropertyName = "RetryTime";
            this.RetryTime.HeaderText = "リトライ回数";
            this.RetryTime.Name = "RetryTime";
            this.RetryTime.Width = 69;
            // 
            // ReUpload
            // 
            this.ReUpload.HeaderText = "再アップロード";
            this.ReUpload.Name = "ReUpload";
            this.ReUpload.Text = "再アップロード";
            this.ReUpload.UseColumnTextForButtonValue = true;
            // 
            // clearQueueButton
            // 
            this.clearQueueButton.Location = new System.Drawing.Point(795, 401);
            this.clearQueueButton.Name = "clearQueueButton";
            this.clearQueueButton.Size = new System.Drawing.Size(123, 31);
            this.clearQueueButton.TabIndex = 1;
            this.clearQueueButton.Text = "履歴をクリア";
            this.clearQueueButton.UseVisualStyleBackColor = true;
            this.clearQueueButton.Click += new System.EventHandler(this.clearQueueButton_Click);
            // 
            // refreshButton
            // 
            this.refreshButton.Location = new System.Drawing.Point(12, 401);
            this.refreshButton.Name = "refreshButton";
            this.refreshButton.Size = new System.Drawing.Size(123, 31);
            this.refreshButton.TabIndex = 2;
            this.refreshButton.Text = "表示更新";
            this.refreshButton.UseVisualStyleBackColor = true;
            this.refreshButton.Click += new System.EventHandler(this.refreshButton_Click);
            // 
            // ConvertQueueViewer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(946, 444);
            this.Controls.Add(this.refreshButton);
            this.Controls.Add(this.clearQueueButton);
            this.Controls.Add(this.convertQueueDataGridView);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "ConvertQueueViewer";
            this.Text = "変換＆アップロード履歴";
            this.Load += new System.EventHandler(this.ConvertQueueViewer_Load);
            ((System.ComponentModel.ISupportInitialize)(this.convertQueueDataGridView)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.DataGridView convertQueueDataGridView;
        private System.Windows.Forms.Button clearQueueButton;
        private System.Windows.Forms.Button refreshButton;
        private System.Windows.Forms.DataGridViewTextBoxColumn FileName;
        private System.Windows.Forms.DataGridViewTextBoxColumn FilePath;
        private System.Windows.Forms.DataGridViewTextBoxColumn Recorded;
        private System.Windows.Forms.DataGridViewTextBoxColumn CallerIdName;
        private System.Windows.Forms.DataGridViewTextBoxColumn CallerIdNumber;
        private System.Windows.Forms.DataGridViewTextBoxColumn Length;
        private System.Windows.Forms.DataGridViewTextBoxColumn TransferBeginAt;
        private System.Windows.Forms.DataGridViewTextBoxColumn TransferEndAt;
        private System.Windows.Forms.DataGridViewTextBoxColumn ActualBandwidth;
        private System.Windows.Forms.DataGridViewTextBoxColumn Status;
        private System.Windows.Forms.DataGridViewTextBoxColumn Log;
        private System.Windows.Forms.DataGridViewTextBoxColumn RetryTime;
        private System.Windows.Forms.DataGridViewButtonColumn ReUpload;
    }
}
