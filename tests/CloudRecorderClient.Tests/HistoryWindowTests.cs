/*
 * Tests the queue history viewer, each test against its own empty database. The entries are seeded
 * through Helpers.AddEntry, a ConvertQueueViewer is shown, and its private button and cell
 * handlers are driven with Helpers.Call. The checks cover both the grid and the rows reloaded
 * through fresh contexts. Message boxes raised by a handler are answered by
 * Helpers.AnswerMessageBox, which is started before the handler call because a modal box keeps
 * that call from returning until it is answered.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace CloudRecorderClient.Tests
{
    public class HistoryWindowTests
    {
        /// <summary>
        /// Counts through a new context, so it sees what the handlers saved and not the viewer's
        /// loaded copy.
        /// </summary>
        static int Count()
        {
            using (var db = new ConvertQueueManager()) return db.ConvertQueueEntries.Count();
        }

        [Fact]
        public void ListsNewestFirstWithStatusAndBandwidthTextAndReloads()
        {
            // A fresh database means the row order below depends only on the entries added in this
            // test.
            Helpers.UseNewDatabase();
            Helpers.AddEntry(new ConvertQueueEntry { FileName = "old.wav", Status = ConvertQueueStatusEnum.Completed, ActualBandwidth = 131072 });
            // Added second, so the newest-first order puts it in row 0 even though the other entry
            // finished.
            Helpers.AddEntry(new ConvertQueueEntry { FileName = "new.wav", Status = ConvertQueueStatusEnum.MaxRetried });
            using (var viewer = new ConvertQueueViewer())
            {
                viewer.Show();
                var grid = Helpers.Field<DataGridView>(viewer, "convertQueueDataGridView");
                Assert.Equal(new[] { "new.wav", "old.wav" }, grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells["FileName"].Value));
                Assert.Equal("失敗（リトライ済）", grid.Rows[0].Cells["Status"].FormattedValue);
                // An entry with no ActualBandwidth formats as an empty cell.
                Assert.Equal("", grid.Rows[0].Cells["ActualBandwidth"].FormattedValue);
                Assert.Equal("完了", grid.Rows[1].Cells["Status"].FormattedValue);
                // 131072 shows as 128.0kbps, which matches dividing by 1024 and keeping one
                // decimal: 131072 / 1024 = 128.0.
                Assert.Equal("128.0kbps", grid.Rows[1].Cells["ActualBandwidth"].FormattedValue);

                // The viewer does not see this row until the refresh handler runs, which reloads
                // the grid.
                Helpers.AddEntry(new ConvertQueueEntry { FileName = "newest.wav" });
                Helpers.Call(viewer, "refreshButton_Click", null, EventArgs.Empty);
                Assert.Equal("newest.wav", grid.Rows[0].Cells["FileName"].Value);
                // An entry added with no Status shows the default status text.
                Assert.Equal("未処理", grid.Rows[0].Cells["Status"].FormattedValue);
            }
        }

        [Fact]
        public void ClearAsksAndDeletesOnlyOnYes()
        {
            Helpers.UseNewDatabase();
            Helpers.AddEntry(new ConvertQueueEntry { FileName = "a.wav" });
            Helpers.AddEntry(new ConvertQueueEntry { FileName = "b.wav", Status = ConvertQueueStatusEnum.Completed });
            using (var viewer = new ConvertQueueViewer())
            {
                viewer.Show();
                // Started before the click, because the confirmation box is modal and the handler
                // returns only after the box is answered.
                var answer = Helpers.AnswerMessageBox("No");
                Helpers.Call(viewer, "clearQueueButton_Click", null, EventArgs.Empty);
                // Result waits for the watching task, and a null would mean that no box showed
                // within 20 seconds.
                Assert.StartsWith("履歴をクリアすると", answer.Result);
                // Answering No leaves every row in place, finished or not.
                Assert.Equal(2, Count());

                answer = Helpers.AnswerMessageBox("Yes");
                Helpers.Call(viewer, "clearQueueButton_Click", null, EventArgs.Empty);
                Assert.NotNull(answer.Result);
                // Answering Yes deletes every row, including the unfinished one, and the grid is
                // emptied as well.
                Assert.Equal(0, Count());
                Assert.Equal(0, Helpers.Field<DataGridView>(viewer, "convertQueueDataGridView").Rows.Count);
            }
        }

        [Fact]
        public void ReUploadRequeuesUnfinishedEntryAndRefusesCompletedOne()
        {
            Helpers.UseNewDatabase();
            var failed = Helpers.AddEntry(new ConvertQueueEntry { FileName = "failed.wav", Status = ConvertQueueStatusEnum.ErrorUploadTransfer, UploadedFileId = 12345, RetryTime = 2 });
            var done = Helpers.AddEntry(new ConvertQueueEntry { FileName = "done.wav", Status = ConvertQueueStatusEnum.Completed, UploadedFileId = 7, RetryTime = 1 });
            using (var viewer = new ConvertQueueViewer())
            {
                viewer.Show();
                var grid = Helpers.Field<DataGridView>(viewer, "convertQueueDataGridView");
                // Found by name, since the column's index depends on the viewer's layout.
                int reUpload = grid.Columns["ReUpload"].Index;
                // A click on a header cell reports an index of -1 and changes nothing.
                Helpers.Call(viewer, "convertQueueDataGridView_CellContentClick", grid, new DataGridViewCellEventArgs(reUpload, -1));
                // A click in the row-header column, index -1, on a real row also leaves the entry
                // alone. Row 1 is failed.wav because newest-first order puts done.wav at row 0.
                Helpers.Call(viewer, "convertQueueDataGridView_CellContentClick", grid, new DataGridViewCellEventArgs(-1, 1));
                Assert.Equal(ConvertQueueStatusEnum.ErrorUploadTransfer, Helpers.Reload(failed.Id).Status);

                // Re-upload on an unfinished entry sets it back to Found and clears UploadedFileId
                // and RetryTime, the state of a fresh entry.
                Helpers.Call(viewer, "convertQueueDataGridView_CellContentClick", grid, new DataGridViewCellEventArgs(reUpload, 1));
                var entry = Helpers.Reload(failed.Id);
                Assert.Equal(ConvertQueueStatusEnum.Found, entry.Status);
                Assert.Null(entry.UploadedFileId);
                Assert.Equal(0, entry.RetryTime);

                // For a completed entry the handler shows a message box and leaves the stored
                // entry unchanged.
                var answer = Helpers.AnswerMessageBox("OK");
                Helpers.Call(viewer, "convertQueueDataGridView_CellContentClick", grid, new DataGridViewCellEventArgs(reUpload, 0));
                Assert.Equal("その録音ファイルはアップロード完了したため再アップロードできません", answer.Result);
                entry = Helpers.Reload(done.Id);
                Assert.Equal(ConvertQueueStatusEnum.Completed, entry.Status);
                Assert.Equal(7, entry.UploadedFileId);
            }
        }
    }
}
