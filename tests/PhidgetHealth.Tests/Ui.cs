using System;
using System.Collections;
using System.Drawing;
using System.IO;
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
        // in act closes the form and is thrown when open returns.
        public static void OnDialog( Action open, Action<Form> act )
        {
            ArrayList before = new ArrayList( Application.OpenForms );
            Exception error = null;
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += ( s, e ) =>
            {
                foreach( Form f in Application.OpenForms )
                    if( f.Modal && f.Visible && !before.Contains( f ) )
                    {
                        timer.Stop();
                        try { act( f ); }
                        catch( Exception x ) { error = x; f.Close(); }
                        return;
                    }
            };
            timer.Start();
            open();
            timer.Dispose();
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
        TcpListener listener;
        TcpClient server;

        public Home( string users = "", string settings = "" )
        {
            Clean();
            Directory.CreateDirectory( Path.Combine( Dir, "data" ) );
            if( users != "" )
                File.WriteAllText( Path.Combine( Dir, "users.txt" ), users );
            listener = new TcpListener( IPAddress.Loopback, 0 );
            listener.Start();
            Directory.CreateDirectory( Work );
            Environment.CurrentDirectory = Work;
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
            Clean();
            Directory.Delete( Work, true );
        }

        void Clean()
        {
            foreach( string path in new string[] { "users.txt", "data", "photo" } )
            {
                if( File.Exists( Path.Combine( Dir, path ) ) ) File.Delete( Path.Combine( Dir, path ) );
                if( Directory.Exists( Path.Combine( Dir, path ) ) ) Directory.Delete( Path.Combine( Dir, path ), true );
            }
        }
    }
}
