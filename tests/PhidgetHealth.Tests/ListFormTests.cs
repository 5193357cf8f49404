/*
 * Tests the reading list dialog. WithList writes one user's readings a day apart from DAY and
 * starts the main window, and each test opens the list from buttonHistoryList through Open. Texts
 * turns every row into date=value, so a whole list compares as one array. Message clicks a button
 * and captures the text of the message box that follows. The tests cover rows from file and from
 * the scale, deleting with the key and saving with OK, removing rows without touching the user,
 * importing a pair of CSV files, and the average and BMI messages.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace PhidgetHealth.Tests
{
    // リスト: ListForm as MainForm opens it for the current user.
    public class ListFormTests
    {
        /// <summary>
        /// Both the data file and the expected row texts format this value with DateTime's
        /// ToString, so they agree under whatever culture the tests run in.
        /// </summary>
        static readonly DateTime DAY = new DateTime( 2026, 12, 1, 8, 0, 0 );

        // Starts MainForm with taro (170 cm) and his readings, opens リスト and runs act on it.
        static void WithList( double[] weights, Action<Home, MainForm> act )
        {
            using( Home home = new Home( "1234\ttaro\t170\t0\n", "comboBoxUser\t1234\n" ) )
            {
                string lines = "";
                // Reading n is dated DAY plus n days, so the list's row order matches the array's
                // order.
                for( int n = 0; n < weights.Length; n++ )
                    lines += DAY.AddDays( n ) + "\t" + weights[n] + "\n";
                home.Data( "1234", lines );
                using( MainForm form = Ui.Start() )
                    act( home, form );
            }
        }

        static void Open( MainForm form, Action<Form> act )
        {
            Ui.OnDialog( () => Ui.Get<Button>( form, "buttonHistoryList" ).PerformClick(), act );
        }

        static ListView Rows( Form list )
        {
            return Ui.Get<ListView>( list, "listViewHistory" );
        }

        static string[] Texts( Form list )
        {
            // SubItems[1] is the value column; the item's own Text is the date.
            return Rows( list ).Items.Cast<ListViewItem>().Select( i => i.Text + "=" + i.SubItems[1].Text ).ToArray();
        }

        static string Message( Form list, string button )
        {
            string text = null;
            // text stays null unless the handler runs, and it is read before the box is closed.
            Ui.OnDialog( () => Ui.Get<Button>( list, button ).PerformClick(), box => { text = Ui.MessageText( box ); box.Close(); } );
            return text;
        }

        [Fact]
        public void ListsLoadedAndWeighedReadings()
        {
            Ui.Run( () => WithList( new double[] { 64, 66 }, ( home, form ) =>
            {
                // A weighed reading of 65 joins the two from file, and the wait on
                // weightRegistered lets it arrive before the list opens.
                home.Send( "In,Weight,65" );
                Ui.WaitFor( () => Ui.Get<bool>( form, "weightRegistered" ) );
                Open( form, list =>
                {
                    string[] rows = Texts( list );
                    Assert.True( 3 == rows.Length, string.Join( "|", rows ) );
                    Assert.Equal( DAY + "=64", rows[0] );
                    Assert.Equal( DAY.AddDays( 1 ) + "=66", rows[1] );
                    // The weighed row is dated at the time of weighing, so only its value is
                    // checked.
                    Assert.EndsWith( "=65", rows[2] );
                    list.Close();
                } );
            } ) );
        }

        [Fact]
        public void DeleteKeyRemovesReadingsFromTheUser()
        {
            Ui.Run( () => WithList( new double[] { 64, 66, 65.5 }, ( home, form ) =>
            {
                home.Send( "In,Weight,65" );
                Ui.WaitFor( () => Ui.Get<bool>( form, "weightRegistered" ) );
                Open( form, list =>
                {
                    Rows( list ).Items[0].Selected = true;
                    // Row 3 is the weighed reading after the three loaded ones; deleting it and
                    // row 0 leaves the middle two.
                    Rows( list ).Items[3].Selected = true;
                    Ui.Key( Rows( list ), Keys.Delete );
                    Assert.Equal( new string[] { DAY.AddDays( 1 ) + "=66", DAY.AddDays( 2 ) + "=65.5" }, Texts( list ) );
                    Ui.Get<Button>( list, "buttonOk" ).PerformClick();
                } );

                // Splitting on the trailing newline leaves an empty entry. It sorts first and is
                // removed by Trim, and then the last newline is added back. The lines are sorted
                // so that their order in the file does not matter.
                Assert.Equal( DAY.AddDays( 1 ) + "\t66\n" + DAY.AddDays( 2 ) + "\t65.5\n",
                    string.Join( "\n", home.Read( "data/1234.txt" ).Split( '\n' ).OrderBy( l => l ) ).Trim() + "\n" );
                Open( form, list =>
                {
                    // Two rows on reopening show that the deletion reached the user's readings,
                    // not only the list.
                    Assert.Equal( 2, Rows( list ).Items.Count );
                    list.Close();
                } );
            } ) );
        }

        [Fact]
        public void RemoveButtonTakesTheRowFromTheListOnly()
        {
            Ui.Run( () => WithList( new double[] { 64, 66 }, ( home, form ) =>
            {
                Open( form, list =>
                {
                    Rows( list ).Items[0].Selected = true;
                    Ui.Get<Button>( list, "buttonRemove" ).PerformClick();
                    Assert.Equal( new string[] { DAY.AddDays( 1 ) + "=66" }, Texts( list ) );
                    list.Close();
                } );
                // Unlike the Delete key with OK, Remove leaves the user with both readings.
                Assert.Equal( 2, Ui.UserOf( form, "1234" ).weightHolder.Count );
            } ) );
        }

        [Fact]
        public void ImportTakesFilesInPairs()
        {
            Ui.Run( () => WithList( new double[] { 64 }, ( home, form ) =>
            {
                // Six lines come before the header row in both files.
                string head = "a\nb\nc\nd\ne\nf\n";
                string first = Path.Combine( home.Work, "first.csv" );
                string second = Path.Combine( home.Work, "second.csv" );
                // The date comes from the first file's row and the value from the second's, each
                // found by its own header.
                File.WriteAllText( first, head + "年,日時,表示値\n2026,12/05 07:00,70.1\n" );
                File.WriteAllText( second, head + "表示値,メモ\n61.5,x\n" );
                Open( form, list =>
                {
                    Ui.OnDialog( () => Ui.Get<Button>( list, "buttonImport" ).PerformClick(),
                        dialog => Ui.ChooseFiles( dialog, "\"" + first + "\" \"" + second + "\"" ) );
                    // The first file's 70.1 must not appear. The row joins the year and 日時 cells
                    // with a space and takes 61.5 from the second file's 表示値 column.
                    Assert.Contains( "2026 12/05 07:00=61.5", Texts( list ) );
                    // The list holds two rows: the one loaded reading and the imported one.
                    Assert.Equal( 2, Rows( list ).Items.Count );

                    // Both files are closed after an import, also after a value that is not a number.
                    File.WriteAllText( first, head + "年,日時,表示値\n2026,12/06 07:00,70\n" );
                    File.WriteAllText( second, head + "表示値\nabc\n" );
                    // abc is not a number, so Import is expected to throw.
                    Assert.ThrowsAny<Exception>( () => Ui.Call( list, "Import", first, second ) );
                    // Writing fails while another handle holds the file without write sharing, so
                    // these lines pass only if both files were closed after the throw.
                    File.WriteAllText( first, "" );
                    File.WriteAllText( second, "" );
                    list.Close();
                } );
                // The list was closed without OK, so the user keeps only the loaded reading.
                Assert.Single( Ui.UserOf( form, "1234" ).weightHolder );
            } ) );
        }

        [Fact]
        public void AverageButtonsShowTheMean()
        {
            Ui.Run( () => WithList( new double[] { 64, 66, 65.5, 64.5 }, ( home, form ) =>
            {
                Open( form, list =>
                {
                    // (64 + 66 + 65.5 + 64.5) / 4 = 260 / 4 = 65, and both buttons are expected to
                    // show 65 for these readings.
                    Assert.Equal( "平均 = 65", Message( list, "buttonAverage" ) );
                    Assert.Equal( "服差の平均 = 65", Message( list, "buttonLastAverage" ) );
                    list.Close();
                } );
            } ) );
        }

        [Fact]
        public void CommentShowsBmiAndJudgement()
        {
            Ui.Run( () => WithList( new double[] { 64, 66 }, ( home, form ) =>
            {
                Open( form, list =>
                {
                    // 22.49 matches 65 / 1.70², where 65 is the mean of 64 and 66. At 190 cm this
                    // becomes 65 / 3.61 = 18.0, and at 150 cm 65 / 2.25 = 28.9, the values behind
                    // the other two judgements; each click reads the height as set just before it.
                    Assert.StartsWith( "BMI = 22.49", Message( list, "buttonComment" ) );
                    Assert.EndsWith( " 普通体重", Message( list, "buttonComment" ) );
                    Ui.UserOf( form, "1234" ).height = 190;
                    Assert.EndsWith( " 低体重", Message( list, "buttonComment" ) );
                    Ui.UserOf( form, "1234" ).height = 150;
                    Assert.EndsWith( " 肥満", Message( list, "buttonComment" ) );
                    list.Close();
                } );
            } ) );
        }
    }
}
