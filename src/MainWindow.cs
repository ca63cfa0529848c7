/*
 * Provides the settings form and the tray icon that control the uploader. The constructor fills
 * the fields from Properties.Settings.Default and setSettingValue copies them back. Both OK and
 * closing the visible form save the settings, and closing only hides the form, so the tray menu
 * keeps driving the app. StartWatcher and PauseWatcher forward to Program.Watcher and keep the
 * start and stop menu items in opposite enabled states. Exit stops Program's batch thread and
 * watcher, and forceRegisterAll_Click adds a folder's valid wave files straight to the conversion
 * queue through ConvertQueueManager.
 */
using System;
using System.Windows.Forms;

namespace CloudRecorderClient
{
    using System.IO;

    public class MainWindow : System.Windows.Forms.Form
    {
        /// <summary>
        /// Owns the tray icon and its context menu, because both are constructed with this
        /// container; disposing it releases them.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.NotifyIcon notifierIcon;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem settingMenu;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem exitMenu;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem startWatcherMenu;
        private System.Windows.Forms.ToolStripMenuItem pauseWatcherMenu;
        private System.Windows.Forms.TextBox targetFolderTextBox;
        private System.Windows.Forms.TextBox userIdTextBox;
        private System.Windows.Forms.TextBox passwordTextBox;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1;
        private System.Windows.Forms.Button folderBrowserOpenButton;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Button accountTestButton;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        /// <summary>
        /// Disabled so it only displays text; contextMenuStrip1_Opening rewrites it each time the
        /// menu opens.
        /// </summary>
        private System.Windows.Forms.ToolStripMenuItem quotaToolStripMenuItem;
        private System.Windows.Forms.CheckBox batchModeCheckBox;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.NumericUpDown batchStartHourNumericUpDown;
        private System.Windows.Forms.NumericUpDown batchEndHourNumericUpDown;
        private System.Windows.Forms.ToolStripMenuItem convertQueueMenu;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.ComboBox deleteModeComboBox;
        private System.Windows.Forms.NumericUpDown batchStartMinuteNumericUpDown;
        private System.Windows.Forms.NumericUpDown batchEndMinuteNumericUpDown;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.NumericUpDown targetBandwidthNumericUpDown;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Button ClearWorkingFolderButton;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.NumericUpDown waitTimerUpDown;
        private System.Windows.Forms.Button forceRegisterAll;
        /// <summary>
        /// Used only by forceRegisterAll_Click, separately from folderBrowserDialog1, which fills
        /// the watched-folder box.
        /// </summary>
        private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog2;

