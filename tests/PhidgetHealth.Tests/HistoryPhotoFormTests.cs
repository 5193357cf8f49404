/*
 * Drives the history graph dialog end to end. WithGraph writes one user's readings and three dated
 * photo files, starts the main window, and runs the test's act on the graph dialog opened from
 * buttonHistoryGraph. Bar and Hover turn a day into a pixel column on panelGraph by splitting the
 * panel's width into seven, then sample a bitmap of a panel, so the tests check drawn colours
 * rather than control state. Days reads the dialog's visibleWeightHolder table. Together the tests
 * cover which days fall in range, the photos shown on hover, thumbnails across reopenings and the
 * exported CSV.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace PhidgetHealth.Tests
{
    // グラフ: HistoryPhotoForm as MainForm opens it for the current user, with readings today,
    // two and three days ago, and ten days ago (out of a week's range).
    public class HistoryPhotoFormTests
    {
        /// <summary>
        /// Every reading and photo time is taken relative to this value, so the day offsets 0, 2, 3
        /// and 10 hold on whatever day the tests run.
        /// </summary>
        static readonly DateTime TODAY = DateTime.Today;

        static void WithGraph( Action<Home, Form> act, int opens = 1 )
        {
            using( Home home = new Home( "1234\ttaro\t170\t0\n", "comboBoxUser\t1234\n" ) )
            {
                // Readings are today and two, three and ten days back, each at 7:00; the ten-day
                // reading lies outside a week, so it must never appear among the graph's days.
                home.Data( "1234", TODAY.AddHours( 7 ) + "\t60\n" + TODAY.AddDays( -2 ).AddHours( 7 ) + "\t62\n"
                    + TODAY.AddDays( -3 ).AddHours( 7 ) + "\t63\n" + TODAY.AddDays( -10 ).AddHours( 7 ) + "\t64\n" );
                // Bitmap.Save throws when the folder is missing, so photo must exist before the
                // three files are written.
                Directory.CreateDirectory( Path.Combine( home.Dir, "photo" ) );
                // Two photos fall on the day two back, at 9:00 and 19:00, and one falls three days
                // back; Photo stamps each file's last write time with that date.
                Photo( home, "red.jpg", Color.Red, ImageFormat.Jpeg, TODAY.AddDays( -2 ).AddHours( 9 ) );
                Photo( home, "blue.png", Color.Blue, ImageFormat.Png, TODAY.AddDays( -2 ).AddHours( 19 ) );
                // The leading parenthesis makes this name an unbalanced pattern, which the
                // reopening test depends on.
                Photo( home, "(lime.png", Color.Lime, ImageFormat.Png, TODAY.AddDays( -3 ).AddHours( 9 ) );
                using( MainForm form = Ui.Start() )
                {
                    // The graph is opened and closed the given number of times, and act runs on the last.
                    for( int n = 1; n <= opens; n++ )
                        Ui.OnDialog( () => Ui.Get<Button>( form, "buttonHistoryGraph" ).PerformClick(), graph =>
                        {
                            // Earlier openings only close the dialog, so act sees the dialog
                            // opened for the opens-th time in the same main window.
                            if( n == opens )
                                act( home, graph );
                            graph.Close();
                        } );
                }
            }
        }

        /// <summary>
        /// Writes a 200 by 100 image in one solid colour, so a single sampled pixel tells which
        /// photo is shown. The time is set after Save because writing the file would otherwise
        /// replace it.
        /// </summary>
        static void Photo( Home home, string name, Color color, ImageFormat format, DateTime date )
        {
            string path = Path.Combine( home.Dir, "photo", name );
            using( Bitmap bitmap = new Bitmap( 200, 100 ) )
            {
                using( Graphics g = Graphics.FromImage( bitmap ) )
                    g.Clear( color );
                bitmap.Save( path, format );
            }
            File.SetLastWriteTime( path, date );
        }

        // The colour at the foot of a day's bar, with the start day at the right for 前.
        static Color Bar( Form graph, int day, bool after )
        {
            Panel panel = Ui.Get<Panel>( graph, "panelGraph" );
            int dx = panel.Width / 7;
            // With a 700-pixel panel, dx is 100. For 前, day 0 lands at (7 - 0 - 1) * 100 + 50 =
            // 650, the middle of the rightmost column, while after puts it at 50, the leftmost;
            // height - 5 samples just above the bottom edge.
            int x = after ? day * dx + dx / 2 : ( 7 - day - 1 ) * dx + dx / 2;
            using( Bitmap screen = Ui.Screen( panel ) )
                return screen.GetPixel( x, panel.Height - 5 );
        }

        [Fact]
        public void BarsShowTheReadingsInRange()
        {
            Ui.Run( () => WithGraph( ( home, graph ) =>
            {
                Ui.Pump( 300 );
                // Today, two and three days back are shown, and the ten-day reading is not; the
                // keys are day offsets from the start day.
                Assert.Equal( new int[] { 0, 2, 3 }, Days( graph ) );
                // Day 0 is expected in LightYellow, day 2 with its reading in something other than
                // LightGray, and day 1, which has no reading, in LightGray.
                Assert.Equal( Color.LightYellow.ToArgb(), Bar( graph, 0, false ).ToArgb() );
                Assert.NotEqual( Color.LightGray.ToArgb(), Bar( graph, 2, false ).ToArgb() );
                Assert.Equal( Color.LightGray.ToArgb(), Bar( graph, 1, false ).ToArgb() );

                Ui.Get<DateTimePicker>( graph, "dateTimePickerStart" ).Value = TODAY.AddDays( -3 );
                // With the start three days back and the range at index 1, offsets count forward:
                // three days back is 0, two back is 1 and today is 3, giving 0, 1, 3.
                Ui.Get<ComboBox>( graph, "comboBoxRange" ).SelectedIndex = 1;
                Ui.Get<Button>( graph, "buttonUpdate" ).PerformClick();
                Ui.Pump( 300 );
                Assert.Equal( new int[] { 0, 1, 3 }, Days( graph ) );
                Assert.Equal( Color.LightYellow.ToArgb(), Bar( graph, 0, true ).ToArgb() );
                // Day 2 after the start is yesterday, which has no reading.
                Assert.Equal( Color.LightGray.ToArgb(), Bar( graph, 2, true ).ToArgb() );
            } ) );
        }

        static int[] Days( Form graph )
        {
            // Hashtable keys come out in no set order, so they are sorted before the compare; the
            // cast to int[] needs every key to be an int.
            ArrayList days = new ArrayList( Ui.Get<Hashtable>( graph, "visibleWeightHolder" ).Keys );
            days.Sort();
            return (int[])days.ToArray( typeof( int ) );
        }

        // Moves the mouse over the bar in the given place from the left, and returns what the
        // photo panel then shows.
        static Bitmap Hover( Form graph, int place )
        {
            Panel panel = Ui.Get<Panel>( graph, "panelGraph" );
            int dx = panel.Width / 7;
            // Place counts from the left, and x is the middle of that column as in Bar. With the
            // start day at the right, place 4 is day 7 - 4 - 1 = 2 and place 3 is day 3.
            Ui.Call( panel, "OnMouseMove", new MouseEventArgs( MouseButtons.None, 0, place * dx + dx / 2, 100, 0 ) );
            Ui.Pump( 300 );
            return Ui.Screen( Ui.Get<Panel>( graph, "panelPhoto" ) );
        }

        [Fact]
        public void HoverShowsTheDayAndItsPhotos()
        {
            Ui.Run( () => WithGraph( ( home, graph ) =>
            {
                // Place 4 is two days back, the day with the red and blue photos.
                using( Bitmap photos = Hover( graph, 4 ) )
                {
                    int x = photos.Width / 2;
                    // Samples the middle of the first and second thumbnails, taken as 50 pixels
                    // high below 5-pixel gaps; either order of red and blue passes.
                    Color first = photos.GetPixel( x, 5 + 25 ), second = photos.GetPixel( x, 5 + 50 + 5 + 25 );
                    Assert.True( first.R > 200 && second.B > 200 || first.B > 200 && second.R > 200, first + " " + second );
                }
                DateTime day = TODAY.AddDays( -2 );
                Assert.Equal( string.Format( "{0}年{1}月{2}日", day.Year, day.Month, day.Day ), Ui.Get<Label>( graph, "labelCurrentDay" ).Text );
                // Both thumbnails are expected as .jpg, including the one made from blue.png.
                Assert.True( File.Exists( Path.Combine( home.Dir, "photo", "thumbnail", "red.jpg" ) ) );
                Assert.True( File.Exists( Path.Combine( home.Dir, "photo", "thumbnail", "blue.jpg" ) ) );
            } ) );
        }

        [Fact]
        public void OpenedAgainPhotosTakeTheirOwnThumbnails()
        {
            // The second opening finds each thumbnail by its file name, also for a name that
            // reads as a pattern.
            Ui.Run( () => WithGraph( ( home, graph ) =>
            {
                // Place 3 is three days back, whose only photo is the lime one. A green first
                // thumbnail on the second opening therefore shows that the thumbnail was found by
                // its own file name.
                using( Bitmap photos = Hover( graph, 3 ) )
                {
                    Color first = photos.GetPixel( photos.Width / 2, 5 + 25 );
                    Assert.True( first.G > 200 && first.R < 100 && first.B < 100, first.ToString() );
                }
            }, 2 ) );
        }

        [Fact]
        public void ExportWritesShownReadingsInShiftJis()
        {
            Ui.Run( () => WithGraph( ( home, graph ) =>
            {
                string file = Path.Combine( home.Work, "export.csv" );
                Ui.OnDialog( () => Ui.Get<Button>( graph, "buttonExport" ).PerformClick(), dialog => Ui.ChooseFiles( dialog, file ) );

                // Only the three readings in range are exported, newest first. The file is read as
                // code page 932, Shift_JIS, so the 体重 header must decode in that encoding.
                Assert.Equal( ",体重\n" + TODAY.ToShortDateString() + ",60\n" + TODAY.AddDays( -2 ).ToShortDateString() + ",62\n"
                    + TODAY.AddDays( -3 ).ToShortDateString() + ",63\n", File.ReadAllText( file, Encoding.GetEncoding( 932 ) ) );
            } ) );
        }
    }
}
