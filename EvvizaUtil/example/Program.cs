/*
 * Round-trips settings through one file: values and a list box's items are set on one Setting and
 * saved, then a second Setting on the same path loads them, and the program prints one value, the
 * list as an array, and every key and value it read back.
 */
using System;
using System.Windows.Forms;
using Evviza.Util;

namespace Evviza.Util.Example
{
    // Saves a few settings and a list box's items to example.txt, loads them into a new
    // Setting and prints what it read back.
    class Program
    {
        static void Main()
        {
            Setting setting = new Setting( "example.txt" );
            setting.Set( "textBoxIp", "127.0.0.1" );
            setting.Set( "numericUpDownPort", "4321" );

            ListBox listBox = new ListBox();
            listBox.Items.AddRange( new object[] { "taro", "hanako", "jiro" } );
            setting.SetListBoxItems( "listBoxUsers", listBox.Items );
            setting.Save();

            Setting loaded = new Setting( "example.txt" );
            loaded.Load();

            // Get writes its result through a ref argument, and C# requires a ref argument to be
            // assigned before the call, so ip starts as an empty string.
            string ip = "";
            loaded.Get( "textBoxIp", ref ip );
            Console.WriteLine( "textBoxIp = {0}", ip );

            string[] users = null;
            loaded.GetArray( "listBoxUsers", ref users );
            Console.WriteLine( "listBoxUsers = [{0}]", String.Join( "] [", users ) );

            Console.WriteLine( "keys: {0}", String.Join( ", ", new System.Collections.ArrayList( loaded.GetAllKeys() ).ToArray() ) );
            Console.WriteLine( "values: {0}", String.Join( ", ", new System.Collections.ArrayList( loaded.GetAllValues() ).ToArray() ) );
        }
    }
}
