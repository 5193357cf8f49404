// Stand-in for the PhidgetServer with its RFID reader and scale, which can't be had here.
// It listens on 127.0.0.1 at the port given as its argument (default 4321), accepts
// PhidgetHealth's connections and sends the latest one each line typed on standard input,
// ended by CR LF, e.g. "In,RFID,1234" (0 = no card) or "In,Weight,60.5".
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace PhidgetServer
{
    class Program
    {
        static TcpClient client = null;

        static void Main( string[] args )
        {
            int port = ( args.Length > 0 ) ? Int32.Parse( args[0] ) : 4321;
            TcpListener listener = new TcpListener( IPAddress.Loopback, port );
            listener.Start();
            Console.WriteLine( "Listening on 127.0.0.1:{0}", port );

            // 接続 after 切断 comes as a new connection, which replaces the old one.
            Thread acceptor = new Thread( () =>
            {
                while( true )
                {
                    client = listener.AcceptTcpClient();
                    Console.WriteLine( "Connected: {0}", client.Client.RemoteEndPoint );
                }
            } );
            acceptor.IsBackground = true;
            acceptor.Start();

            string line;
            while( ( line = Console.ReadLine() ) != null )
            {
                if( client == null )
                {
                    Console.WriteLine( "Not connected" );
                    continue;
                }
                try
                {
                    byte[] bytes = Encoding.ASCII.GetBytes( line + "\r\n" );
                    client.GetStream().Write( bytes, 0, bytes.Length );
                }
                catch( Exception e )
                {
                    Console.WriteLine( e.Message );
                }
            }
            listener.Stop();
        }
    }
}
