using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior( DisableTestParallelization = true )]

namespace PhidgetHealth.Tests
{
    // Runs Windows Forms code on one STA thread, reaches the forms' private members, and plays
    // the PhidgetServer on a listener of the test's own.
    static class Ui
    {
        public static void Run( Action body )
        {
            Exception error = null;
            Thread thread = new Thread( () =>
            {
                try { body(); }
                catch( Exception e ) { error = e; }
            } );
            thread.SetApartmentState( ApartmentState.STA );
            thread.Start();
            thread.Join();
            if( error != null )
                throw new Exception( error.Message, error );
        }

        // Starts the program's main window as Main does.
        public static MainForm Start()
        {
            MainForm form = new MainForm();
            form.Show();
            return form;
        }

        public static User UserOf( MainForm form, string id )
        {
            return (User)Get<Hashtable>( form, "userHolder" )[id];
        }

        // Pumps messages for the given time.
        public static void Pump( int ms )
        {
            DateTime end = DateTime.Now.AddMilliseconds( ms );
            WaitFor( () => DateTime.Now > end );
        }

        // Pumps messages until the condition holds, or fails after the timeout.
        public static void WaitFor( Func<bool> condition, int seconds = 10 )
        {
            DateTime end = DateTime.Now.AddSeconds( seconds );
            while( !condition() )
            {
                Assert.True( DateTime.Now < end, "timed out" );
                Application.DoEvents();
                Thread.Sleep( 20 );
            }
        }

        // Calls act on the modal form that open shows, e.g. a dialog or a message box; a failure
        // in act closes the form and is thrown when open returns. Fails when no form shows, or
        // when forms are still open after the given time, and closes them.
        public static void OnDialog( Action open, Action<Form> act, int seconds = 20 )
        {
            ArrayList before = new ArrayList( Application.OpenForms );
            Exception error = null;
            bool acted = false;
            DateTime end = DateTime.Now.AddSeconds( seconds );
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += ( s, e ) =>
            {
                foreach( Form f in Application.OpenForms )
                    if( f.Modal && f.Visible && !before.Contains( f ) )
                    {
                        timer.Stop();
                        acted = true;
                        try { act( f ); }
                        catch( Exception x ) { error = error ?? x; f.Close(); }
                        return;
                    }
            };
            // Mono fires no timer again while its Tick runs, so a second one closes what act leaves open.
            System.Windows.Forms.Timer watch = new System.Windows.Forms.Timer { Interval = 100 };
            watch.Tick += ( s, e ) =>
            {
                if( DateTime.Now < end ) return;
                error = error ?? new Exception( "timed out" );
                ArrayList opened = new ArrayList();
                foreach( Form f in Application.OpenForms )
                    if( !before.Contains( f ) )
                        opened.Insert( 0, f );
                foreach( Form f in opened )
                    f.Close();
            };
            timer.Start();
            watch.Start();
            open();
            timer.Dispose();
            watch.Dispose();
            if( error == null && !acted )
                error = new Exception( "no form showed" );
            if( error != null )
                throw new Exception( error.Message, error );
        }

        // The text of a message box under Mono.
        public static string MessageText( Form box )
        {
            return (string)box.GetType().GetField( "msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic ).GetValue( box );
        }

        public static T Get<T>( object o, string name )
        {
            return (T)o.GetType().GetField( name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public ).GetValue( o );
        }

        public static object Call( object o, string name, params object[] args )
        {
            return o.GetType().GetMethod( name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public ).Invoke( o, args );
        }

        public static void Key( Control c, Keys key )
        {
            Call( c, "OnKeyDown", new KeyEventArgs( key ) );
        }

        // Types the paths into a Mono file dialog's name box and presses Open or Save.
        public static void ChooseFiles( Form dialog, string names )
        {
            foreach( Control c in dialog.Controls )
                if( c.GetType() == typeof( ComboBox ) && ( (ComboBox)c ).DropDownStyle == ComboBoxStyle.DropDown )
                    c.Text = names;
            ( (Button)dialog.AcceptButton ).PerformClick();
        }

        // What the control shows on the screen.
        public static Bitmap Screen( Control c )
        {
            Bitmap bitmap = new Bitmap( c.Width, c.Height );
            using( Graphics g = Graphics.FromImage( bitmap ) )
                g.CopyFromScreen( c.PointToScreen( Point.Empty ), Point.Empty, c.Size );
            return bitmap;
        }
    }

    // A folder next to the test's exe as MainForm finds it: users.txt, data/ and photo/, with
    // setting.txt in a fresh working folder.
    class Home : IDisposable
    {
        public readonly string Dir = Application.StartupPath;
        public readonly string Work = Path.Combine( Path.GetTempPath(), "ph-" + Guid.NewGuid().ToString( "N" ) );
        // Mono's file dialogs keep their settings and recent files in the home folder.
        static readonly string USER = Environment.GetFolderPath( Environment.SpecialFolder.UserProfile );
        readonly string[] newInUser = new string[] { ".mono", ".recently-used" }
            .Where( p => !File.Exists( Path.Combine( USER, p ) ) && !Directory.Exists( Path.Combine( USER, p ) ) ).ToArray();
        TcpListener listener;
        TcpClient server;

        public Home( string users = "", string settings = "" )
        {
            Clean( Dir, "users.txt", "data", "photo" );
            Directory.CreateDirectory( Path.Combine( Dir, "data" ) );
            if( users != "" )
                File.WriteAllText( Path.Combine( Dir, "users.txt" ), users );
            listener = new TcpListener( IPAddress.Loopback, 0 );
            listener.Start();
            Directory.CreateDirectory( Work );
            Environment.CurrentDirectory = Work;
            // Mono's file dialogs start in the Desktop folder and refuse to save while it is missing.
            Environment.SetEnvironmentVariable( "XDG_DESKTOP_DIR", Path.GetTempPath() );
            File.WriteAllText( "setting.txt", "textBoxIp\t127.0.0.1\nnumericUpDownPort\t" + Port + "\nnumericUpDownWeightConfirmTime\t1\n" + settings );
        }

        public int Port { get { return ( (IPEndPoint)listener.LocalEndpoint ).Port; } }

        public void Data( string id, string lines )
        {
            File.WriteAllText( Path.Combine( Dir, "data", id + ".txt" ), lines );
        }

        public string Read( string path )
        {
            return File.ReadAllText( Path.Combine( Dir, path ) );
        }

        // Sends one line as the PhidgetServer does, accepting the program's connection first.
        public void Send( string line )
        {
            if( server == null )
                server = listener.AcceptTcpClient();
            byte[] bytes = Encoding.ASCII.GetBytes( line + "\r\n" );
            server.GetStream().Write( bytes, 0, bytes.Length );
        }

        public void Dispose()
        {
            if( server != null ) server.Close();
            listener.Stop();
            Environment.CurrentDirectory = Path.GetTempPath();
            Clean( Dir, "users.txt", "data", "photo" );
            Clean( USER, newInUser );
            Directory.Delete( Work, true );
        }

        static void Clean( string dir, params string[] paths )
        {
            foreach( string path in paths )
            {
                if( File.Exists( Path.Combine( dir, path ) ) ) File.Delete( Path.Combine( dir, path ) );
                if( Directory.Exists( Path.Combine( dir, path ) ) ) Directory.Delete( Path.Combine( dir, path ), true );
            }
        }
    }
}
