/*
 * Tests that Setting writes key/value pairs to a file and reads them back. Each test builds a
 * Setting on a temporary file and checks what Load, Get, GetArray and the key and value listings
 * report, including malformed lines, a missing file and a missing key.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Evviza.Util;
using Xunit;

namespace PhidgetHealth.Tests
{
    public class SettingTests : IDisposable
    {
        /// <summary>
        /// GetTempFileName creates an empty file, and xUnit makes a new instance for each test, so
        /// every test gets its own file, which Dispose deletes.
        /// </summary>
        readonly string file = Path.GetTempFileName();

        public void Dispose()
        {
            File.Delete( file );
        }

        [Fact]
        public void SavedSettingsLoadBackIntoANewSetting()
        {
            Setting setting = new Setting( file );
            setting.Set( "ip", "127.0.0.1" );
            ListBox list = new ListBox();
            list.Items.AddRange( new object[] { "taro", "hanako", "jiro" } );
            setting.SetListBoxItems( "users", list.Items );
            Assert.True( setting.Save() );

            Setting loaded = new Setting( file );
            Assert.True( loaded.Load() );
            string ip = "";
            Assert.True( loaded.Get( "ip", ref ip ) );
            Assert.Equal( "127.0.0.1", ip );
            string[] users = null;
            Assert.True( loaded.GetArray( "users", ref users ) );
            Assert.Equal( new string[] { "taro", "hanako", "jiro" }, users );
            // Keys are sorted before comparing, so the test does not depend on the order Setting
            // returns them in.
            Assert.Equal( new string[] { "ip", "users" }, loaded.GetAllKeys().Cast<string>().OrderBy( k => k ) );
            // The list items are held as one comma-joined value.
            Assert.Contains( "taro,hanako,jiro", loaded.GetAllValues().Cast<string>() );
        }

        [Fact]
        public void LineWithoutExactlyOneTabIsSkipped()
        {
            // "notab" has no tab and "three\tparts\there" has two, so only "good" should survive.
            File.WriteAllText( file, "good\tvalue\nnotab\nthree\tparts\there\n" );
            Setting setting = new Setting( file );
            Assert.True( setting.Load() );
            Assert.Equal( new string[] { "good" }, setting.GetAllKeys().Cast<string>() );
        }

        [Fact]
        public void MissingFileKeepsWhatIsHeld()
        {
            // Removes the temporary file so that Load finds nothing to read.
            File.Delete( file );
            Setting setting = new Setting( file );
            setting.Set( "port", "4321" );
            Assert.False( setting.Load() );
            string port = "";
            Assert.True( setting.Get( "port", ref port ) );
            Assert.Equal( "4321", port );
        }

        [Fact]
        public void GetOnMissingKeyLeavesItsArgument()
        {
            Setting setting = new Setting( file );
            string data = "before";
            Assert.False( setting.Get( "missing", ref data ) );
            Assert.Equal( "before", data );
        }
    }
}
