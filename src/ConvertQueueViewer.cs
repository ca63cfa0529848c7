/*
 * Shows the queue table newest first in a grid and lets the user clear it or send one entry back
 * for another upload. Each action opens its own short-lived ConvertQueueManager. SelectData
 * reloads the list and rebinds it, so the grid shows a snapshot that changes only on load,
 * refresh, clear or re-upload. ConvertQueueList holds that snapshot, and a clicked row index is
 * looked up in it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;

namespace CloudRecorderClient
{
    public partial class ConvertQueueViewer : Form
    {
        /// <summary>
        /// Kept in the same order as the grid rows, so a row index maps directly to an entry. It is
        /// replaced on every SelectData.
        /// </summary>
        List<ConvertQueueEntry> ConvertQueueList { get; set; }

        public ConvertQueueViewer()
        {
            InitializeComponent();
        }

        private void clearQueueButton_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("履歴をクリアすると、未処理のファイルの変換＆アップロードが行えなくなりますがよろしいですか。", "削除の確認", MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.Yes)
            {
                using (ConvertQueueManager db = new ConvertQueueManager())
                {
                    // Counted before deletion, only for the log line.
                    int count = db.ConvertQueueEntries.Count();
                    // Each row is marked for removal here; nothing is deleted until the single
                    // SaveChanges.
                    foreach (var entry in db.ConvertQueueEntries)
                    {
                        db.ConvertQueueEntries.Remove(entry);
                    }
                    db.SaveChanges();

                    Program.LogInfo("履歴の削除。削除した履歴の数 : " + count);
                }

                SelectData();
            }
        }

        private void ConvertQueueViewer_Load(object sender, EventArgs e)
        {
            SelectData();
        }

        void SelectData()
        {
            using (ConvertQueueManager db = new ConvertQueueManager())
            {
                // Columns come only from the designer and are bound by DataPropertyName, so entry
                // properties without a column don't add columns.
                convertQueueDataGridView.AutoGenerateColumns = false;
                ConvertQueueList = db.ConvertQueueEntries.OrderByDescending(r => r.Id).ToList();
                convertQueueDataGridView.DataSource = ConvertQueueList;
            }
        }

        private void convertQueueDataGridView_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
        }

        private void convertQueueDataGridView_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            // Saved before the reload so the view can scroll back to where the user was.
            int firstDisplayedScrollingRowIndex = convertQueueDataGridView.FirstDisplayedScrollingRowIndex;

            DataGridView dgv = (DataGridView)sender;
            // A click on a header cell reports an index of -1.
            if (e.ColumnIndex >= 0 && e.RowIndex >= 0 && dgv.Columns[e.ColumnIndex].Name == "ReUpload")
            {
                // The Id comes from the snapshot, but the entry itself is read fresh from the
                // database, since the snapshot may be stale.
                var clickedData = ConvertQueueList[e.RowIndex];
                var clickedId = clickedData.Id;
                using (ConvertQueueManager db = new ConvertQueueManager())
                {                    
                    var entry = (from c in db.ConvertQueueEntries where c.Id == clickedId select c).FirstOrDefault();
                    // A row deleted since the snapshot is skipped without a message, and the grid
                    // is still reloaded.
                    if (entry != null)
                    {
                        if (entry.Status != ConvertQueueStatusEnum.Completed)
                        {
                            // An upload already registered on the server is cancelled first, and
                            // the retry count restarts from zero.
                            if (entry.UploadedFileId != null)
                            {
                                FileUploader uploader = new FileUploader();
                                uploader.CancelUpload(Properties.Settings.Default.UserID, Properties.Settings.Default.Password, entry.UploadedFileId.Value, "");

                                entry.UploadedFileId = null;
                                entry.RetryTime = 0;
                            }

                            // Status goes back to Found, the same reset that startup applies to
                            // unfinished entries. Completed entries are refused instead, and the
                            // view is not reloaded.
                            entry.Status = ConvertQueueStatusEnum.Found;
                            db.SaveChanges();
                        }
                        else
                        {
                            MessageBox.Show("その録音ファイルはアップロード完了したため再アップロードできません");
                            return;
                        }
                    }
                }

                SelectData();
                // Restores the scroll position that was saved before the reload.
                convertQueueDataGridView.FirstDisplayedScrollingRowIndex = firstDisplayedScrollingRowIndex;
            }
        }

        private void refreshButton_Click(object sender, EventArgs e)
        {
            SelectData();
        }
    }
}
