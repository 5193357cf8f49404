/*
 * Tests the main window on a home made from users.txt and settings text, with lines given to
 * home.Send. WithForm wraps Ui.Run around a fresh Home and MainForm, and F fetches a named member
 * of a form or control for checks and clicks. RFID lines choose or offer a user, and Weight lines
 * move the weight box and, once steady, append a reading to the user's data file. Other tests
 * cover connecting, registering and editing users, settings kept across runs, the message log, and
 * what exit writes.
 */
using System;
using System.Linq;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace PhidgetHealth.Tests
{
    public class MainFormTests
    {
        /// <summary>
        /// A users.txt line holds id, name and height, then a flag that becomes 1 when the woman
        /// button is chosen; fields are tab separated and the line ends with a newline.
        /// </summary>
        const string TARO = "1234\ttaro\t170\t0\n";

        /// <summary>
        /// F is Ui.Get under a shorter name, so lookups of members by name stay compact in the
        /// asserts.
        /// </summary>
        static T F<T>( object o, string name )
        {
            return Ui.Get<T>( o, name );
        }

        // Starts the program with the given users.txt and settings, and acts on its main window.
        static void WithForm( string users, string settings, Action<Home, MainForm> act )
        {
            Ui.Run( () =>
            {
                using( Home home = new Home( users, settings ) )
                using( MainForm form = Ui.Start() )
                    act( home, form );
            } );
        }

        [Fact]
        public void StartLoadsUsersReadingsAndConnects()
        {
            Ui.Run( () =>
            {
                // A malformed or repeated line is skipped, and the lines after it still load.
                using( Home home = new Home( TARO + "5678\thanako\tabc\t1\n1234\tdup\t160\t0\n9012\tjiro\t180\t0\n" ) )
                {
                    // The middle reading's value is not a number, so two of the three dates
                    // remain.
                    home.Data( "1234", new DateTime( 2026, 12, 1, 8, 0, 0 ) + "\t60.5\n" + new DateTime( 2026, 12, 1, 9, 0, 0 ) + "\tsixty\n"
                        + new DateTime( 2026, 12, 2, 8, 0, 0 ) + "\t61\n" );
                    using( MainForm form = Ui.Start() )
                    {
                        Assert.Equal( "1234", F<ListView>( form, "listViewId" ).Items[0].Text );
                        Assert.Equal( new object[] { "taro", "jiro" }, F<ComboBox>( form, "comboBoxUser" ).Items.Cast<object>() );
                        User user = Ui.UserOf( form, "1234" );
                        Assert.Equal( 2, user.weightDates.Count );
                        Assert.Equal( 60.5, user.Get( new DateTime( 2026, 12, 1, 8, 0, 0 ) ) );
                        Assert.NotNull( form.Icon );
                        // The window is connected at start, and the status text carries the
                        // address and home.Port.
                        Assert.Equal( "PhidgetServerに接続しました.[127.0.0.1:" + home.Port + "]", F<StatusBar>( form, "statusBar" ).Text );
                    }
                }
            } );
        }

        [Fact]
        public void ConnectAndDisconnectButtons()
        {
            WithForm( TARO, "", ( home, form ) =>
            {
                F<TabControl>( form, "tabControl" ).SelectedTab = F<TabPage>( form, "tabPageSetting" );
                // Disconnecting writes to both the status bar and textBoxMessage, and it enables
                // the connect button again.
                F<Button>( form, "buttonDisconnect" ).PerformClick();
                Assert.Equal( "PhidgetServerから切断しました", F<StatusBar>( form, "statusBar" ).Text );
                Assert.StartsWith( "PhidgetServerから切断しました", F<TextBox>( form, "textBoxMessage" ).Text );
                Assert.True( F<Button>( form, "buttonConnect" ).Enabled );

                // Text that is not an IP address is logged, and connecting can be tried again.
                F<TextBox>( form, "textBoxIp" ).Text = "abc";
                // IP text that does not parse leaves the connect button enabled, so the next
                // attempt can run.
                F<Button>( form, "buttonConnect" ).PerformClick();
                Assert.StartsWith( "Error: IPアドレスが正しくありません．[abc]", F<TextBox>( form, "textBoxMessage" ).Text );
                Assert.True( F<Button>( form, "buttonConnect" ).Enabled );

                F<TextBox>( form, "textBoxIp" ).Text = "127.0.0.1";
                // Once connected, the window disables the connect button.
                F<Button>( form, "buttonConnect" ).PerformClick();
                Assert.Equal( "PhidgetServerに接続しました.[127.0.0.1:" + home.Port + "]", F<StatusBar>( form, "statusBar" ).Text );
                Assert.False( F<Button>( form, "buttonConnect" ).Enabled );
            } );
        }

        [Fact]
        public void CardReadMarksRegisteredAndOffersUnknown()
        {
            WithForm( TARO, "", ( home, form ) =>
            {
                TextBox id = F<TextBox>( form, "textBoxId" );
                Button register = F<Button>( form, "buttonRegister" );
                ListViewItem row = F<ListView>( form, "listViewId" ).Items[0];

                // 1234 is registered, so its row turns red and register stays disabled. 9999 is
                // unknown and enables register. 0 means no card and restores the row to black.
                home.Send( "In,RFID,1234" );
                Ui.WaitFor( () => id.Text == "1234" && row.ForeColor == Color.Red );
                Assert.False( register.Enabled );

                home.Send( "In,RFID,9999" );
                Ui.WaitFor( () => register.Enabled );
                Assert.Equal( "9999", id.Text );

                home.Send( "In,RFID,0" );
                Ui.WaitFor( () => id.Text == "No Card" && row.ForeColor == Color.Black );
                Assert.False( register.Enabled );
            } );
        }

        [Fact]
        public void TypedIdActsAsCard()
        {
            WithForm( TARO, "", ( home, form ) =>
            {
                TextBox id = F<TextBox>( form, "textBoxId" );
                id.Text = "5678";
                // Pressing Enter and leaving the box both take the typed text as the current id,
                // as a card read does.
                Ui.Key( id, Keys.Enter );
                Assert.Equal( "5678", F<string>( form, "currentId" ) );
                Assert.True( F<Button>( form, "buttonRegister" ).Enabled );

                id.Text = "1234";
                Ui.Call( id, "OnLeave", EventArgs.Empty );
                Assert.Equal( "1234", F<string>( form, "currentId" ) );
                Assert.False( F<Button>( form, "buttonRegister" ).Enabled );
            } );
        }

        [Fact]
        public void RegisterAddsCardOnce()
        {
            WithForm( TARO, "", ( home, form ) =>
            {
                Button register = F<Button>( form, "buttonRegister" );
                home.Send( "In,RFID,5678" );
                Ui.WaitFor( () => register.Enabled );
                F<TabControl>( form, "tabControl" ).SelectedTab = F<TabPage>( form, "tabPageId" );
                // The second click finds 5678 already registered, so the list keeps two rows and
                // the status bar shows the error.
                register.PerformClick();
                register.PerformClick();

                ListView ids = F<ListView>( form, "listViewId" );
                Assert.Equal( 2, ids.Items.Count );
                Assert.Equal( "5678", ids.Items[1].Text );
                Assert.Equal( "5678", Ui.UserOf( form, "5678" ).id );
                Assert.Equal( "Error: IDは既に登録済みです．", F<StatusBar>( form, "statusBar" ).Text );
            } );
        }

        /// <summary>
        /// Selects the first row on the id tab and double-clicks it, which opens the profile dialog
        /// that is handed to act.
        /// </summary>
        static void EditProfile( MainForm form, Action<Form> act )
        {
            ListView ids = F<ListView>( form, "listViewId" );
            F<TabControl>( form, "tabControl" ).SelectedTab = F<TabPage>( form, "tabPageId" );
            ids.Items[0].Selected = true;
            Ui.OnDialog( () => Ui.Call( ids, "OnDoubleClick", EventArgs.Empty ), act );
        }

        [Fact]
        public void ProfileOkUpdatesRowComboAndFile()
        {
            WithForm( TARO, "", ( home, form ) =>
            {
                // The edit is done twice, so a second OK with the same values must not add the
                // name to the combo again.
                for( int n = 0; n < 2; n++ )
                    EditProfile( form, f =>
                    {
                        F<TextBox>( f, "textBoxName" ).Text = "jiro";
                        F<NumericUpDown>( f, "numericUpDownHeight" ).Value = 180;
                        F<RadioButton>( f, "radioButtonWoman" ).Checked = true;
                        F<Button>( f, "buttonOk" ).PerformClick();
                    } );

                Assert.Equal( "jiro", F<ListView>( form, "listViewId" ).Items[0].SubItems[1].Text );
                Assert.Equal( new object[] { "jiro" }, F<ComboBox>( form, "comboBoxUser" ).Items.Cast<object>() );
                Assert.Equal( "1234\tjiro\t180\t1\n", home.Read( "users.txt" ) );
            } );
        }

        [Fact]
        public void ProfileCancelChangesNothing()
        {
            WithForm( TARO, "", ( home, form ) =>
            {
                EditProfile( form, f =>
                {
                    F<TextBox>( f, "textBoxName" ).Text = "jiro";
                    F<NumericUpDown>( f, "numericUpDownHeight" ).Value = 180;
                    // Cancel must leave the user object, users.txt and the row all unchanged.
                    F<Button>( f, "buttonCancel" ).PerformClick();
                } );

                Assert.Equal( "taro", Ui.UserOf( form, "1234" ).name );
                Assert.Equal( TARO, home.Read( "users.txt" ) );
                Assert.Equal( "taro", F<ListView>( form, "listViewId" ).Items[0].SubItems[1].Text );
            } );
        }

        [Fact]
        public void DeleteKeyRemovesUser()
        {
            WithForm( TARO + "5678\thanako\t150\t1\n", "", ( home, form ) =>
            {
                ListView ids = F<ListView>( form, "listViewId" );
                F<TabControl>( form, "tabControl" ).SelectedTab = F<TabPage>( form, "tabPageId" );
                ids.Items[0].Selected = true;
                // Delete removes the selected user from the list, the combo and users.txt in one
                // step.
                Ui.Key( ids, Keys.Delete );

                Assert.Single( ids.Items );
                Assert.Equal( "5678", ids.Items[0].Text );
                Assert.Equal( new object[] { "hanako" }, F<ComboBox>( form, "comboBoxUser" ).Items.Cast<object>() );
                Assert.Equal( "5678\thanako\t150\t1\n", home.Read( "users.txt" ) );
            } );
        }

        [Fact]
        public void ComboChoosesCurrentUser()
        {
            WithForm( TARO + "5678\thanako\t150\t1\n", "", ( home, form ) =>
            {
                ComboBox users = F<ComboBox>( form, "comboBoxUser" );
                // Choosing a name in the combo sets currentId to that user's id.
                users.SelectedIndex = users.Items.IndexOf( "hanako" );
                Assert.Equal( "5678", F<string>( form, "currentId" ) );
                users.SelectedIndex = users.Items.IndexOf( "taro" );
                Assert.Equal( "1234", F<string>( form, "currentId" ) );
            } );
        }

        [Fact]
        public void HistoryButtonsWithoutACurrentUserOpenNothing()
        {
            WithForm( TARO, "comboBoxUser\t1234\n", ( home, form ) =>
            {
                // The card taken off the reader leaves no current user for リスト and グラフ.
                home.Send( "In,RFID,0" );
                // The clicks wait until the reader's 0 has taken effect.
                Ui.WaitFor( () => F<TextBox>( form, "textBoxId" ).Text == "No Card" );
                F<Button>( form, "buttonHistoryList" ).PerformClick();
                F<Button>( form, "buttonHistoryGraph" ).PerformClick();
                // Only the main window is open, so neither button opened a dialog.
                Assert.Single( Application.OpenForms );
            } );
        }

        [Fact]
        public void SteadyWeightIsRegisteredAndResetClearsIt()
        {
            // Controls are changed on the UI thread only, not on the receive or timer thread.
            Control.CheckForIllegalCrossThreadCalls = true;
            // The flag is static and applies process-wide, so finally resets it even on failure,
            // keeping it from affecting the tests that follow.
            try
            {
                WithForm( TARO, "comboBoxUser\t1234\n", ( home, form ) =>
                {
                    NumericUpDown weight = F<NumericUpDown>( form, "numericUpDownWeight" );
                    home.Send( "In,Weight,60" );
                    // The reading is written as soon as it is registered; the wait needs the data
                    // file to end in a tab, 60 and a newline.
                    Ui.WaitFor( () => File.Exists( Path.Combine( home.Dir, "data", "1234.txt" ) ) && home.Read( "data/1234.txt" ).EndsWith( "\t60\n" ) );
                    Assert.True( F<bool>( form, "weightRegistered" ) );
                    Assert.Equal( 60m, weight.Value );
                    // LightYellow on the weight tab marks a registered weight.
                    Assert.Equal( Color.LightYellow, F<TabPage>( form, "tabPageWeight" ).BackColor );
                    Assert.StartsWith( "登録: ", F<StatusBar>( form, "statusBar" ).Text );
                    Assert.Single( Ui.UserOf( form, "1234" ).weightDates );

                    // 0.5 counts as the scale being emptied: registration clears, the box goes to
                    // 0 and the status reads クリア:.
                    home.Send( "In,Weight,0.5" );
                    Ui.WaitFor( () => !F<bool>( form, "weightRegistered" ) );
                    Assert.Equal( 0m, weight.Value );
                    Assert.Equal( "クリア:", F<StatusBar>( form, "statusBar" ).Text );
                } );
            }
            finally
            {
                Control.CheckForIllegalCrossThreadCalls = false;
            }
        }

        [Fact]
        public void OffsetIsAddedToTheScale()
        {
            WithForm( TARO, "numericUpDownOffset\t-0.5\n", ( home, form ) =>
            {
                // A weight beyond the box's range shows at its end, and later lines are still read.
                home.Send( "In,Weight,140" );
                // The offset of -0.5 is added. 140 - 0.5 = 139.5 is beyond the box's range and
                // shows as 136, its end, and 60.3 - 0.5 = 59.8.
                Ui.WaitFor( () => F<NumericUpDown>( form, "numericUpDownWeight" ).Value == 136m );
                home.Send( "In,Weight,60.3" );
                Ui.WaitFor( () => F<NumericUpDown>( form, "numericUpDownWeight" ).Value == 59.8m );
            } );
        }

        [Fact]
        public void WeightUnderResetLevelIsNeverRegistered()
        {
            WithForm( TARO, "comboBoxUser\t1234\n", ( home, form ) =>
            {
                home.Send( "In,Weight,0.8" );
                // 0.8 is expected to lie under the reset level, so after the pause neither the
                // flag nor a reading appears.
                Ui.Pump( 1500 );
                Assert.False( F<bool>( form, "weightRegistered" ) );
                Assert.Empty( Ui.UserOf( form, "1234" ).weightDates );
            } );
        }

        [Fact]
        public void WeightChangedBeyondErrorRestartsTheWait()
        {
            WithForm( TARO, "comboBoxUser\t1234\n", ( home, form ) =>
            {
                // The step from 60 to 65 is beyond the confirm error and restarts the wait. The
                // step to 65.5 is expected within it, so one reading between 65 and 65.5 is
                // registered.
                home.Send( "In,Weight,60" );
                home.Send( "In,Weight,65" );
                home.Send( "In,Weight,65.5" );
                Ui.WaitFor( () => F<bool>( form, "weightRegistered" ) );
                User user = Ui.UserOf( form, "1234" );
                Assert.Single( user.weightDates );
                Assert.InRange( user.Get( (DateTime)user.weightDates[0] ), 65, 65.5 );
            } );
        }

        [Fact]
        public void SettingsAreSavedOnExitAndRestored()
        {
            Ui.Run( () =>
            {
                using( Home home = new Home( TARO + "5678\thanako\t150\t1\n" ) )
                {
                    using( MainForm form = Ui.Start() )
                    {
                        // These values are only set on the controls; the second start shows they
                        // were written when the first window was disposed.
                        F<NumericUpDown>( form, "numericUpDownWeightConfirmTime" ).Value = 4;
                        F<NumericUpDown>( form, "numericUpDownWeightConfirmError" ).Value = 2.5m;
                        F<NumericUpDown>( form, "numericUpDownOffset" ).Value = -1.5m;
                        F<CheckBox>( form, "checkBoxMessage" ).Checked = false;
                        ComboBox users = F<ComboBox>( form, "comboBoxUser" );
                        users.SelectedIndex = users.Items.IndexOf( "hanako" );
                    }
                    using( MainForm form = Ui.Start() )
                    {
                        // This test does not set the port or IP, yet the second start shows
                        // home.Port and 127.0.0.1.
                        Assert.Equal( home.Port, (int)F<NumericUpDown>( form, "numericUpDownPort" ).Value );
                        Assert.Equal( "127.0.0.1", F<TextBox>( form, "textBoxIp" ).Text );
                        Assert.Equal( 4, F<NumericUpDown>( form, "numericUpDownWeightConfirmTime" ).Value );
                        Assert.Equal( 2.5m, F<NumericUpDown>( form, "numericUpDownWeightConfirmError" ).Value );
                        Assert.Equal( -1.5m, F<NumericUpDown>( form, "numericUpDownOffset" ).Value );
                        Assert.False( F<CheckBox>( form, "checkBoxMessage" ).Checked );
                        Assert.Equal( "hanako", F<ComboBox>( form, "comboBoxUser" ).Text );
                        // Restoring the combo's choice also restores currentId.
                        Assert.Equal( "5678", F<string>( form, "currentId" ) );
                    }
                }
            } );
        }

        [Fact]
        public void DebugLogShowsLinesUntilUntickedAndErrorsAlways()
        {
            WithForm( TARO, "", ( home, form ) =>
            {
                TextBox log = F<TextBox>( form, "textBoxMessage" );
                home.Send( "In,RFID,1234" );
                // New log lines go at the top of textBoxMessage and end with CR LF, which is what
                // StartsWith expects.
                Ui.WaitFor( () => log.Text.StartsWith( "In,RFID,1234\r\n" ) );

                // Once the box is unticked, received lines are no longer logged, but the
                // FormatException from abc still is.
                F<CheckBox>( form, "checkBoxMessage" ).Checked = false;
                home.Send( "In,RFID,0" );
                home.Send( "In,Weight,abc" );
                Ui.WaitFor( () => log.Text.StartsWith( "Error: System.FormatException" ) );
                Assert.DoesNotContain( "In,RFID,0", log.Text );
            } );
        }

        [Fact]
        public void ExitSavesUsersAndReadings()
        {
            Ui.Run( () =>
            {
                using( Home home = new Home( TARO ) )
                {
                    home.Data( "1234", new DateTime( 2026, 12, 1, 8, 0, 0 ) + "\t60.5\n" );
                    using( MainForm form = Ui.Start() )
                    {
                        // A card registered during the run is saved with an empty name, height 0
                        // and flag 0.
                        home.Send( "In,RFID,5678" );
                        Ui.WaitFor( () => F<Button>( form, "buttonRegister" ).Enabled );
                        F<TabControl>( form, "tabControl" ).SelectedTab = F<TabPage>( form, "tabPageId" );
                        F<Button>( form, "buttonRegister" ).PerformClick();
                        // The deleted data file is written again on exit, holding the loaded
                        // reading.
                        File.Delete( Path.Combine( home.Dir, "data", "1234.txt" ) );
                    }
                    Assert.Contains( "5678\t\t0\t0\n", home.Read( "users.txt" ) );
                    Assert.Equal( new DateTime( 2026, 12, 1, 8, 0, 0 ) + "\t60.5\n", home.Read( "data/1234.txt" ) );
                }
            } );
        }
    }
}
