/*
 * Runs the main window of a scale program that reads a TCP text feed. A background thread reads
 * one line at a time from the server and hands each line to the UI thread. There, Parse handles
 * "In,RFID,id" lines by selecting the current card ID, and "In,Weight,value" lines by showing the
 * offset-adjusted weight. A weight line also starts or restarts a timer thread. If the weight
 * stays within the allowed error for the whole wait, the weight is recorded for the user chosen in
 * the combo box and that user's data file is rewritten. Users are kept in userHolder, keyed by ID.
 * They are loaded at construction from a tab-separated users file and per-user data files, and
 * written back in Dispose together with the settings. The disposing flag is true during
 * construction and disposal so that SetCurrentId and the connect and disconnect paths skip their
 * UI updates at those times.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.IO;

namespace PhidgetHealth
{
	//========================================================================
	// MainForm
	//
	//========================================================================
	public class MainForm:Form
	{
		#region Constant

		// Textboxの最大文字数
		private const int TEXTBOX_CNT_MAX = 10000;

		// 受信スレッドの待ち時間
		private const int RX_THREAD_INTERVAL = 100;

		// 受信待ち時間
		private const int TIMEOUT_SERVER_RX = 1000;

		// 送信待ち時間
		private const int TIMEOUT_SERVER_TX = 1000;

		// ユーザファイル
		private const string USER_FILE = "users.txt";

		// 設定ファイル
		private const string SETTING_FILE = "setting.txt";

        // デリミタ
        private const string DELIMITER = "\t";

		#endregion

        #region 作成時に有効な変数

		private System.ComponentModel.IContainer   components;

        // タブ
        private System.Windows.Forms.TextBox       textBoxId;
        private System.Windows.Forms.Label         labelId;
        private System.Windows.Forms.Label         labelRegisteredId;
        private System.Windows.Forms.Button        buttonRegister;
        private System.Windows.Forms.TabControl tabControl;
        private System.Windows.Forms.TabPage tabPageId;
        private System.Windows.Forms.StatusBar statusBar;
        private System.Windows.Forms.ListView listViewId;
        private System.Windows.Forms.ColumnHeader columnHeaderId;
        private System.Windows.Forms.ColumnHeader columnHeaderName;
        private System.Windows.Forms.TextBox textBoxMessage;
        private System.Windows.Forms.CheckBox checkBoxMessage;
        private System.Windows.Forms.TabPage tabPageDebug;
        private System.Windows.Forms.GroupBox groupBoxNet;
        private System.Windows.Forms.NumericUpDown numericUpDownPort;
        private System.Windows.Forms.Label labelPort;
        private System.Windows.Forms.Label labelIp;
        private System.Windows.Forms.TextBox textBoxIp;
        private System.Windows.Forms.Button buttonConnect;
        private System.Windows.Forms.Button buttonDisconnect;
        private System.Windows.Forms.TabPage tabPageWeight;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ComboBox comboBoxUser;
        private System.Windows.Forms.NumericUpDown numericUpDownWeight;
        private System.Windows.Forms.TabPage tabPageSetting;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.GroupBox groupBox4;
        private System.Windows.Forms.NumericUpDown numericUpDownWeightConfirmTime;
        private System.Windows.Forms.NumericUpDown numericUpDownWeightConfirmError;
        private System.Windows.Forms.Button buttonHistoryGraph;
        private System.Windows.Forms.Button buttonHistoryList;
        private System.Windows.Forms.GroupBox groupBox5;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.NumericUpDown numericUpDownWeightReset;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.NumericUpDown numericUpDownOffset;
		#endregion

		#region プログラム内で使われる変数

		// 受信スレッド実行間隔 ms
		private int                 rxThreadInterval     = RX_THREAD_INTERVAL;

		// 受信スレッド
		private Thread              rxThread             = null;

		// タイマスレッド
        private Thread              timerThread = null;

        // Phidgetサーバーとのコネクション
        private TcpClient           phidgetClient        = null;

		// ユーザのあるつまみ
		private Hashtable			userHolder			 = new Hashtable();

		// 現在の体重
		private double				currentWeight		 = 0f;

		// 体重を登録した
		private bool				weightRegistered	 = false;

		// 体重の固定監視スレッドが動作したかどうか
		private bool				timerWeightWorking	 = false;

		// 体重の固定監視スレッドで、体重が変更されたかどうか
		private bool				timerWeightChanged = false;

        // 現在のカードID
        private string              currentId            = "0";

        // デバッグメッセージ表示
        private bool                messageEnabled       = true;

		// Dispose
		private bool				disposing            = false;
		#endregion

		//====================================================================
		// コンストラクタ
		//
		//====================================================================
		public MainForm()
		{
			// Control.Invoke needs a window handle, which does not exist yet, so SetCurrentId must
			// skip its Invoke while the constructor loads state.
			disposing = true;
			InitializeComponent();
			// Settings load first so that currentId holds the saved user ID before LoadUser uses
			// it to choose the combo box text.
			UpdateSetting( true );
			LoadUser();
            // Weights are loaded after the users because LoadWeight fills each User already in
            // userHolder.
            LoadWeightAll();
            // Picks the ID of the user whose name the combo box now shows, if any.
            UpdateCurrentId();
			disposing = false;
			// The window handle is made before connecting, so that lines received at once can be
			// handed to the UI thread.
			CreateHandle();
			// This connect runs with disposing false, so on success it selects the weight tab and
			// starts the receive thread.
			StartConnect();
		}


		//====================================================================
		// 破棄
		//
		// [引数]
		// bool disposing: マネージリソースの開放＜true解放, false解放しない＞
		//====================================================================
		protected override void Dispose( bool disposing )
		{
			// Dispose中に、値が変更されるので、リスナー系は動作しないように。
			this.disposing = true;

			// Users, weights and settings are saved on every Dispose call, before the connection
			// and threads are stopped.
			SaveUser();
            SaveWeightAll();
			UpdateSetting( false );
			// StopConnect sees disposing as true, so it stops the threads and closes the socket
			// without touching controls.
			StopConnect();

			if( disposing )
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		//====================================================================
        // カードが一致しているか確認する
        //
		// [引数]
		// id: ユーザID
        //
		// [戻り値]
        // true = 一致した
		//====================================================================
		private bool CheckMatchId( string id )
		{
			// "0" stands for no card. It resets the ID and the list colours only when a card was
			// present, so repeated "0" lines do nothing.
			if( id == "0" )
			{
                if ( currentId != "0" )
                {
                    // 現在のIDが0以外の場合のみ
                    SetCurrentId( "0" );
                    SetListViewColor( "0" );
                    buttonRegister.Enabled = false;
                }
				// The result is true only for a known ID; callers can ignore it.
				return false;
			}
			else if( userHolder.ContainsKey( id ) )
			{
				// 登録済みIDの場合
                SetCurrentId( id );
				// Marks the known ID's row red; registering is disabled because the ID already has
				// a user.
				SetListViewColor( id );
                buttonRegister.Enabled = false;
				return true;
			}

			// 未登録IDの場合
            SetCurrentId( id );
			// An unknown ID is still made current, and the register button is enabled so it can be
			// added.
			SetListViewColor( id );
            buttonRegister.Enabled = true;
			return false;
        }

        //====================================================================
        // カードIDを変更する
        //
        // [引数]
        // id: カードID
        //
        // [戻り値]
        // なし
        //====================================================================
        public void SetCurrentId( string id )
        {
            // The text box is updated through Invoke, so it is changed on the UI thread from
            // wherever this is called.
            currentId = id;
            if( !disposing )
                textBoxId.Invoke( new EventHandler( TextBoxIdUpdate ) );
        }

        //====================================================================
        // IdのTextBoxの内容を確認する
        //
        // [引数]
        // なし
        //
        // [戻り値]
        // なし
        //====================================================================
        private void CheckTextBoxId()
        {
            // The button is disabled first, so it stays off for empty text or when SetCurrentId
            // fails.
            buttonRegister.Enabled = false;

            if( textBoxId.Text != "" )
            {
                try
                {
                    // The typed text becomes currentId as it stands, with no format check.
                    SetCurrentId( textBoxId.Text );
                }
                catch( Exception e )
                {
                    PrintStatus( e.Message );
                    return;
                }

                // Registering is offered only for an ID with no User entry.
                if( !userHolder.Contains( textBoxId.Text ) )
                    buttonRegister.Enabled = true;
            }
        }

        //====================================================================
        // 名前からIdを取得する
        //====================================================================
        private string GetIdByName( string name )
        {
            // Returns the ID of the first user found with that name, or null if none has it.
            // Hashtable order is not defined, so with duplicate names either ID may be returned.
            string id = null;
            foreach( User user in userHolder.Values )
            {
                if( user.name == name )
                {
                    id = user.id;
                    break;
                }
            }
            return id;
        }

        //====================================================================
        // Idを更新する
        //
        // [引数]
        // なし
        //
        // [戻り値]
        // なし
        //====================================================================
        private void UpdateCurrentId()
        {
            // The combo box holds names, not IDs, so the name is mapped back to an ID.
            string id = GetIdByName( comboBoxUser.Text );

            // An unmatched name, such as empty text, leaves currentId unchanged.
            if( id != null )
            {
                SetCurrentId( id );
            }
        }

        //====================================================================
        // ICの管理サーバに接続を行う
        //
		// [引数]
		// ip: IPアドレス
		// port: ポート
        //
		// [戻り値]
        // 接続の結果，成功ならば true を返す
        // 失敗した場合はメッセージを出力して，false を返す
		//====================================================================
		public bool Connect( IPAddress ip, int port )
		{
			//--------------------------------
			// ICコネクション接続
			//--------------------------------
			try
			{
                // On success, the client is kept in phidgetClient for RxWorker and StopConnect.
                IPEndPoint endPoint = new IPEndPoint( ip, port );
                phidgetClient = new TcpClient();
                phidgetClient.Connect( endPoint );
                // Both timeouts are 1000 ms. With a receive timeout set, a read that gets no data
                // in time throws IOException, which RxWorker catches and then reads again.
                phidgetClient.ReceiveTimeout = TIMEOUT_SERVER_RX;
                phidgetClient.SendTimeout = TIMEOUT_SERVER_TX;
			}
			catch( Exception e )
			{
				// On failure the new, unconnected client is closed and StartConnect returns early.
				phidgetClient.Close();
				PrintError( e.Message );
				return false;
			}

			// A true result means the socket is connected, and the caller may start the receive
			// thread.
			return true;
		}

		//====================================================================
		// 受信スレッドを開始する（二重起動防止）
		//
		//====================================================================
		private void StartThread()
		{
			// A non-null rxThread means a receiver already exists, so a second connect does not
			// start another.
			if( rxThread == null )
			{
                // RxWorker reads from phidgetClient, so the client must be connected before this
                // runs.
                rxThread = new Thread( new ThreadStart( RxWorker ) );
				rxThread.Start();
			}
		}

		//====================================================================
		// スレッドを停止する
		//
		//====================================================================
		private void StopThread()
		{
			// 受信スレッド
			if( rxThread != null )
			{
				// The receive thread is aborted and then joined, so it has left the stream before
				// StopConnect closes the socket.
				rxThread.Abort();
				rxThread.Join();
				rxThread = null;
			}

            // The timer thread is aborted without a join. Its finally block clears timerThread and
            // timerWeightWorking only if no newer thread has replaced it.
            if( timerThread != null )
            {
                timerThread.Abort();
                timerThread = null;
            }
		}

        //====================================================================
        // 受信処理
        //
        // [引数]
        // なし
        //
        // [戻り値]
        // なし
        //====================================================================
        private void RxWorker()
        {
            // The stream is read as ASCII text, one line per message.
            StreamReader reader = new StreamReader( phidgetClient.GetStream(), System.Text.Encoding.ASCII );

			// The outer try separates an abort, which is quiet, from any other exception, which is
			// logged and ends the loop.
			try
			{
				// Between reads the thread sleeps rxThreadInterval ms (100), so at most about ten
				// lines a second are handled.
				while( true )
				{
					// スリープだと受信される．
                    Thread.Sleep( rxThreadInterval );

					try
					{
						// When the server closes the stream, ReadLine returns null. Handling a
						// null line throws, so the outer catch ends the thread.
						string line = reader.ReadLine();

						// The line changes controls, so it is handled on the UI thread; an exception
						// there comes back here.
						Invoke( (MethodInvoker)delegate
						{
							// デバッグに表示
							PrintDebug( line );

							// 受信データ解析
							Parse( line );
						} );
					}
					catch( IOException )
					{
					}
				}
			}
			catch( ThreadAbortException )
			{
				// キャンセルされた√
			}
            catch( Exception e )
            {
                // Any other exception, such as a parse error, ends the thread for good; rxThread
                // stays non-null, so StartThread will not restart it. Invoke may hand a parse
                // error back wrapped, so the innermost exception is logged.
                PrintError( e.GetBaseException().ToString() );
            }
        }

        //====================================================================
        // 各キャラクタごとの処理（パース）
        //====================================================================
        private bool Parse( string line )
        {
            // Returns true for a recognised RFID or Weight line; any other line is ignored and
            // returns false.
            bool ret = false;
			// Example: "In,Weight,61.2" splits into ["In","Weight","61.2"]. A line with fewer than
			// three fields throws here or below, and that ends the receive thread.
			string[] units = line.Split( ",".ToCharArray() );

			// Only lines whose first field is "In" are handled.
			if( units[0] == "In" )
			{
				if( units[1] == "RFID" )
				{
					// The third field is used as the card ID exactly as received.
					string id = units[2];
					CheckMatchId( id );
					ret = true;
				}
				else if( units[1] == "Weight" )
				{
                    // Double.Parse uses the current culture. The offset is added to every reading,
                    // so 61.2 with an offset of -0.5 becomes 60.7.
                    double weight = Double.Parse( units[2] ) + (double)numericUpDownOffset.Value;
                    // Once a weight is registered the display freezes on it until the reading
                    // drops below the reset level. A weight outside the box's range shows at its
                    // nearest end.
                    if( !weightRegistered )
                        numericUpDownWeight.Value = Math.Max( numericUpDownWeight.Minimum, Math.Min( (decimal)weight, numericUpDownWeight.Maximum ) );

                    // With the default reset level of 1 kg, a reading of 0.4 clears the display
                    // and any registration, so the next person starts fresh.
                    if( weight < (double)numericUpDownWeightReset.Value )
                    {
                        // きっちり０にする
                        // ほんのちょっと乗っただけで、計測を開始しないように。
                        ClearWeight();
                    }
                    else
                    {
                        // 体重確定の処理
                        if( !weightRegistered )
                        {
                            // Only while no weight is registered is a stable value being waited
                            // for; a new timer starts at the first reading above the reset level.
                            if( !timerWeightWorking )
                            {
                                // タイマスレッド未起動の場合
                                StartTimer( weight );
                            }
                            else
                            {
                                // Later readings only compare against the stored baseline.
                                UpdateTimer( weight );
                            }
                        }
                    }
                    ret = true;
                }
            }
            return ret;
		}

		//====================================================================
		// 体重を確定するスレッドを起動する
		//
		//====================================================================
		private void StartTimer( double weight )
		{
			// The changed flag is cleared and working is set before any thread starts, so the
			// worker sees a clean state on its first wake.
			timerWeightChanged = false;
			timerWeightWorking = true;
			// This reading becomes the baseline that UpdateTimer compares against and SetWeight
			// records.
			currentWeight = weight;

			// A thread that is still running is reused, and it then records the new baseline when
			// it wakes.
			if( timerThread == null )
			{
				timerThread = new Thread( new ThreadStart( TimerWorker ) );
				timerThread.Start();
			}
		}

		//====================================================================
		// 体重を確定するスレッドを更新する
		//
		//====================================================================
        private void UpdateTimer( double weight )
        {
            // Example: with a baseline of 60.0 and an allowed error of 1.0, a reading of 60.8
            // (diff 0.8) keeps the wait, but 61.5 (diff 1.5) restarts it.
            double diff = Math.Abs( currentWeight - weight );
            if( diff > (double)numericUpDownWeightConfirmError.Value )
            {
                // 以前と一定の数値変わっていた場合
                timerWeightChanged = true;
                // The new reading becomes the baseline for the next wait.
                currentWeight = weight;

                // タイマーをリスタートする
                // スリープしていた場合
                if( timerThread != null )
                {
                    // The aborted worker's finally clears timerWeightWorking, so the next reading
                    // goes through StartTimer and begins a full new wait.
                    timerThread.Abort();
                    timerThread = null;
                }
            }
        }

        //====================================================================
        // 体重を確定するスレッド
        //
        //====================================================================
        private void TimerWorker()
        {
            // The loop ends when the weight is cleared or recorded. If the changed flag is still
            // set, it sleeps again.
            bool exit = false;

            try
            {
                while( !exit )
                {
                    // 体重の確定のための待機時間
                    Thread.Sleep( (int)numericUpDownWeightConfirmTime.Value * 1000 );

                    // The wait reads the control on each pass: the default of 3 gives 3000 ms, and
                    // a value of 0 loops with no delay.
                    if( !timerWeightWorking )
                    {
                        // 体重が0になったので、終了する
                        exit = true;
                    }
                    else if( !timerWeightChanged )
                    {
                        // 体重の変動がない場合
                        // SetWeight changes controls, so it runs on the UI thread.
                        Invoke( (MethodInvoker)delegate { SetWeight( currentWeight ); } );
                        // After a weight is recorded, the thread ends; weightRegistered then stops
                        // Parse from starting another timer until a reset.
                        exit = true;
                    }
                }
            }
            catch( ThreadAbortException )
            {
                // スレッドの強制終了
            }
            catch( Exception e )
            {
                // Any other error is logged, and the finally block still frees the timer slot.
                PrintError( e.Message );
            }
            finally
            {
                // Resetting here lets the next over-threshold reading start a fresh timer, unless
                // a newer timer thread has already started.
                if( timerThread == null || timerThread == Thread.CurrentThread )
                {
                    timerThread = null;
                    timerWeightWorking = false;
                }
			}
        }

        //====================================================================
        // 体重を設定する
        //
        // [引数]
        // weight: 体重
        //====================================================================
        private void SetWeight( double weight )
        {
            // 表示部への設定
            foreach( User user in userHolder.Values )
            {
                // The weight goes to the user whose name matches the combo box text, not to
                // currentId. If no name matches, nothing is stored, weightRegistered stays false,
                // and a later reading can start another wait.
                if( comboBoxUser.Text == user.name )
                {
                    // The colours mark the recorded state until ClearWeight restores the defaults.
                    tabPageWeight.BackColor = Color.LightYellow;
                    numericUpDownWeight.BackColor = Color.Gold;

                    // データ部への保存
                    DateTime datetime = DateTime.Now;
                    // Set also adds the date to the sorted weightDates.
                    user.Set( datetime, weight );
                    // Shows the time and weight that were just stored.
                    PrintStatus( "登録: {0}, {1}", datetime, weight );
                    // Setting this freezes the display and stops new timers until a reading falls
                    // below the reset level.
                    weightRegistered = true;

                    // The user's whole data file is rewritten at once, so a recorded weight is on
                    // disk before the program closes.
                    SaveWeight( user );
                    // Update repaints at once, so the colour change is visible without waiting for
                    // the message loop.
                    this.Update();
                    break;
                }
            }
        }

        //====================================================================
        // 体重を0にする
        //
        // [引数]
        // なし
        //
        // [戻り値]
        // なし
        //====================================================================
        private void ClearWeight()
        {
            // 表示部への設定
            numericUpDownWeight.Value = 0;
            // Restores the display colours that SetWeight changed.
            numericUpDownWeight.BackColor = Control.DefaultBackColor;
            tabPageWeight.BackColor = Control.DefaultBackColor;
            PrintStatus( "クリア:" );

            // A sleeping TimerWorker sees this flag as false when it wakes and exits without
            // recording.
            timerWeightWorking = false;
            weightRegistered = false;
            // Repaints immediately, as SetWeight does.
            this.Update();
        }

		#region InitializeComponent
		/// <summary>
		/// Designer layout and event wiring. The defaults set here (IP text, port, 3 s wait, 1 kg
		/// allowed error, 1 kg reset level, debug messages on) are kept only when UpdateSetting
		/// finds no saved value for them.
		/// </summary>
		private void InitializeComponent()
		{
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager( typeof( MainForm ) );
            this.textBoxId = new System.Windows.Forms.TextBox();
            this.labelId = new System.Windows.Forms.Label();
            this.labelRegisteredId = new System.Windows.Forms.Label();
            this.buttonRegister = new System.Windows.Forms.Button();
            this.tabControl = new System.Windows.Forms.TabControl();
            this.tabPageWeight = new System.Windows.Forms.TabPage();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.buttonHistoryGraph = new System.Windows.Forms.Button();
            this.buttonHistoryList = new System.Windows.Forms.Button();
            this.numericUpDownWeight = new System.Windows.Forms.NumericUpDown();
            this.comboBoxUser = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.tabPageId = new System.Windows.Forms.TabPage();
            this.listViewId = new System.Windows.Forms.ListView();
            this.columnHeaderId = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderName = new System.Windows.Forms.ColumnHeader();
            this.tabPageSetting = new System.Windows.Forms.TabPage();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label8 = new System.Windows.Forms.Label();
            this.numericUpDownOffset = new System.Windows.Forms.NumericUpDown();
            this.groupBox5 = new System.Windows.Forms.GroupBox();
            this.label9 = new System.Windows.Forms.Label();
            this.numericUpDownWeightReset = new System.Windows.Forms.NumericUpDown();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.label7 = new System.Windows.Forms.Label();
            this.numericUpDownWeightConfirmError = new System.Windows.Forms.NumericUpDown();
            this.label6 = new System.Windows.Forms.Label();
            this.numericUpDownWeightConfirmTime = new System.Windows.Forms.NumericUpDown();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.groupBoxNet = new System.Windows.Forms.GroupBox();
            this.numericUpDownPort = new System.Windows.Forms.NumericUpDown();
            this.labelPort = new System.Windows.Forms.Label();
            this.labelIp = new System.Windows.Forms.Label();
            this.textBoxIp = new System.Windows.Forms.TextBox();
            this.buttonDisconnect = new System.Windows.Forms.Button();
            this.buttonConnect = new System.Windows.Forms.Button();
            this.tabPageDebug = new System.Windows.Forms.TabPage();
            this.checkBoxMessage = new System.Windows.Forms.CheckBox();
            this.textBoxMessage = new System.Windows.Forms.TextBox();
            this.statusBar = new System.Windows.Forms.StatusBar();
            this.tabControl.SuspendLayout();
            this.tabPageWeight.SuspendLayout();
            this.groupBox4.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownWeight)).BeginInit();
            this.tabPageId.SuspendLayout();
            this.tabPageSetting.SuspendLayout();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownOffset)).BeginInit();
            this.groupBox5.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownWeightReset)).BeginInit();
            this.groupBox2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownWeightConfirmError)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownWeightConfirmTime)).BeginInit();
            this.groupBoxNet.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownPort)).BeginInit();
            this.tabPageDebug.SuspendLayout();
            this.SuspendLayout();
            // 
            // textBoxId
            // 
            this.textBoxId.Location = new System.Drawing.Point( 80, 16 );
            this.textBoxId.Name = "textBoxId";
            this.textBoxId.Size = new System.Drawing.Size( 120, 19 );
            this.textBoxId.TabIndex = 8;
            this.textBoxId.Text = "";
            this.textBoxId.KeyDown += new System.Windows.Forms.KeyEventHandler( this.textBoxId_KeyDown );
            this.textBoxId.Leave += new System.EventHandler( this.textBoxId_Leave );
            // 
            // labelId
            // 
            this.labelId.Location = new System.Drawing.Point( 8, 16 );
            this.labelId.Name = "labelId";
            this.labelId.Size = new System.Drawing.Size( 56, 16 );
            this.labelId.TabIndex = 9;
            this.labelId.Text = "ユーザID:";
            // 
            // labelRegisteredId
            // 
            this.labelRegisteredId.Location = new System.Drawing.Point( 8, 48 );
            this.labelRegisteredId.Name = "labelRegisteredId";
            this.labelRegisteredId.Size = new System.Drawing.Size( 48, 16 );
            this.labelRegisteredId.TabIndex = 11;
            this.labelRegisteredId.Text = "登録ID";
            // 
            // buttonRegister
            // 
            this.buttonRegister.Enabled = false;
            this.buttonRegister.Location = new System.Drawing.Point( 208, 16 );
            this.buttonRegister.Name = "buttonRegister";
            this.buttonRegister.Size = new System.Drawing.Size( 72, 23 );
            this.buttonRegister.TabIndex = 9;
            this.buttonRegister.Text = "IDを登録";
            this.buttonRegister.Click += new System.EventHandler( this.buttonRegister_Click );
            // 
            // tabControl
            // 
            this.tabControl.Controls.Add( this.tabPageWeight );
            this.tabControl.Controls.Add( this.tabPageId );
            this.tabControl.Controls.Add( this.tabPageSetting );
            this.tabControl.Controls.Add( this.tabPageDebug );
            this.tabControl.Location = new System.Drawing.Point( 0, 8 );
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new System.Drawing.Size( 296, 200 );
            this.tabControl.TabIndex = 8;
            // 
            // tabPageWeight
            // 
            this.tabPageWeight.Controls.Add( this.groupBox4 );
            this.tabPageWeight.Controls.Add( this.numericUpDownWeight );
            this.tabPageWeight.Controls.Add( this.comboBoxUser );
            this.tabPageWeight.Controls.Add( this.label3 );
            this.tabPageWeight.Controls.Add( this.label2 );
            this.tabPageWeight.Controls.Add( this.label1 );
            this.tabPageWeight.Location = new System.Drawing.Point( 4, 21 );
            this.tabPageWeight.Name = "tabPageWeight";
            this.tabPageWeight.Size = new System.Drawing.Size( 288, 175 );
            this.tabPageWeight.TabIndex = 3;
            this.tabPageWeight.Text = "体重計";
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add( this.buttonHistoryGraph );
            this.groupBox4.Controls.Add( this.buttonHistoryList );
            this.groupBox4.Location = new System.Drawing.Point( 64, 112 );
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Size = new System.Drawing.Size( 144, 48 );
            this.groupBox4.TabIndex = 8;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = "履歴";
            // 
            // buttonHistoryGraph
            // 
            this.buttonHistoryGraph.Location = new System.Drawing.Point( 80, 16 );
            this.buttonHistoryGraph.Name = "buttonHistoryGraph";
            this.buttonHistoryGraph.Size = new System.Drawing.Size( 56, 23 );
            this.buttonHistoryGraph.TabIndex = 7;
            this.buttonHistoryGraph.Text = "グラフ";
            this.buttonHistoryGraph.Click += new System.EventHandler( this.buttonHistoryGraph_Click );
            // 
            // buttonHistoryList
            // 
            this.buttonHistoryList.Location = new System.Drawing.Point( 8, 16 );
            this.buttonHistoryList.Name = "buttonHistoryList";
            this.buttonHistoryList.Size = new System.Drawing.Size( 56, 23 );
            this.buttonHistoryList.TabIndex = 9;
            this.buttonHistoryList.Text = "リスト";
            this.buttonHistoryList.Click += new System.EventHandler( this.buttonHistoryList_Click );
            // 
            // numericUpDownWeight
            // 
            this.numericUpDownWeight.DecimalPlaces = 1;
            this.numericUpDownWeight.Font = new System.Drawing.Font( "MS UI Gothic", 32F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 128 ) ) );
            this.numericUpDownWeight.Location = new System.Drawing.Point( 72, 48 );
            this.numericUpDownWeight.Maximum = new decimal(new int[] {
            136,
            0,
            0,
            0} );
            this.numericUpDownWeight.Minimum = new decimal(new int[] {
            5,
            0,
            0,
            -2147483648} );
            this.numericUpDownWeight.Name = "numericUpDownWeight";
            this.numericUpDownWeight.Size = new System.Drawing.Size( 136, 50 );
            this.numericUpDownWeight.TabIndex = 6;
            // 
            // comboBoxUser
            // 
            this.comboBoxUser.Location = new System.Drawing.Point( 72, 16 );
            this.comboBoxUser.Name = "comboBoxUser";
            this.comboBoxUser.Size = new System.Drawing.Size( 121, 20 );
            this.comboBoxUser.TabIndex = 5;
            this.comboBoxUser.SelectedIndexChanged += new System.EventHandler( this.comboBoxUser_SelectedIndexChanged );
            // 
            // label3
            // 
            this.label3.Font = new System.Drawing.Font( "MS UI Gothic", 24F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 128 ) ) );
            this.label3.Location = new System.Drawing.Point( 224, 64 );
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size( 48, 32 );
            this.label3.TabIndex = 4;
            this.label3.Text = "kg";
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point( 16, 48 );
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size( 40, 16 );
            this.label2.TabIndex = 2;
            this.label2.Text = "体重:";
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point( 16, 16 );
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size( 40, 16 );
            this.label1.TabIndex = 0;
            this.label1.Text = "ユーザ:";
            // 
            // tabPageId
            // 
            this.tabPageId.Controls.Add( this.listViewId );
            this.tabPageId.Controls.Add( this.textBoxId );
            this.tabPageId.Controls.Add( this.labelId );
            this.tabPageId.Controls.Add( this.buttonRegister );
            this.tabPageId.Controls.Add( this.labelRegisteredId );
            this.tabPageId.Location = new System.Drawing.Point( 4, 21 );
            this.tabPageId.Name = "tabPageId";
            this.tabPageId.Size = new System.Drawing.Size( 288, 175 );
            this.tabPageId.TabIndex = 1;
            this.tabPageId.Text = "ID管理";
            // 
            // listViewId
            // 
            this.listViewId.Columns.AddRange( new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderId,
            this.columnHeaderName} );
            this.listViewId.GridLines = true;
            this.listViewId.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.listViewId.Location = new System.Drawing.Point( 8, 72 );
            this.listViewId.MultiSelect = false;
            this.listViewId.Name = "listViewId";
            this.listViewId.Size = new System.Drawing.Size( 288, 96 );
            this.listViewId.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.listViewId.TabIndex = 16;
            this.listViewId.View = System.Windows.Forms.View.Details;
            this.listViewId.KeyDown += new System.Windows.Forms.KeyEventHandler( this.listViewId_KeyDown );
            this.listViewId.DoubleClick += new System.EventHandler( this.listViewId_DoubleClick );
            // 
            // columnHeaderId
            // 
            this.columnHeaderId.Text = "ID";
            this.columnHeaderId.Width = 120;
            // 
            // columnHeaderName
            // 
            this.columnHeaderName.Text = "Name";
            this.columnHeaderName.Width = 140;
            // 
            // tabPageSetting
            // 
            this.tabPageSetting.Controls.Add( this.groupBox1 );
            this.tabPageSetting.Controls.Add( this.groupBox5 );
            this.tabPageSetting.Controls.Add( this.groupBox2 );
            this.tabPageSetting.Controls.Add( this.groupBoxNet );
            this.tabPageSetting.Location = new System.Drawing.Point( 4, 21 );
            this.tabPageSetting.Name = "tabPageSetting";
            this.tabPageSetting.Size = new System.Drawing.Size( 288, 175 );
            this.tabPageSetting.TabIndex = 4;
            this.tabPageSetting.Text = "設定";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add( this.label8 );
            this.groupBox1.Controls.Add( this.numericUpDownOffset );
            this.groupBox1.Location = new System.Drawing.Point( 144, 128 );
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size( 136, 40 );
            this.groupBox1.TabIndex = 20;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "オフセット";
            // 
            // label8
            // 
            this.label8.Location = new System.Drawing.Point( 80, 16 );
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size( 48, 16 );
            this.label8.TabIndex = 6;
            this.label8.Text = "kg";
            // 
            // numericUpDownOffset
            // 
            this.numericUpDownOffset.DecimalPlaces = 1;
            this.numericUpDownOffset.Location = new System.Drawing.Point( 32, 16 );
            this.numericUpDownOffset.Minimum = new decimal(new int[] {
            100,
            0,
            0,
            -2147483648} );
            this.numericUpDownOffset.Name = "numericUpDownOffset";
            this.numericUpDownOffset.Size = new System.Drawing.Size( 48, 19 );
            this.numericUpDownOffset.TabIndex = 5;
            // 
            // groupBox5
            // 
            this.groupBox5.Controls.Add( this.label9 );
            this.groupBox5.Controls.Add( this.numericUpDownWeightReset );
            this.groupBox5.Location = new System.Drawing.Point( 144, 88 );
            this.groupBox5.Name = "groupBox5";
            this.groupBox5.Size = new System.Drawing.Size( 136, 40 );
            this.groupBox5.TabIndex = 8;
            this.groupBox5.TabStop = false;
            this.groupBox5.Text = "体重リセット";
            // 
            // label9
            // 
            this.label9.Location = new System.Drawing.Point( 80, 16 );
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size( 48, 16 );
            this.label9.TabIndex = 6;
            this.label9.Text = "kg以下";
            // 
            // numericUpDownWeightReset
            // 
            this.numericUpDownWeightReset.DecimalPlaces = 1;
            this.numericUpDownWeightReset.Location = new System.Drawing.Point( 32, 16 );
            this.numericUpDownWeightReset.Name = "numericUpDownWeightReset";
            this.numericUpDownWeightReset.Size = new System.Drawing.Size( 48, 19 );
            this.numericUpDownWeightReset.TabIndex = 5;
            this.numericUpDownWeightReset.Value = new decimal(new int[] {
            1,
            0,
            0,
            0} );
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add( this.label7 );
            this.groupBox2.Controls.Add( this.numericUpDownWeightConfirmError );
            this.groupBox2.Controls.Add( this.label6 );
            this.groupBox2.Controls.Add( this.numericUpDownWeightConfirmTime );
            this.groupBox2.Controls.Add( this.label4 );
            this.groupBox2.Controls.Add( this.label5 );
            this.groupBox2.Location = new System.Drawing.Point( 8, 88 );
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size( 136, 80 );
            this.groupBox2.TabIndex = 6;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "体重確定";
            // 
            // label7
            // 
            this.label7.Location = new System.Drawing.Point( 8, 56 );
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size( 56, 16 );
            this.label7.TabIndex = 3;
            this.label7.Text = "許容誤差:";
            // 
            // numericUpDownWeightConfirmError
            // 
            this.numericUpDownWeightConfirmError.DecimalPlaces = 1;
            this.numericUpDownWeightConfirmError.Location = new System.Drawing.Point( 64, 56 );
            this.numericUpDownWeightConfirmError.Name = "numericUpDownWeightConfirmError";
            this.numericUpDownWeightConfirmError.Size = new System.Drawing.Size( 48, 19 );
            this.numericUpDownWeightConfirmError.TabIndex = 4;
            this.numericUpDownWeightConfirmError.Value = new decimal(new int[] {
            1,
            0,
            0,
            0} );
            // 
            // label6
            // 
            this.label6.Location = new System.Drawing.Point( 112, 56 );
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size( 16, 16 );
            this.label6.TabIndex = 5;
            this.label6.Text = "kg";
            // 
            // numericUpDownWeightConfirmTime
            // 
            this.numericUpDownWeightConfirmTime.Location = new System.Drawing.Point( 64, 24 );
            this.numericUpDownWeightConfirmTime.Name = "numericUpDownWeightConfirmTime";
            this.numericUpDownWeightConfirmTime.Size = new System.Drawing.Size( 48, 19 );
            this.numericUpDownWeightConfirmTime.TabIndex = 1;
            this.numericUpDownWeightConfirmTime.Value = new decimal(new int[] {
            3,
            0,
            0,
            0} );
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point( 8, 24 );
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size( 56, 16 );
            this.label4.TabIndex = 0;
            this.label4.Text = "待機時間:";
            // 
            // label5
            // 
            this.label5.Location = new System.Drawing.Point( 112, 24 );
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size( 16, 16 );
            this.label5.TabIndex = 2;
            this.label5.Text = "秒";
            // 
            // groupBoxNet
            // 
            this.groupBoxNet.Controls.Add( this.numericUpDownPort );
            this.groupBoxNet.Controls.Add( this.labelPort );
            this.groupBoxNet.Controls.Add( this.labelIp );
            this.groupBoxNet.Controls.Add( this.textBoxIp );
            this.groupBoxNet.Controls.Add( this.buttonDisconnect );
            this.groupBoxNet.Controls.Add( this.buttonConnect );
            this.groupBoxNet.Location = new System.Drawing.Point( 8, 0 );
            this.groupBoxNet.Name = "groupBoxNet";
            this.groupBoxNet.Size = new System.Drawing.Size( 272, 80 );
            this.groupBoxNet.TabIndex = 19;
            this.groupBoxNet.TabStop = false;
            this.groupBoxNet.Text = "PhidgetServer";
            // 
            // numericUpDownPort
            // 
            this.numericUpDownPort.Location = new System.Drawing.Point( 56, 56 );
            this.numericUpDownPort.Maximum = new decimal(new int[] {
            100000,
            0,
            0,
            0} );
            this.numericUpDownPort.Name = "numericUpDownPort";
            this.numericUpDownPort.Size = new System.Drawing.Size( 56, 19 );
            this.numericUpDownPort.TabIndex = 16;
            this.numericUpDownPort.Value = new decimal(new int[] {
            4321,
            0,
            0,
            0} );
            // 
            // labelPort
            // 
            this.labelPort.Location = new System.Drawing.Point( 8, 56 );
            this.labelPort.Name = "labelPort";
            this.labelPort.Size = new System.Drawing.Size( 40, 16 );
            this.labelPort.TabIndex = 15;
            this.labelPort.Text = "ポート:";
            // 
            // labelIp
            // 
            this.labelIp.Location = new System.Drawing.Point( 16, 24 );
            this.labelIp.Name = "labelIp";
            this.labelIp.Size = new System.Drawing.Size( 24, 16 );
            this.labelIp.TabIndex = 14;
            this.labelIp.Text = "IP:";
            // 
            // textBoxIp
            // 
            this.textBoxIp.Location = new System.Drawing.Point( 56, 24 );
            this.textBoxIp.Name = "textBoxIp";
            this.textBoxIp.Size = new System.Drawing.Size( 80, 19 );
            this.textBoxIp.TabIndex = 13;
            this.textBoxIp.Text = "127.0.0.1";
            // 
            // buttonDisconnect
            // 
            this.buttonDisconnect.Enabled = false;
            this.buttonDisconnect.Location = new System.Drawing.Point( 208, 24 );
            this.buttonDisconnect.Name = "buttonDisconnect";
            this.buttonDisconnect.Size = new System.Drawing.Size( 56, 23 );
            this.buttonDisconnect.TabIndex = 18;
            this.buttonDisconnect.Text = "切断";
            this.buttonDisconnect.Click += new System.EventHandler( this.buttonDisconnect_Click );
            // 
            // buttonConnect
            // 
            this.buttonConnect.Location = new System.Drawing.Point( 144, 24 );
            this.buttonConnect.Name = "buttonConnect";
            this.buttonConnect.Size = new System.Drawing.Size( 56, 23 );
            this.buttonConnect.TabIndex = 17;
            this.buttonConnect.Text = "接続";
            this.buttonConnect.Click += new System.EventHandler( this.buttonConnect_Click );
            // 
            // tabPageDebug
            // 
            this.tabPageDebug.Controls.Add( this.checkBoxMessage );
            this.tabPageDebug.Controls.Add( this.textBoxMessage );
            this.tabPageDebug.Location = new System.Drawing.Point( 4, 21 );
            this.tabPageDebug.Name = "tabPageDebug";
            this.tabPageDebug.Size = new System.Drawing.Size( 288, 175 );
            this.tabPageDebug.TabIndex = 2;
            this.tabPageDebug.Text = "デバッグ";
            // 
            // checkBoxMessage
            // 
            this.checkBoxMessage.Checked = true;
            this.checkBoxMessage.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxMessage.Location = new System.Drawing.Point( 16, 8 );
            this.checkBoxMessage.Name = "checkBoxMessage";
            this.checkBoxMessage.Size = new System.Drawing.Size( 168, 24 );
            this.checkBoxMessage.TabIndex = 3;
            this.checkBoxMessage.Text = "デバッグメッセージを表示する";
            this.checkBoxMessage.CheckedChanged += new System.EventHandler( this.checkBoxMessage_CheckedChanged );
            // 
            // textBoxMessage
            // 
            this.textBoxMessage.Location = new System.Drawing.Point( 8, 32 );
            this.textBoxMessage.Multiline = true;
            this.textBoxMessage.Name = "textBoxMessage";
            this.textBoxMessage.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBoxMessage.Size = new System.Drawing.Size( 280, 120 );
            this.textBoxMessage.TabIndex = 2;
            this.textBoxMessage.Text = "";
            // 
            // statusBar
            // 
            this.statusBar.Location = new System.Drawing.Point( 0, 210 );
            this.statusBar.Name = "statusBar";
            this.statusBar.Size = new System.Drawing.Size( 298, 22 );
            this.statusBar.SizingGrip = false;
            this.statusBar.TabIndex = 14;
            // 
            // MainForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size( 5, 12 );
            this.ClientSize = new System.Drawing.Size( 298, 232 );
            this.Controls.Add( this.statusBar );
            this.Controls.Add( this.tabControl );
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ( (System.Drawing.Icon)( resources.GetObject( "$this.Icon" ) ) );
            this.MaximizeBox = false;
            this.Name = "MainForm";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Text = "PhidgetHealth";
            this.tabControl.ResumeLayout( false );
            this.tabPageWeight.ResumeLayout( false );
            this.groupBox4.ResumeLayout( false );
            ( (System.ComponentModel.ISupportInitialize)( this.numericUpDownWeight ) ).EndInit();
            this.tabPageId.ResumeLayout( false );
            this.tabPageSetting.ResumeLayout( false );
            this.groupBox1.ResumeLayout( false );
            ( (System.ComponentModel.ISupportInitialize)( this.numericUpDownOffset ) ).EndInit();
            this.groupBox5.ResumeLayout( false );
            ( (System.ComponentModel.ISupportInitialize)( this.numericUpDownWeightReset ) ).EndInit();
            this.groupBox2.ResumeLayout( false );
            ( (System.ComponentModel.ISupportInitialize)( this.numericUpDownWeightConfirmError ) ).EndInit();
            ( (System.ComponentModel.ISupportInitialize)( this.numericUpDownWeightConfirmTime ) ).EndInit();
            this.groupBoxNet.ResumeLayout( false );
            ( (System.ComponentModel.ISupportInitialize)( this.numericUpDownPort ) ).EndInit();
            this.tabPageDebug.ResumeLayout( false );
            this.ResumeLayout( false );

		}
		#endregion

        #region デバッグ出力

        //====================================================================
        // ステータスバーに文字列を出力する
        //
        //====================================================================
        public void PrintStatus( string m, params object[] args )
        {
            // The text is a format string, so literal braces in it would need doubling.
            statusBar.Text = String.Format( m, args );
        }

        //====================================================================
        // テキストボックスに文字列を出力する
        //
        //====================================================================
        public void PrintMessage( string m, params object[] args )
        {
            // When the log passes 10000 characters it is cleared, then the new line is added. The
            // log never grows far past that size.
            if( textBoxMessage.TextLength > TEXTBOX_CNT_MAX )
                textBoxMessage.Clear();

			// New messages are put at the top, so the newest line is shown first.
			textBoxMessage.Text = String.Format( m, args ) + "\r\n" + textBoxMessage.Text;
        }

        //====================================================================
        // エラーを表示する
        //
        //====================================================================
        public void PrintError( string m, params object[] args )
        {
            // Adds the "Error: " prefix and always logs, whatever the debug checkbox says.
            PrintMessage( "Error: " + m, args );
        }

        //====================================================================
        // デバッグメッセージを表示する
        //
        //====================================================================
        public void PrintDebug( string m, params object[] args )
        {
            // Debug lines, such as each received line, appear only while the checkbox is ticked.
            if( messageEnabled )
                PrintMessage( m, args );
        }

		//====================================================================
		// IDテキストボックス更新
		//
		//====================================================================
		private void TextBoxIdUpdate( object sender, EventArgs e )
		{
			// Locks this form while reading currentId.
			lock( this )
			{
				// The no-card ID "0" is shown as text, not as the digit.
				if( currentId == "0" )
					textBoxId.Text = "No Card";
				else
					textBoxId.Text = currentId;
			}
			// Repaints now, because this may run while the UI thread is busy handling a received
			// line.
			textBoxId.Update();
		}
        #endregion

        #region イベント
		//====================================================================
        // ユーザリストの更新
        //====================================================================
        private void buttonRegister_Click( object sender, EventArgs e )
		{
            // Registers the current ID, whether it came from a card or was typed.
            string idStr = currentId;
            bool exist = false;

            // 二重登録の確認
            foreach( ListViewItem item in listViewId.Items )
			{
	            // Duplicates are found by the ID column of the list, not by userHolder.
	            if( item.SubItems[0].Text == idStr )
                {
                    exist = true;
                    break;
                }
            }

            // A listed ID is only reported; nothing changes.
            if( exist )
			{
				string em = @"Error: IDは既に登録済みです．";
				PrintMessage( em );
				PrintStatus( em );
			}
			else
			{
				string m = @"IDを登録しました．";
				PrintMessage( m );
				PrintStatus( m );

                // An ID may already be in userHolder without a list row, so the user is created
                // only when missing. The new user has an empty name, height 0 and Man.
                if( !userHolder.ContainsKey( idStr ) )
                {
                    User user = new User( idStr, "", 0, User.Sexes.Man );
                    userHolder.Add( idStr, user );
                }

                // リストの更新
                // 一つ目の場合は、一つ目を更新
                if( ( listViewId.Items.Count == 1 ) && ( listViewId.Items[0].SubItems[0].Text == "" ) )
                {
                    // A single row with an empty ID is replaced instead of being kept beside the
                    // new one.
                    string[] strs = { idStr, "" };
                    listViewId.Items[0] = new ListViewItem( strs );
                }
                else
                {
                    string[] strs = { idStr, "" };
                    // The name column stays empty until the row is double-clicked and a name is
                    // entered.
                    listViewId.Items.Add( new ListViewItem( strs ) );
                }
            }
        }

        //====================================================================
        // 二回クリック
        //====================================================================
        private void listViewId_DoubleClick(object sender, System.EventArgs e)
        {
            // Double-clicking with nothing selected does nothing.
            if( listViewId.SelectedItems.Count == 0 )
                return;

            string id = listViewId.SelectedItems[0].SubItems[0].Text;

            // ユーザを取得
            User user = null;
            // An ID with a row but no User gets a fresh default User, which is added only if the
            // dialog returns OK.
            if( userHolder.ContainsKey( id ) )
                user = (User)userHolder[id];
            else
                user = new User( id, "", 0, User.Sexes.Man );

            // UserForm writes its fields back into this same User object on OK only.
            string oldName = user.name;
            UserForm f = new UserForm( user );
            // The dialog is modal, so the code below runs after it closes.
            DialogResult r = f.ShowDialog( this );

            // Result
            if( r == DialogResult.OK )
            {
                // Stores the edited User, adding it if the ID was new.
                if( userHolder.ContainsKey( id ) )
                    userHolder[id] = user;
                else
                    userHolder.Add( id, user );

                // The list row shows the name that was just entered.
                listViewId.SelectedItems[0].SubItems[1].Text = user.name;
                // The old name's entry is replaced, or the name added for a new user.
                int index = comboBoxUser.Items.IndexOf( oldName );
                // Example: renaming from "A" to "B" replaces "A" in the combo box in place. A user
                // whose old name was not listed gets "B" added.
                if( index < 0 )
                    comboBoxUser.Items.Add( user.name );
                else
                    comboBoxUser.Items[index] = user.name;
            }
            // The dialog is disposed after OK or Cancel.
            f.Dispose();
            buttonRegister.Enabled = false;
            // The users file is rewritten after OK or Cancel alike.
            SaveUser();
        }

        //====================================================================
        // リスト削除キーボード
        //====================================================================
        private void listViewId_KeyDown( object sender, KeyEventArgs e )
        {
            // Only the Delete key acts; the first selected row is the one removed.
            if( e.KeyCode == Keys.Delete )
            {
                if( listViewId.SelectedIndices.Count == 0 )
                    return;

                int index = listViewId.SelectedIndices[0];
                string id = listViewId.Items[index].SubItems[0].Text;

                if( listViewId.Items[index] != null )
                {
                    // Only the first combo entry with the user's name is removed, so a duplicate
                    // name stays listed.
                    foreach( string user in comboBoxUser.Items )
                    {
                        if( user == ( (User)userHolder[id] ).name )
                        {
                            comboBoxUser.Items.Remove( user );
                            break;
                        }
                    }

                    // The user's in-memory entry goes, but its data file is not deleted.
                    if( userHolder.Contains( id ) )
                        userHolder.Remove( id );

                    // The row is removed and the users file is rewritten at once.
                    listViewId.Items.RemoveAt( index );
                    SaveUser();
                }
            }
        }

        //====================================================================
        // リストの色を変化させる
        //====================================================================
        private void SetListViewColor( string id )
        {
            // "0" turns every row black. Any other ID turns only its own row red and leaves the
            // other rows' colours as they were.
            foreach( ListViewItem item in listViewId.Items )
            {
                if( id == "0" )
                    item.ForeColor = Color.Black;
                else if( item.SubItems[0].Text == id )
                    item.ForeColor = Color.Red;
            }
        }

        //====================================================================
        // Phidgetサーバーに接続
        //
        // [引数]
        // sender: イベント送信元のオブジェクト
        // e: イベントデータを格納しているオブジェクト
        //
        // [戻り値]
        // なし
        //====================================================================
        private void buttonConnect_Click(object sender, System.EventArgs e)
        {
            // Connects with the IP and port shown in the settings tab.
            StartConnect();
        }

        //====================================================================
        // Phidgetサーバーを切断
        //
        // [引数]
        // sender: イベント送信元のオブジェクト
        // e: イベントデータを格納しているオブジェクト
        //
        // [戻り値]
        // なし
        //====================================================================
        private void buttonDisconnect_Click(object sender, System.EventArgs e)
        {
            // Stops the threads and closes the socket.
            StopConnect();
        }

        //====================================================================
        // 接続を開始する
        //
        // [引数]
        // なし
        //
        // [戻り値]
        // なし
        //====================================================================
        private void StartConnect()
        {
            // Text that is not an IP address is logged as an error, like a failed connect.
            IPAddress ip;
            // The IP text must be a literal address; host names fail TryParse.
            if( !IPAddress.TryParse( textBoxIp.Text, out ip ) )
            {
                PrintError( "IPアドレスが正しくありません．[{0}]", textBoxIp.Text );
                return;
            }
            // Connect has already logged the error and closed the client on failure.
            if( !Connect( ip, (int)numericUpDownPort.Value ) )
                return;

            string m = string.Format( "PhidgetServerに接続しました.[{0}:{1}]",
                textBoxIp.Text, numericUpDownPort.Value.ToString() );

            // The receive thread and button states change only outside construction and disposal.
            if( !disposing )
            {
                PrintStatus( m );
                PrintMessage( m );
                // The weight tab is brought forward once readings can arrive.
                tabControl.SelectedTab = tabPageWeight;

                StartThread();
                buttonConnect.Enabled = false;
                buttonDisconnect.Enabled = true;
            }
        }

        //====================================================================
        // 接続を解除する
        //
        // [引数]
        // なし
        //
        // [戻り値]
        // なし
        //====================================================================
        private void StopConnect()
        {
            // Threads stop before the socket closes, so the joined receive thread is not reading a
            // closed stream.
            StopThread();
            // The client stays set after a close, so a later StopConnect closes it again.
            if( phidgetClient != null )
                phidgetClient.Close();

            if( !disposing )
            {
				string m = "PhidgetServerから切断しました";
                PrintStatus( m );
                PrintMessage( m );
                // After disconnecting, the settings tab is shown for a new IP or port.
                tabControl.SelectedTab = tabPageSetting;
                buttonConnect.Enabled = true;
                buttonDisconnect.Enabled = false;
            }
        }

		//====================================================================
		// デバッグメッセージの表示
		//
		//====================================================================
		private void checkBoxMessage_CheckedChanged( object sender, System.EventArgs e )
		{
			// PrintDebug reads this flag for each line it is asked to log.
			messageEnabled = checkBoxMessage.Checked;
		}

		//====================================================================
		// レバーが外れたとき
		//
		//====================================================================
		private void textBoxId_Leave( object sender, System.EventArgs e )
		{
			// Leaving the ID box applies its text, as Enter does.
			CheckTextBoxId();
		}

		//====================================================================
		// キーダウンがあったとき
		//
		//====================================================================
		private void textBoxId_KeyDown( object sender, System.Windows.Forms.KeyEventArgs e )
		{
            // Other keys only edit the text.
            if( e.KeyCode == Keys.Enter )
                CheckTextBoxId();
        }

        //====================================================================
        // ヒストリビュアーの起動
        //
		// [引数]
        //====================================================================
        private void buttonHistoryList_Click( object sender, System.EventArgs e )
		{
            // currentId may not be a registered user, e.g. with no card; then nothing opens.
            if( !userHolder.ContainsKey( currentId ) )
                return;
            // The dialog gets the same User instance. Rows removed or imported there do not change
            // that User's weights.
            ListForm f = new ListForm( (User)userHolder[currentId] );
            f.ShowDialog(this);
            // This stores back the instance that was passed in, then rewrites its data file
            // whether the dialog was accepted or not.
            userHolder[currentId] = f.user;
            SaveWeight( (User)userHolder[currentId] );
        }

        //====================================================================
        // ヒストリビュアーの起動
        //
		// [引数]
        //====================================================================
        private void buttonHistoryGraph_Click( object sender, System.EventArgs e )
		{
            // No dialog opens unless currentId belongs to a known user.
            if( !userHolder.ContainsKey( currentId ) )
                return;
            // Opens a modal dialog for the current user.
            HistoryPhotoForm f = new HistoryPhotoForm( (User)userHolder[currentId] );
            f.ShowDialog(this);
        }

        //==========================================================================
        // コンボボックスでユーザを切り替えたとき
        //==========================================================================
        private void comboBoxUser_SelectedIndexChanged( object sender, System.EventArgs e )
        {
            // Switching the shown name also switches currentId to that user's ID.
            UpdateCurrentId();
        }
        #endregion

        #region 設定ファイル
        //====================================================================
        // 設定を更新する
		//
        // [引数]
		// componentUpdate: true = コンポーネントの状態を更新
        //
        // [戻り値]
        // なし
        //====================================================================
		private void UpdateSetting( bool componentUpdate )
		{
			// Every value is stored under its control's Name, so renaming a control moves its
			// saved value to a new key.
			Evviza.Util.Setting setting = new Evviza.Util.Setting( SETTING_FILE );
			string data;

			if( !componentUpdate )
			{
				//--------------------------------
				// 保存
				//--------------------------------
				setting.Set( textBoxIp.Name, textBoxIp.Text );
				// Numbers are saved with decimal.ToString and read back with Decimal.Parse, both
				// in the current culture.
				setting.Set( numericUpDownPort.Name, numericUpDownPort.Value.ToString() );
                setting.Set( numericUpDownWeightConfirmTime.Name, numericUpDownWeightConfirmTime.Value.ToString() );
                setting.Set( numericUpDownWeightConfirmError.Name, numericUpDownWeightConfirmError.Value.ToString() );
                setting.Set( numericUpDownOffset.Name, numericUpDownOffset.Value.ToString() );
                setting.Set( numericUpDownWeightReset.Name, numericUpDownWeightReset.Value.ToString() );
                setting.Set( checkBoxMessage.Name, checkBoxMessage.Checked.ToString() );
                // The user is saved by ID, not name. With nothing selected the key is not written.
                if( comboBoxUser.SelectedItem != null )
                    setting.Set( comboBoxUser.Name, GetIdByName(comboBoxUser.SelectedItem.ToString()) );
				// Save is reached only on the store path; the load path reads the file instead.
				setting.Save();
			}
			else
			{
				//--------------------------------
				// 読込
				//--------------------------------
				setting.Load();

				// data is reset to "" before each Get, and "" means no saved value, so the control
				// keeps its designer default.
				data = "";
				setting.Get( textBoxIp.Name, ref data );
				if( data != "" )
					textBoxIp.Text = data;

				data = "";
				setting.Get( numericUpDownPort.Name, ref data );
				// Text that is not a number makes Decimal.Parse throw, and so does a value outside
				// the control's Minimum and Maximum.
				if( data != "" )
					numericUpDownPort.Value = Decimal.Parse( data );

                data = "";
				setting.Get( numericUpDownWeightConfirmTime.Name, ref data );
				if( data != "" )
					numericUpDownWeightConfirmTime.Value = Decimal.Parse( data );

				data = "";
				setting.Get( numericUpDownWeightConfirmError.Name, ref data );
				if( data != "" )
					numericUpDownWeightConfirmError.Value = Decimal.Parse( data );

				data = "";
				setting.Get( numericUpDownOffset.Name, ref data );
				if( data != "" )
					numericUpDownOffset.Value = Decimal.Parse( data );

				data = "";
				setting.Get( numericUpDownWeightReset.Name, ref data );
				if( data != "" )
					numericUpDownWeightReset.Value = Decimal.Parse( data );

				data = "";
				setting.Get( checkBoxMessage.Name, ref data );
				if( data != "" )
					checkBoxMessage.Checked = Boolean.Parse( data );

				data = "";
				setting.Get( comboBoxUser.Name, ref data );
				// The saved ID becomes currentId, which LoadUser then uses to select that user's
				// name.
				if( data != "" )
					currentId = data;
			}
        }

        //====================================================================
        // ユーザを保存する
		//
        // [引数]
        // なし
        //
        // [戻り値]
        // なし
        //====================================================================
        private void SaveUser()
        {
            // 上書き
            StreamWriter writer = new StreamWriter( Application.StartupPath + "\\" + USER_FILE, false );
			// The file at the program's startup folder is overwritten each time with every user,
			// one tab-separated line each.
			try
			{
                foreach( User user in userHolder.Values )
				{
                    // Fields are id, name, height and sex as an int. Example: ID "42", name "A",
                    // height 170, Woman gives "42\tA\t170\t1", since Man is 0 and Woman is 1.
                    string line = string.Format( @"{1}{0}{2}{0}{3}{0}{4}", DELIMITER, user.id, user.name, user.height, (int)user.sex );

					// tabで区切る
                    writer.WriteLine( line );
                }
            }
			catch( Exception e )
			{
                // A failed write is logged, and the finally block still closes the writer.
                PrintError( e.ToString() );
            }
			finally
			{
                writer.Close();
            }
        }

        //====================================================================
        // ユーザをロードする
		//
        // [引数]
        // なし
        //
        // [戻り値]
        // なし
        //====================================================================
        private void LoadUser()
        {
            // The users file sits in the program's startup folder, not the working directory.
            string file = Application.StartupPath + "\\" + USER_FILE;

			// ファイル存在チェック
            if( !File.Exists( file ) )
                return;

            // Lines are read until end of file; each valid line becomes one User.
            StreamReader reader = new StreamReader( file );
			try
			{
				while( true )
				{
                    string line = reader.ReadLine();
					if( line == null )
						break;

					// tabで区切るので、tabで分解
                    string[] units = line.Split( DELIMITER.ToCharArray() );
					// Lines with fewer than four fields, bad numbers or an ID already loaded are
					// skipped, and the rest of the file still loads.
					double height;
					int sex;
					// A line is used only if it has at least four fields, a numeric height and an
					// integer sex, and its ID is not already loaded.
					if( units.Length < 4 || !Double.TryParse( units[2], out height ) || !Int32.TryParse( units[3], out sex ) || userHolder.ContainsKey( units[0] ) )
					{
						continue;
					}

					// ユーザ情報生成
                    User user = new User( units[0], units[1], height, (User.Sexes)sex );
                    // Users are keyed by ID.
                    userHolder.Add( user.id, user );

					// リスト作成
                    // 一つ目の場合は、一つ目を更新
                    if( ( listViewId.Items.Count == 1 ) && ( listViewId.Items[0].SubItems[0].Text == "" ) )
                    {
                        string[] strs = { user.id, "" };
                        listViewId.Items[0] = new ListViewItem( strs );
                    }
                    else
                    {
                        string[] strs = { user.id, user.name };
                        listViewId.Items.Add( new ListViewItem( strs ) );
                    }

                    // ユーザリストに登録
                    comboBoxUser.Items.Add( user.name );
                }
            }
			catch( Exception e )
			{
                PrintError( e.ToString() );
            }
			finally
			{
                // The saved user, if still present, becomes the combo selection even if a line
                // failed to load.
                if( userHolder.Contains( currentId ) )
                    comboBoxUser.Text = ( (User)userHolder[currentId] ).name;

                // The reader is closed after success or a logged error.
                reader.Close();
            }
        }

        //====================================================================
        // 体重を保存する
        //
        // [引数]
        // user: ユーザ
        //
        // [戻り値]
        // なし
        //====================================================================
        private void SaveWeight( User user )
        {
            // Each user's weights go to data\<id>.txt under the startup folder. If the data folder
            // is missing the writer throws, and the error is logged.
            string file = "";
            StreamWriter writer = null;
			try
			{
                file = Application.StartupPath + "\\data\\" + user.id + ".txt";
                writer = new StreamWriter( file, false );


                // Keys come from the Hashtable, so lines are written in no set order; LoadWeight
                // does not depend on line order.
                foreach( DateTime date in user.weightHolder.Keys )
				{
                    double weight = user.Get( date );

					// tabで区切る
                    string line = string.Format( @"{1}{0}{2}", DELIMITER, date.ToString(), weight.ToString() );
                    // Example line: the date in current-culture DateTime text, a tab, then the
                    // weight, such as "…\t60.7".
                    writer.WriteLine( line );
                }
            }
            catch( Exception e )
            {
                PrintError( e.ToString() );
            }
			finally
			{
                // The writer is null if opening the file failed.
                if( writer != null )
                    writer.Close();
            }
        }

        //====================================================================
        // 体重を保存する
        //
        // [引数]
        // なし
        //
        // [戻り値]
        // なし
        //====================================================================
        private void SaveWeightAll()
        {
            // Rewrites one file per user; a user with no weights gets an empty file.
            foreach( User user in userHolder.Values )
                SaveWeight( user );
        }

        //====================================================================
        // 体重をロードする
        //
        // [引数]
        // user: ユーザ
        //
        // [戻り値]
        // なし
        //====================================================================
        private void LoadWeight( User user )
        {
            // A user with no data file keeps an empty history.
            string file = "";
            StreamReader reader = null;
            try
            {
                file = Application.StartupPath + "\\data\\" + user.id + ".txt";

                // ファイル存在チェック
                if( !File.Exists( file ) )
                    return;

                reader = new StreamReader( file );

                while( true )
                {
                    string line = reader.ReadLine();
                    if( line == null )
                        break;

                    // テキストで区切るので分解
                    string[] units = line.Split( DELIMITER.ToCharArray() );
                    DateTime date;
                    double weight;
                    // TryParse reads the same current-culture text that SaveWeight writes.
                    if( units.Length < 2 || !DateTime.TryParse( units[0], out date ) || !Double.TryParse( units[1], out weight ) )
                    {
                        continue;
                    }

                    // Lines with fewer than two fields or a bad date or weight are skipped; a
                    // duplicate date keeps the later line.
                    user.Set( date, weight );
                }
            }
            catch( Exception e )
            {
                // A read error keeps the lines loaded so far.
                PrintError( e.ToString() );
            }
            finally
            {
                if( reader != null )
                    reader.Close();
            }
        }

        //====================================================================
        // 体重をすべてロードする
        //
        // [引数]
        // なし
        //
        // [戻り値]
        // なし
        //====================================================================
        private void LoadWeightAll()
        {
            // Called after LoadUser, so only users already in userHolder get weights.
            foreach( User user in userHolder.Values )
                LoadWeight( user );
        }
        #endregion

        //====================================================================
        // アプリケーション開始
        //
		// [引数]
		// なし
        //
        // [戻り値]
        // なし
        //====================================================================
        [STAThread]
		static void Main()
		{
			// The constructor loads state and connects before the message loop starts, and the
			// form's Dispose saves state when the window is disposed.
			Application.Run( new MainForm() );
		}
	}
}