        /// <summary>
        /// Disposing components here is what takes the tray icon off the notification area when the
        /// form is disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout and wires every event handler used below. The numeric boxes fix the
        /// ranges the stored settings must fit: delay 0–99 (default 1), bandwidth 20–2000 (default
        /// 100), hours 0–23 (defaults 18 and 8), minutes 0–59. The two buttons on the right start
        /// with Visible set to false.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainWindow));
            this.notifierIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.settingMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.convertQueueMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.startWatcherMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.pauseWatcherMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.quotaToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.exitMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.label1 = new System.Windows.Forms.Label();
            this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
            this.folderBrowserOpenButton = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.accountTestButton = new System.Windows.Forms.Button();
            this.okButton = new System.Windows.Forms.Button();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.ClearWorkingFolderButton = new System.Windows.Forms.Button();
            this.label9 = new System.Windows.Forms.Label();
            this.label10 = new System.Windows.Forms.Label();
            this.forceRegisterAll = new System.Windows.Forms.Button();
            this.folderBrowserDialog2 = new System.Windows.Forms.FolderBrowserDialog();
            this.waitTimerUpDown = new System.Windows.Forms.NumericUpDown();
            this.deleteModeComboBox = new System.Windows.Forms.ComboBox();
            this.batchEndMinuteNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.batchEndHourNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.batchStartHourNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.batchStartMinuteNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.batchModeCheckBox = new System.Windows.Forms.CheckBox();
            this.targetBandwidthNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.passwordTextBox = new System.Windows.Forms.TextBox();
            this.targetFolderTextBox = new System.Windows.Forms.TextBox();
            this.userIdTextBox = new System.Windows.Forms.TextBox();
            this.contextMenuStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.waitTimerUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.batchEndMinuteNumericUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.batchEndHourNumericUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.batchStartHourNumericUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.batchStartMinuteNumericUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.targetBandwidthNumericUpDown)).BeginInit();
            this.SuspendLayout();
            // 
            // notifierIcon
            // 
            this.notifierIcon.ContextMenuStrip = this.contextMenuStrip1;
            this.notifierIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("notifierIcon.Icon")));
            this.notifierIcon.Text = "VTUploader Ver.2.0";
            this.notifierIcon.Visible = true;
            this.notifierIcon.DoubleClick += new System.EventHandler(this.notifierIcon_DoubleClick);
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.ImageScalingSize = new System.Drawing.Size(24, 24);
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.settingMenu,
            this.convertQueueMenu,
            this.toolStripMenuItem1,
            this.toolStripSeparator1,
            this.quotaToolStripMenuItem,
            this.toolStripSeparator2,
            this.exitMenu});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(186, 126);
            this.contextMenuStrip1.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStrip1_Opening);
            // 
            // settingMenu
            // 
            this.settingMenu.Font = new System.Drawing.Font("メイリオ", 9F, System.Drawing.FontStyle.Bold);
            this.settingMenu.Name = "settingMenu";
            this.settingMenu.Size = new System.Drawing.Size(185, 22);
            this.settingMenu.Text = "設定(&S)";
            this.settingMenu.Click += new System.EventHandler(this.settingMenu_Click);
            // 
            // convertQueueMenu
            // 
            this.convertQueueMenu.Name = "convertQueueMenu";
            this.convertQueueMenu.Size = new System.Drawing.Size(185, 22);
            this.convertQueueMenu.Text = "変換＆アップロード履歴";
            this.convertQueueMenu.Click += new System.EventHandler(this.convertQueueMenu_Click);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.startWatcherMenu,
            this.pauseWatcherMenu});
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(185, 22);
            this.toolStripMenuItem1.Text = "ファイル監視";
            // 
            // startWatcherMenu
            // 
            this.startWatcherMenu.Name = "startWatcherMenu";
            this.startWatcherMenu.Size = new System.Drawing.Size(112, 22);
            this.startWatcherMenu.Text = "開始(&S)";
            this.startWatcherMenu.Click += new System.EventHandler(this.startWatcherMenu_Click);
            // 
            // pauseWatcherMenu
            // 
            this.pauseWatcherMenu.Name = "pauseWatcherMenu";
            this.pauseWatcherMenu.Size = new System.Drawing.Size(112, 22);
            this.pauseWatcherMenu.Text = "停止(&T)";
            this.pauseWatcherMenu.Click += new System.EventHandler(this.pauseWatcherMenu_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(182, 6);
            // 
            // quotaToolStripMenuItem
            // 
            this.quotaToolStripMenuItem.Enabled = false;
            this.quotaToolStripMenuItem.Name = "quotaToolStripMenuItem";
            this.quotaToolStripMenuItem.Size = new System.Drawing.Size(185, 22);
            this.quotaToolStripMenuItem.Text = "-----";
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(182, 6);
            // 
            // exitMenu
            // 
            this.exitMenu.Name = "exitMenu";
            this.exitMenu.Size = new System.Drawing.Size(185, 22);
            this.exitMenu.Text = "終了(&X)";
            this.exitMenu.Click += new System.EventHandler(this.exitMenu_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(34, 42);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(88, 12);
            this.label1.TabIndex = 4;
            this.label1.Text = "監視対象フォルダ";
            // 
            // folderBrowserDialog1
            // 
            this.folderBrowserDialog1.Description = "監視対象フォルダを指定してください。";
            this.folderBrowserDialog1.RootFolder = System.Environment.SpecialFolder.MyComputer;
            // 
            // folderBrowserOpenButton
            // 
            this.folderBrowserOpenButton.Location = new System.Drawing.Point(501, 37);
            this.folderBrowserOpenButton.Name = "folderBrowserOpenButton";
            this.folderBrowserOpenButton.Size = new System.Drawing.Size(75, 23);
            this.folderBrowserOpenButton.TabIndex = 1;
            this.folderBrowserOpenButton.Text = "参照";
            this.folderBrowserOpenButton.UseVisualStyleBackColor = true;
            this.folderBrowserOpenButton.Click += new System.EventHandler(this.folderBrowserOpenButton_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(34, 95);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(56, 12);
            this.label2.TabIndex = 4;
            this.label2.Text = "ユーザーID";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(34, 153);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(52, 12);
            this.label3.TabIndex = 4;
            this.label3.Text = "パスワード";
            // 
            // accountTestButton
            // 
            this.accountTestButton.Location = new System.Drawing.Point(336, 117);
            this.accountTestButton.Name = "accountTestButton";
            this.accountTestButton.Size = new System.Drawing.Size(99, 23);
            this.accountTestButton.TabIndex = 4;
            this.accountTestButton.Text = "アカウントテスト";
            this.accountTestButton.UseVisualStyleBackColor = true;
            this.accountTestButton.Click += new System.EventHandler(this.accountTestButton_Click);
            // 
            // okButton
            // 
            this.okButton.Location = new System.Drawing.Point(688, 374);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 11;
            this.okButton.Text = "OK";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(34, 334);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(59, 12);
            this.label4.TabIndex = 8;
            this.label4.Text = "バッチモード";
            // 
            // label5
            // 
            this.label5.AutoEllipsis = true;
            this.label5.Location = new System.Drawing.Point(34, 244);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(105, 30);
            this.label5.TabIndex = 10;
            this.label5.Text = "アップロード完了後の録音ファイル";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(31, 379);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(519, 12);
            this.label6.TabIndex = 12;
            this.label6.Text = "バッチ処理開始時間                   時\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000分\u3000～\u3000終了時間\u3000   \u3000\u3000\u3000\u3000\u3000 \u3000時\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000分";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(37, 296);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(53, 12);
            this.label7.TabIndex = 13;
            this.label7.Text = "上限帯域";
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(205, 296);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(29, 12);
            this.label8.TabIndex = 14;
            this.label8.Text = "kbps";
            // 
            // ClearWorkingFolderButton
            // 
            this.ClearWorkingFolderButton.Location = new System.Drawing.Point(688, 87);
            this.ClearWorkingFolderButton.Name = "ClearWorkingFolderButton";
            this.ClearWorkingFolderButton.Size = new System.Drawing.Size(75, 40);
            this.ClearWorkingFolderButton.TabIndex = 15;
            this.ClearWorkingFolderButton.Text = "作業フォルダ指定初期化";
            this.ClearWorkingFolderButton.UseVisualStyleBackColor = true;
            this.ClearWorkingFolderButton.Visible = false;
            this.ClearWorkingFolderButton.Click += new System.EventHandler(this.ClearWorkingFolderButton_Click);
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(205, 195);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(17, 12);
            this.label9.TabIndex = 18;
            this.label9.Text = "秒";
            // 
            // label10
            // 
            this.label10.Location = new System.Drawing.Point(29, 195);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(110, 24);
            this.label10.TabIndex = 17;
            this.label10.Text = "録音ファイル発見時の処理遅延秒数";
            // 
            // forceRegisterAll
            // 
            this.forceRegisterAll.Location = new System.Drawing.Point(688, 258);
            this.forceRegisterAll.Margin = new System.Windows.Forms.Padding(2);
            this.forceRegisterAll.Name = "forceRegisterAll";
            this.forceRegisterAll.Size = new System.Drawing.Size(79, 43);
            this.forceRegisterAll.TabIndex = 19;
            this.forceRegisterAll.Text = "フォルダ指定強制登録";
            this.forceRegisterAll.UseVisualStyleBackColor = true;
            this.forceRegisterAll.Visible = false;
            this.forceRegisterAll.Click += new System.EventHandler(this.forceRegisterAll_Click);
            // 
            // waitTimerUpDown
            // 
            this.waitTimerUpDown.Location = new System.Drawing.Point(144, 193);
            this.waitTimerUpDown.Maximum = new decimal(new int[] {
            99,
            0,
            0,
            0});
            this.waitTimerUpDown.Name = "waitTimerUpDown";
            this.waitTimerUpDown.Size = new System.Drawing.Size(55, 19);
            this.waitTimerUpDown.TabIndex = 16;
            this.waitTimerUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // deleteModeComboBox
            // 
            this.deleteModeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.deleteModeComboBox.FormattingEnabled = true;
            this.deleteModeComboBox.Items.AddRange(new object[] {
            "削除しない",
            "WAVファイルを削除する",
            "OGGファイルを削除する",
            "WAV・OGGファイル両方を削除する"});
            this.deleteModeComboBox.Location = new System.Drawing.Point(144, 244);
            this.deleteModeComboBox.Name = "deleteModeComboBox";
            this.deleteModeComboBox.Size = new System.Drawing.Size(206, 20);
            this.deleteModeComboBox.TabIndex = 5;
            // 
            // batchEndMinuteNumericUpDown
            // 
            this.batchEndMinuteNumericUpDown.Location = new System.Drawing.Point(470, 376);
            this.batchEndMinuteNumericUpDown.Maximum = new decimal(new int[] {
            59,
            0,
            0,
            0});
            this.batchEndMinuteNumericUpDown.Name = "batchEndMinuteNumericUpDown";
            this.batchEndMinuteNumericUpDown.Size = new System.Drawing.Size(55, 19);
            this.batchEndMinuteNumericUpDown.TabIndex = 10;
            // 
            // batchEndHourNumericUpDown
            // 
            this.batchEndHourNumericUpDown.Location = new System.Drawing.Point(389, 376);
            this.batchEndHourNumericUpDown.Maximum = new decimal(new int[] {
            23,
            0,
            0,
            0});
            this.batchEndHourNumericUpDown.Name = "batchEndHourNumericUpDown";
            this.batchEndHourNumericUpDown.Size = new System.Drawing.Size(55, 19);
            this.batchEndHourNumericUpDown.TabIndex = 9;
            this.batchEndHourNumericUpDown.Value = new decimal(new int[] {
            8,
            0,
            0,
            0});
            // 
            // batchStartHourNumericUpDown
            // 
            this.batchStartHourNumericUpDown.Location = new System.Drawing.Point(149, 376);
            this.batchStartHourNumericUpDown.Maximum = new decimal(new int[] {
            23,
            0,
            0,
            0});
            this.batchStartHourNumericUpDown.Name = "batchStartHourNumericUpDown";
            this.batchStartHourNumericUpDown.Size = new System.Drawing.Size(55, 19);
            this.batchStartHourNumericUpDown.TabIndex = 7;
            this.batchStartHourNumericUpDown.Value = new decimal(new int[] {
            18,
            0,
            0,
            0});
            // 
            // batchStartMinuteNumericUpDown
            // 
            this.batchStartMinuteNumericUpDown.Location = new System.Drawing.Point(230, 376);
            this.batchStartMinuteNumericUpDown.Maximum = new decimal(new int[] {
            59,
            0,
            0,
            0});
            this.batchStartMinuteNumericUpDown.Name = "batchStartMinuteNumericUpDown";
            this.batchStartMinuteNumericUpDown.Size = new System.Drawing.Size(55, 19);
            this.batchStartMinuteNumericUpDown.TabIndex = 8;
            // 
            // batchModeCheckBox
            // 
            this.batchModeCheckBox.AutoSize = true;
            this.batchModeCheckBox.Location = new System.Drawing.Point(144, 334);
            this.batchModeCheckBox.Name = "batchModeCheckBox";
            this.batchModeCheckBox.Size = new System.Drawing.Size(15, 14);
            this.batchModeCheckBox.TabIndex = 6;
            this.batchModeCheckBox.UseVisualStyleBackColor = true;
            this.batchModeCheckBox.CheckedChanged += new System.EventHandler(this.batchModeCheckBox_CheckedChanged);
            // 
            // targetBandwidthNumericUpDown
            // 
            this.targetBandwidthNumericUpDown.Location = new System.Drawing.Point(144, 294);
            this.targetBandwidthNumericUpDown.Maximum = new decimal(new int[] {
            2000,
            0,
            0,
            0});
            this.targetBandwidthNumericUpDown.Minimum = new decimal(new int[] {
            20,
            0,
            0,
            0});
            this.targetBandwidthNumericUpDown.Name = "targetBandwidthNumericUpDown";
            this.targetBandwidthNumericUpDown.Size = new System.Drawing.Size(55, 19);
            this.targetBandwidthNumericUpDown.TabIndex = 7;
            this.targetBandwidthNumericUpDown.Value = new decimal(new int[] {
            100,
            0,
            0,
            0});
            // 
            // passwordTextBox
            // 
            this.passwordTextBox.ImeMode = System.Windows.Forms.ImeMode.Off;
            this.passwordTextBox.Location = new System.Drawing.Point(144, 150);
            this.passwordTextBox.Name = "passwordTextBox";
            this.passwordTextBox.Size = new System.Drawing.Size(155, 19);
            this.passwordTextBox.TabIndex = 3;
            this.passwordTextBox.UseSystemPasswordChar = true;
            // 
            // targetFolderTextBox
            // 
            this.targetFolderTextBox.Location = new System.Drawing.Point(144, 39);
            this.targetFolderTextBox.Name = "targetFolderTextBox";
            this.targetFolderTextBox.Size = new System.Drawing.Size(351, 19);
            this.targetFolderTextBox.TabIndex = 0;
            // 
            // userIdTextBox
            // 
            this.userIdTextBox.Location = new System.Drawing.Point(144, 92);
            this.userIdTextBox.Name = "userIdTextBox";
            this.userIdTextBox.Size = new System.Drawing.Size(155, 19);
            this.userIdTextBox.TabIndex = 2;
            // 
            // MainWindow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(809, 419);
            this.Controls.Add(this.forceRegisterAll);
            this.Controls.Add(this.label9);
            this.Controls.Add(this.label10);
            this.Controls.Add(this.waitTimerUpDown);
            this.Controls.Add(this.ClearWorkingFolderButton);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.deleteModeComboBox);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.folderBrowserOpenButton);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.batchEndMinuteNumericUpDown);
            this.Controls.Add(this.batchEndHourNumericUpDown);
            this.Controls.Add(this.batchStartHourNumericUpDown);
            this.Controls.Add(this.batchStartMinuteNumericUpDown);
            this.Controls.Add(this.accountTestButton);
            this.Controls.Add(this.batchModeCheckBox);
            this.Controls.Add(this.targetBandwidthNumericUpDown);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.passwordTextBox);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.targetFolderTextBox);
            this.Controls.Add(this.userIdTextBox);
            this.Controls.Add(this.label6);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "MainWindow";
            this.Text = "VTUploader Ver.2.0 設定";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainWindow_FormClosing);
            this.Load += new System.EventHandler(this.MainWindow_Load);
            this.contextMenuStrip1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.waitTimerUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.batchEndMinuteNumericUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.batchEndHourNumericUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.batchStartHourNumericUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.batchStartMinuteNumericUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.targetBandwidthNumericUpDown)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Assigning a stored value outside those ranges to a NumericUpDown throws
        /// ArgumentOutOfRangeException, so the settings and the designer limits must agree.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            // On first run the tray icon is hidden and the designer defaults stay in the fields.
            // The icon reappears in MainWindow_FormClosing.
            if (!Properties.Settings.Default.Initialized)
            {
                this.notifierIcon.Visible = false;
                MessageBox.Show("監視対象フォルダ・ユーザーID・パスワードを設定してください。");
                return;
            }
            this.userIdTextBox.Text = Properties.Settings.Default.UserID;
            this.passwordTextBox.Text = Properties.Settings.Default.Password;
            this.targetFolderTextBox.Text = Properties.Settings.Default.TargetFolderPath;
            // Setting Checked here raises CheckedChanged when the stored value is true, which
            // enables the time boxes before Load runs.
            this.batchModeCheckBox.Checked = Properties.Settings.Default.IsBatchMode;
            this.batchStartHourNumericUpDown.Value = Properties.Settings.Default.BatchTimeStartHour;
            this.batchEndHourNumericUpDown.Value = Properties.Settings.Default.BatchTimeEndHour;
            this.targetBandwidthNumericUpDown.Value = Properties.Settings.Default.TargetBandwidth;
            // The delete mode is stored as the combo box's display text, so editing those item
            // strings stops old settings from matching.
            this.deleteModeComboBox.Text = Properties.Settings.Default.DeleteMode;
            this.batchStartMinuteNumericUpDown.Value = Properties.Settings.Default.BatchTimeStartMinute;
            this.batchEndMinuteNumericUpDown.Value = Properties.Settings.Default.BatchTimeEndMinute;
            this.waitTimerUpDown.Value = Properties.Settings.Default.WaitTimer;
        }

        private void settingMenu_Click(object sender, EventArgs e)
        {
            this.Show();
        }

        private void exitMenu_Click(object sender, EventArgs e)
        {
            Exit();
        }

        /// <summary>
        /// The tray icon is hidden first so it doesn't linger after the process ends. ExitThread
        /// then ends the message loop instead of closing the form, so MainWindow_FormClosing's
        /// hide-instead-of-close logic isn't relied on here.
        /// </summary>
        private void Exit()
        {
            this.notifierIcon.Visible = false;
            Program.BatchThread.Abort();
            Program.Watcher.StopWatching();
            Program.LogInfo("アプリケーション終了");
            Application.ExitThread();
        }

        private void startWatcherMenu_Click(object sender, EventArgs e)
        {
            this.StartWatcher();
        }

        /// <summary>
        /// Passes this form to the watcher. The two menu items then mark whether watching is
        /// running, which okButton_Click reads through pauseWatcherMenu.Enabled.
        /// </summary>
        public void StartWatcher()
        {
            Program.Watcher.StartWatching(this);
            this.startWatcherMenu.Enabled = false;
            this.pauseWatcherMenu.Enabled = true;
        }

        private void pauseWatcherMenu_Click(object sender, EventArgs e)
        {
            this.PauseWatcher();
        }

        public void PauseWatcher() 
        {
            Program.Watcher.StopWatching();
            this.startWatcherMenu.Enabled = true;
            this.pauseWatcherMenu.Enabled = false;
        }

        private void MainWindow_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Restores the icon hidden by the first-run branch of the constructor, so the app
            // stays reachable once the form is closed.
            if (!this.notifierIcon.Visible)
            {
                this.notifierIcon.Visible = true;
            }
            // Closing a visible window saves the current field values and hides it instead of
            // closing, so the process stays alive in the tray. Only a close while hidden, or one
            // for a log-off or shutdown, goes through.
            if (this.Visible)
            {
                this.setSettingValue();
                Properties.Settings.Default.Save();
                // CloseReason.WindowsShutDown is the only reason that lets the close go through.
                // Any other close while the form is visible is cancelled after the save.
                e.Cancel = e.CloseReason != CloseReason.WindowsShutDown;
                this.Hide();
            }
        }

        private void notifierIcon_DoubleClick(object sender, EventArgs e)
        {
            // Setting Visible first and then restoring from Minimized ensures the window comes
            // back at normal size before Activate brings it to the front.
            this.Visible = true;
            if (this.WindowState == FormWindowState.Minimized)
            {
                this.WindowState = FormWindowState.Normal;
            }
            this.Activate();
        }
        
        public void ShowBalloonMessage(string title, string message)
        {
            this.notifierIcon.BalloonTipTitle = title;
            this.notifierIcon.BalloonTipText = message;
            this.notifierIcon.BalloonTipIcon = ToolTipIcon.Info;
            // The timeout is in milliseconds (10 seconds), though Windows may show the balloon for
            // a different time.
            this.notifierIcon.ShowBalloonTip(10000);
        }

        private void folderBrowserOpenButton_Click(object sender, EventArgs e)
        {
            if (this.folderBrowserDialog1.ShowDialog() == DialogResult.OK)
            {
                this.targetFolderTextBox.Text = this.folderBrowserDialog1.SelectedPath;
            }
        }

        private void accountTestButton_Click(object sender, EventArgs e)
        {
            var uploader = new FileUploader();
            // Tests the typed credentials, not the saved ones, so an account can be checked before
            // pressing OK. The URL suffix still comes from the stored settings.
            if (uploader.CanLogin(userIdTextBox.Text, passwordTextBox.Text, Properties.Settings.Default.UrlSuffix))
            {
                MessageBox.Show("ログイン成功");
            }
            else
            {
                MessageBox.Show("ログイン失敗");
            }
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            // The checks run in order, and the first failure focuses its field and returns. An
            // empty folder path fails Directory.Exists, so nothing is saved.
            if (!System.IO.Directory.Exists(targetFolderTextBox.Text))
            {
                MessageBox.Show("監視対象フォルダが見つかりません");
                targetFolderTextBox.Focus();
                return;
            }
            if (string.IsNullOrEmpty(userIdTextBox.Text))
            {
                MessageBox.Show("ユーザーIDを入力してください");
                userIdTextBox.Focus();
                return;
            }
            if (string.IsNullOrEmpty(passwordTextBox.Text))
            {
                MessageBox.Show("パスワードを入力してください");
                passwordTextBox.Focus();
                return;
            }

            // Initialized is set only after every field passes, so the constructor's first-run
            // branch stops appearing from the next start.
            Properties.Settings.Default.Initialized = true;
            this.setSettingValue();
            Properties.Settings.Default.Save();
            // When the pause item is enabled, watching counts as running, so it is stopped before
            // StartWatcher. OK therefore always restarts watching with the new settings.
            if (this.pauseWatcherMenu.Enabled)
            {
                this.PauseWatcher();
            }
            this.StartWatcher();
            // Close enters MainWindow_FormClosing while the form is still visible, so the settings
            // are saved a second time and the form is hidden rather than closed.
            this.Close();
        }

        private void setSettingValue()
        {
            Properties.Settings.Default.UserID = userIdTextBox.Text;
            Properties.Settings.Default.Password = passwordTextBox.Text;
            Properties.Settings.Default.TargetFolderPath = targetFolderTextBox.Text;
            Properties.Settings.Default.IsBatchMode = this.batchModeCheckBox.Checked;
            Properties.Settings.Default.BatchTimeStartHour = this.batchStartHourNumericUpDown.Value;
            Properties.Settings.Default.BatchTimeEndHour = this.batchEndHourNumericUpDown.Value;
            Properties.Settings.Default.TargetBandwidth = this.targetBandwidthNumericUpDown.Value;
            Properties.Settings.Default.DeleteMode = this.deleteModeComboBox.Text;
            Properties.Settings.Default.BatchTimeStartMinute = this.batchStartMinuteNumericUpDown.Value;
            Properties.Settings.Default.BatchTimeEndMinute = this.batchEndMinuteNumericUpDown.Value;
            Properties.Settings.Default.WaitTimer = this.waitTimerUpDown.Value;
        }

        private void contextMenuStrip1_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Reads Program.QuotaString on every opening, so the menu shows its current value
            // without any timer.
            quotaToolStripMenuItem.Text = Program.QuotaString;
        }

        private void MainWindow_Load(object sender, EventArgs e)
        {
            // Needed because CheckedChanged doesn't fire when the stored batch mode is false.
            // Without this call, the time boxes would stay enabled in that case.
            BatchmodeSwitch();
        }

        private void BatchmodeSwitch()
        {
            if(this.batchModeCheckBox.Checked)
            {
                this.batchStartHourNumericUpDown.Enabled = true;
                this.batchStartMinuteNumericUpDown.Enabled = true;
                this.batchEndMinuteNumericUpDown.Enabled = true;
                this.batchEndHourNumericUpDown.Enabled = true;
            }
            else
            {
                this.batchStartHourNumericUpDown.Enabled = false;
                this.batchStartMinuteNumericUpDown.Enabled = false;
                this.batchEndHourNumericUpDown.Enabled = false;
                this.batchEndMinuteNumericUpDown.Enabled = false;
            }
        }

        private void batchModeCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            BatchmodeSwitch();
        }

        private void convertQueueMenu_Click(object sender, EventArgs e)
        {
            // Keeps a single viewer in Program.convertQueueViewer. A viewer that the user closed
            // is disposed, so a new one is created rather than showing a disposed form.
            if ((Program.convertQueueViewer == null) || (Program.convertQueueViewer.IsDisposed))
            {
                Program.convertQueueViewer = new ConvertQueueViewer();
            }
            Program.convertQueueViewer.Show();
        }

        private void ClearWorkingFolderButton_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show(
                    "作業フォルダ指定を初期化し、アプリケーションを終了します。よろしいですか。",
                    "作業フォルダ指定の初期化",
                    MessageBoxButtons.OKCancel) == DialogResult.OK)
            {
                // Clears only Program.DBFolderPath and then exits. The new working folder is
                // chosen on the next start, as the message tells the user.
                Program.DBFolderPath = "";
                MessageBox.Show("作業フォルダ指定を初期化しました。VTUploaderを再度起動し、作業フォルダを指定してください。");
                this.Exit();
            }
        }

        private void label11_Click(object sender, EventArgs e)
        {

        }

        private void forceRegisterAll_Click(object sender, EventArgs e)
        {
            if (folderBrowserDialog2.ShowDialog() != DialogResult.OK)
            {
                return;
            }
            string folderName = this.folderBrowserDialog2.SelectedPath;
            int count = 0;
            string illegal = "";
            try
            {
                using (ConvertQueueManager mng = new ConvertQueueManager())
                {
                    // EnumerateFiles without a search option lists only files directly in the
                    // chosen folder, not in subfolders.
                    foreach (var filePath in Directory.EnumerateFiles(folderName))
                    {
                        var recInfo = new RecordFileMetaInfo(filePath);
                        if (recInfo.IsValidWaveFile(filePath))
                        {
                            ConvertQueueEntry entry = new ConvertQueueEntry();
                            entry.FilePath = filePath;
                            entry.FileName = Path.GetFileName(filePath);
                            // Each entry starts as Found with RetryTime 0 and no uploaded file id,
                            // with metadata read from the file by RecordFileMetaInfo.
                            entry.Status = ConvertQueueStatusEnum.Found;
                            entry.Found = DateTime.Now;
                            entry.CallerIdName = recInfo.CallerIdName;
                            entry.CallerIdNumber = recInfo.CallerIdNumber;
                            entry.AccountName = recInfo.AccountName;
                            entry.ComputerUser = recInfo.ComputerUser;
                            entry.Length = recInfo.Length;
                            entry.Recorded = recInfo.Recorded;
                            entry.RetryTime = 0;
                            entry.UploadedFileId = null;
                            mng.ConvertQueueEntries.Add(entry);

                            // The check runs before count is incremented, so saves happen after
                            // the 1st, 101st, 201st entry and so on. With 250 valid files the
                            // three intermediate saves cover 201, and the final SaveChanges stores
                            // the last 49.
                            if((count % 100) == 0) {
                                mng.SaveChanges();
                            }
                            count++;
                        }
                        else
                        {
                            // Rejected files are listed by name without extension, one per line,
                            // and shown together in a single message after the loop.
                            illegal += Environment.NewLine + System.IO.Path.GetFileNameWithoutExtension(filePath);
                        }
                    }
                    mng.SaveChanges();
                }
                if (illegal != "")
                {
                    illegal = "通話録音ファイルが命名規則に沿っていません。ソフトフォンの設定をご確認ください。" + illegal;
                    System.Windows.Forms.MessageBox.Show(
                        illegal
                        , "命名規則、形式エラー"
                        , System.Windows.Forms.MessageBoxButtons.OK
                        , System.Windows.Forms.MessageBoxIcon.Asterisk
                    );
                }
                System.Windows.Forms.MessageBox.Show(count.ToString() + "個登録完了");
            }
            catch (Exception err)
            {
                System.Windows.Forms.MessageBox.Show(
                    "アプリ動作中に以下の例外が発生しました。アプリを終了します。" + Environment.NewLine + "以下情報をメーカーにお問い合わせください。" + Environment.NewLine + Environment.NewLine + "例外名：" + err.Message + Environment.NewLine + "スタックトレース：" + Environment.NewLine + err.StackTrace
                    , "例外発生"
                    , System.Windows.Forms.MessageBoxButtons.OK
                    , System.Windows.Forms.MessageBoxIcon.Error
                );
                Exit();
            }
        }
    }
}
