/*
 * Tests the settings window built by Helpers.NewMainWindow, which writes the settings and replaces
 * Program.Watcher and Program.mainWindow. These are process-wide, so the tests rely on the
 * assembly's disabled parallelization. Validation is tested by calling okButton_Click and reading
 * the text of the message box it raises.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using CloudRecorderClient.Properties;
using Xunit;

namespace CloudRecorderClient.Tests
{
    public class MainWindowTests
    {
        /// <summary>
        /// Gives the message text, or null when no box shows within three seconds, and that null is
        /// how a successful OK is recognised.
        /// </summary>
        static string ClickOk(MainWindow window)
        {
            var answer = Helpers.AnswerMessageBox("OK", 3);
            Helpers.Call(window, "okButton_Click", null, EventArgs.Empty);
            return answer.Result;
        }

        [Fact]
        public void OkChecksEachFieldThenSavesStartsWatchingAndHides()
        {
            var folder = Helpers.NewFolder();
            var window = Helpers.NewMainWindow(folder);
            window.Show();
            var folderBox = Helpers.Field<TextBox>(window, "targetFolderTextBox");
            var userBox = Helpers.Field<TextBox>(window, "userIdTextBox");
            var passwordBox = Helpers.Field<TextBox>(window, "passwordTextBox");
            // Cleared after the window has loaded its fields, so the final assert proves that a
            // successful OK sets it again.
            Settings.Default.Initialized = false;

            // Each step fixes the field that failed before it, so the next check's message can
            // show: folder first, then user, then password.
            folderBox.Text = folder + "-missing";
            Assert.Equal("監視対象フォルダが見つかりません", ClickOk(window));
            folderBox.Text = folder;
            userBox.Text = "";
            Assert.Equal("ユーザーIDを入力してください", ClickOk(window));
            userBox.Text = "hanako";
            passwordBox.Text = "";
            Assert.Equal("パスワードを入力してください", ClickOk(window));
            // Failed checks leave the window shown and nothing marked as initialized.
            Assert.True(window.Visible);
            Assert.False(Settings.Default.Initialized);

            passwordBox.Text = "pw";
            Assert.Null(ClickOk(window));
            Assert.False(window.Visible);
            Assert.False(window.IsDisposed);
            Assert.True(Settings.Default.Initialized);
            Assert.Equal("hanako", Settings.Default.UserID);
            Assert.Equal("pw", Settings.Default.Password);
            // An enabled pause menu shows that watching has started, and PauseWatcher then stops
            // it so that it does not keep running into later tests.
            Assert.True(Helpers.Field<ToolStripMenuItem>(window, "pauseWatcherMenu").Enabled);
            window.PauseWatcher();
        }

        [Fact]
        public void ClosingSavesAndHidesAndBatchBoxEnablesTheTimeFields()
        {
            var window = Helpers.NewMainWindow(Helpers.NewFolder());
            window.Show();
            var batchBox = Helpers.Field<CheckBox>(window, "batchModeCheckBox");
            var startHour = Helpers.Field<NumericUpDown>(window, "batchStartHourNumericUpDown");
            var endMinute = Helpers.Field<NumericUpDown>(window, "batchEndMinuteNumericUpDown");

            // Checking the box enables the time fields and unchecking disables them.
            batchBox.Checked = true;
            Assert.True(startHour.Enabled && endMinute.Enabled);
            // The value is set while the field is enabled, and the save on close still keeps it
            // after the box is unchecked.
            startHour.Value = 22;
            batchBox.Checked = false;
            Assert.False(startHour.Enabled || endMinute.Enabled);

            Helpers.Field<TextBox>(window, "userIdTextBox").Text = "jiro";
            // Closing hides the window and saves the fields, without disposing the window.
            window.Close();
            Assert.False(window.Visible);
            Assert.False(window.IsDisposed);
            Assert.Equal("jiro", Settings.Default.UserID);
            Assert.Equal(22, Settings.Default.BatchTimeStartHour);
            Assert.False(Settings.Default.IsBatchMode);
        }

        [Fact]
        public void ExitHidesTheIconAndStopsBatchThreadAndWatcher()
        {
            var window = Helpers.NewMainWindow(Helpers.NewFolder());
            window.StartWatcher();
            // This thread never ends on its own, so the Join below succeeds only if exit stops it.
            Program.BatchThread = new Thread(() => Thread.Sleep(Timeout.Infinite));
            Program.BatchThread.Start();

            Helpers.Call(window, "exitMenu_Click", null, EventArgs.Empty);
            // Mono posts the quit message to the queue; it is taken off for the other tests.
            Application.DoEvents();

            Assert.False(Helpers.Field<NotifyIcon>(window, "notifierIcon").Visible);
            Assert.True(Program.BatchThread.Join(5000));
            // The watcher's inner field is null once exit has stopped it.
            Assert.Null(Helpers.Field<object>(Program.Watcher, "watcher"));
        }
    }
}
