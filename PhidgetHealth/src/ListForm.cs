/*
 * Shows one user's weight history as rows in a list view and runs a few commands over those rows.
 * Rows are first filled from the User's sorted dates. After that, removing a row or importing
 * pairs of CSV files changes only the list view, never the User object. The average,
 * second-average and BMI buttons all parse the second column's text of every row, so they reflect
 * whatever the list currently holds. Import opens two files together and joins them line by line:
 * the first gives the year and time columns, the second gives the value column.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;

namespace PhidgetHealth
{
    //========================================================================
    // ListForm
    //
    //========================================================================
    public partial class ListForm:System.Windows.Forms.Form
    {
        #region Constant

        // デリミタ
        private const string DELIMITER = "\t";

        // ユーザファイル
        private const string USER_FILE = "users.txt";

        #endregion

        #region 作成時に有効な変数

        private System.ComponentModel.Container components = null;
        private System.Windows.Forms.Button buttonRemove;
        private System.Windows.Forms.Button buttonOk;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Button buttonImport;
        private System.Windows.Forms.ListView listViewHistory;
        private System.Windows.Forms.ColumnHeader columnHeaderDate;
        private System.Windows.Forms.ColumnHeader columnHeaderWeight;
        private System.Windows.Forms.Button buttonAverage;
        private System.Windows.Forms.Button buttonComment;
        private System.Windows.Forms.Button buttonLastAverage;
        #endregion

        #region プログラム内変数

        // 入力ユーザ
        public User user = null;
        #endregion

        //====================================================================
        // コンストラクタ
        //
        //====================================================================
        public ListForm( User user )
        {
            // The designer controls must exist before InitializeConstructor runs, because AddList
            // writes rows into listViewHistory.
            InitializeComponent();
            InitializeConstructor(user);
        }


        //====================================================================
        // 破棄
        //
        //====================================================================
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if ( components != null )
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        //====================================================================
        // 初期化
        //
        //====================================================================
        private void InitializeConstructor( User user )
        {
            // The same User object is kept, so MainForm gets back the instance it passed in.
            this.user = user;

            // ヒストリリストを設定
            // 一行ずつ
            foreach( DateTime date in user.weightDates )
            {
                // Each date comes from weightDates, which User.Set rebuilds from weightHolder's
                // keys, so Get finds a stored weight for it.
                AddList( date, user.Get(date) );
            }
        }

        #region InitializeComponent
        /// <summary>
        /// The list view sorts ascending by each row's first column text, so date rows are ordered
        /// as strings, not by time value. OK and Cancel only set the DialogResult that closes the
        /// dialog.
        /// </summary>
        private void InitializeComponent()
        {
            this.buttonRemove = new System.Windows.Forms.Button();
            this.buttonOk = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonImport = new System.Windows.Forms.Button();
            this.listViewHistory = new System.Windows.Forms.ListView();
            this.columnHeaderDate = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderWeight = new System.Windows.Forms.ColumnHeader();
            this.buttonAverage = new System.Windows.Forms.Button();
            this.buttonComment = new System.Windows.Forms.Button();
            this.buttonLastAverage = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // buttonRemove
            // 
            this.buttonRemove.Location = new System.Drawing.Point( 8, 136 );
            this.buttonRemove.Name = "buttonRemove";
            this.buttonRemove.Size = new System.Drawing.Size( 88, 23 );
            this.buttonRemove.TabIndex = 6;
            this.buttonRemove.Text = "削除";
            this.buttonRemove.Click += new System.EventHandler( this.buttonRemove_Click );
            // 
            // buttonOk
            // 
            this.buttonOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOk.Location = new System.Drawing.Point( 248, 200 );
            this.buttonOk.Name = "buttonOk";
            this.buttonOk.Size = new System.Drawing.Size( 56, 23 );
            this.buttonOk.TabIndex = 7;
            this.buttonOk.Text = "OK";
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point( 184, 200 );
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size( 56, 23 );
            this.buttonCancel.TabIndex = 8;
            this.buttonCancel.Text = "Cancel";
            // 
            // buttonImport
            // 
            this.buttonImport.Location = new System.Drawing.Point( 112, 136 );
            this.buttonImport.Name = "buttonImport";
            this.buttonImport.Size = new System.Drawing.Size( 88, 23 );
            this.buttonImport.TabIndex = 9;
            this.buttonImport.Text = "ファイルから取り込む";
            this.buttonImport.Click += new System.EventHandler( this.buttonImport_Click );
            // 
            // listViewHistory
            // 
            this.listViewHistory.Columns.AddRange( new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderDate,
            this.columnHeaderWeight} );
            this.listViewHistory.FullRowSelect = true;
            this.listViewHistory.GridLines = true;
            this.listViewHistory.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.listViewHistory.Location = new System.Drawing.Point( 8, 8 );
            this.listViewHistory.Name = "listViewHistory";
            this.listViewHistory.Size = new System.Drawing.Size( 296, 120 );
            this.listViewHistory.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.listViewHistory.TabIndex = 11;
            this.listViewHistory.View = System.Windows.Forms.View.Details;
            this.listViewHistory.KeyDown += new System.Windows.Forms.KeyEventHandler( this.listViewHistory_KeyDown );
            // 
            // columnHeaderDate
            // 
            this.columnHeaderDate.Text = "日時";
            this.columnHeaderDate.Width = 200;
            // 
            // columnHeaderWeight
            // 
            this.columnHeaderWeight.Text = "重さ";
            // 
            // buttonAverage
            // 
            this.buttonAverage.Location = new System.Drawing.Point( 64, 200 );
            this.buttonAverage.Name = "buttonAverage";
            this.buttonAverage.Size = new System.Drawing.Size( 56, 23 );
            this.buttonAverage.TabIndex = 12;
            this.buttonAverage.Text = "平均";
            this.buttonAverage.Click += new System.EventHandler( this.buttonAverage_Click );
            // 
            // buttonComment
            // 
            this.buttonComment.Location = new System.Drawing.Point( 120, 200 );
            this.buttonComment.Name = "buttonComment";
            this.buttonComment.Size = new System.Drawing.Size( 56, 23 );
            this.buttonComment.TabIndex = 13;
            this.buttonComment.Text = "評価";
            this.buttonComment.Click += new System.EventHandler( this.buttonComment_Click );
            // 
            // buttonLastAverage
            // 
            this.buttonLastAverage.Location = new System.Drawing.Point( 8, 200 );
            this.buttonLastAverage.Name = "buttonLastAverage";
            this.buttonLastAverage.Size = new System.Drawing.Size( 56, 23 );
            this.buttonLastAverage.TabIndex = 14;
            this.buttonLastAverage.Text = "服差";
            this.buttonLastAverage.Click += new System.EventHandler( this.buttonLastAverage_Click );
            // 
            // ListForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size( 5, 12 );
            this.ClientSize = new System.Drawing.Size( 314, 231 );
            this.Controls.Add( this.buttonLastAverage );
            this.Controls.Add( this.buttonComment );
            this.Controls.Add( this.buttonAverage );
            this.Controls.Add( this.listViewHistory );
            this.Controls.Add( this.buttonImport );
            this.Controls.Add( this.buttonCancel );
            this.Controls.Add( this.buttonOk );
            this.Controls.Add( this.buttonRemove );
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ListForm";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Text = "体重の履歴";
            this.ResumeLayout( false );

        }
        #endregion

        #region イベント
        //====================================================================
        // 開く
        //
        //====================================================================
        private void buttonImport_Click( object sender, System.EventArgs e )
        {
            // Several files can be chosen at once because Import consumes them two at a time.
            OpenFileDialog d = new OpenFileDialog();
            d.Multiselect = true;
            d.Filter = "カンマ区切りファイル(*.csv)|*.csv";
            if( d.ShowDialog()==DialogResult.OK )
            {
                // Files are paired in selection order as (0,1), (2,3) and so on. With 5 files, n
                // takes 0 and 2, so pairs (0,1) and (2,3) are imported and file 4 is left out.
                int cnt = d.FileNames.Length;

                for( int n=0; n+1<cnt; n+=2 )
                {
                    Import( d.FileNames[n], d.FileNames[n+1] );
                }
            }
        }

        //====================================================================
        // 取り除く
        //
        //====================================================================
        private void buttonRemove_Click(object sender, System.EventArgs e)
        {
            // Nothing selected means nothing to remove.
            if( listViewHistory.SelectedIndices.Count == 0 )
                return;

            // Only the first selected row is removed, and only from the list view.
            int index = listViewHistory.SelectedIndices[0];
            listViewHistory.Items.RemoveAt( index );
        }

        //====================================================================
        // 所見
        //
        //====================================================================
        private void buttonComment_Click( object sender, System.EventArgs e )
        {
            // The mean is taken over the text in the weight column of every row, including
            // imported rows.
            double ave = 0.0f;

            foreach( ListViewItem item in listViewHistory.Items )
            {
                ave += Double.Parse( item.SubItems[1].Text );
            }

            // With no rows this computes 0 / 0, which gives NaN.
            ave /= listViewHistory.Items.Count;

            // BMI = 体重(kg) / 身長(m)の二乗
            double bmi = ave / Math.Pow( user.height / 100, 2 );
            // Example: a mean of 60 kg and a height of 160 cm give 60 / 1.6² = 60 / 2.56 ≈ 23.4.
            // That is at least 18.5 and under 25, so the middle label is chosen.
            string comment = ( bmi < 18.5 ) ? "低体重" : ( bmi < 25 ) ? "普通体重" : "肥満";

            MessageBox.Show( "BMI = " + bmi.ToString() + " " + comment );
        }
        #endregion

        #region Public関数
        #endregion

        #region Private関数
        //====================================================================
        // ヒストリをインポートする
        //
        // [引数]
        // firstPath, secondPath: インポートするディレクトリのファイルパス
        //
        // [戻り値]
        // なし
        //====================================================================
        void Import( string firstPath, string secondPath )
        {
            //--------------------------------
            // 一番目のファイルのパースを行う
            //--------------------------------
            StreamReader reader = new StreamReader( firstPath );
            // The first six lines are skipped, and the seventh line read is the header row whose
            // cell names locate the columns.
            reader.ReadLine();
            string line = reader.ReadLine();
            line = reader.ReadLine();
            line = reader.ReadLine();
            line = reader.ReadLine();
            line = reader.ReadLine();
            line = reader.ReadLine();

            //--------------------------------
            // 並びを設定
            //--------------------------------
            string[] firstStrs = line.Split( ',' );
            // A value of -1 means the header did not contain that cell name.
            int yearIndex = -1; // 年
            int timeIndex = -1; // 日時
            int indicateIndex = -1; // 表示値

            // Headers are matched by exact cell text; if a name appears twice, the last column
            // with it wins.
            for( int n=0; n<firstStrs.Length; n++ )
            {
                switch( firstStrs[n] )
                {
                case "年":
                    yearIndex = n;
                    break;
                case "日時":
                    timeIndex = n;
                    break;
                case "表示値":
                    indicateIndex = n;
                    break;
                }
            }

            
            //--------------------------------
            // 二番目のファイルのパースを行う
            //--------------------------------
            // The first file's rows give the dates, so its reader stays open beside the second.
            StreamReader firstReader = reader;
            // The second file has the same layout: six lines skipped, then a header on the
            // seventh.
            reader = new StreamReader( secondPath );
            reader.ReadLine();
            line = reader.ReadLine();
            line = reader.ReadLine();
            line = reader.ReadLine();
            line = reader.ReadLine();
            line = reader.ReadLine();
            line = reader.ReadLine();

            //--------------------------------
            // 並びを設定
            //--------------------------------
            string[] secondStrs = line.Split( ',' );
            // Only the value column is looked up in the second file.
            int indicateIndex2 = -1; // 表示値

            for( int n=0; n<secondStrs.Length; n++ )
            {
                switch( secondStrs[n] )
                {
                case "表示値":
                    indicateIndex2 = n;
                    break;
                }
            }

            //--------------------------------
            // すべての行をなめる
            //--------------------------------
            try
            {
                // A pair without the year, time or value column adds no rows.
                if( yearIndex < 0 || timeIndex < 0 || indicateIndex2 < 0 )
                    return;

                // Both files advance one line per pass, so row k of one file is joined with row k
                // of the other. The loop stops at the end of the shorter file.
                while(true)
                {
                    // 一行読み込み
                    line = reader.ReadLine();
                    string firstLine = firstReader.ReadLine();
                    // Reaching the end of either file ends the import.
                    if( line == null || firstLine == null )
                        break;

                    // A data row shorter than a located column index throws, and the finally block
                    // still closes both readers.
                    string[] strs = line.Split( ',' );
                    string[] firstRowStrs = firstLine.Split( ',' );
                    // The value column comes from the second file's row, and year and time from
                    // the first file's row on the same line.
                    double weight = Double.Parse( strs[indicateIndex2] ); 
                    // The date is added as the raw text "year time", not parsed into a DateTime.
                    AddList( firstRowStrs[yearIndex] + " " + firstRowStrs[timeIndex], weight );
                }
            }
            finally
            {
                // Both readers are closed whether the loop ends normally, returns early or throws.
                firstReader.Close();
                reader.Close();
            }
        }
    
        //====================================================================
        // ヒストリリストリストに追加する
        //
        // [引数]
        // date: 日時
        // weight: 体重
        //
        // [戻り値]
        // なし
        //====================================================================
        void AddList( DateTime date, double weight )
        {
            // DateTime.ToString uses the current culture, so the row text matches the format
            // MainForm writes to the data files.
            AddList( date.ToString(), weight );
        }

        //====================================================================
        // ヒストリリストリストに追加する
        //
        // [引数]
        // date: 日時
        // weight: 体重
        //
        // [戻り値]
        // なし
        //====================================================================
        void AddList( string date, double weight )
        {
            // Column 0 holds the date text and column 1 holds the weight; the average and BMI
            // buttons read column 1 back with Double.Parse.
            String[] strs ={ date, weight.ToString() };
            listViewHistory.Items.Add( new ListViewItem( strs ) );
        }
    #endregion

        private void buttonAverage_Click(object sender, System.EventArgs e)
        {
            // Sums the weight column of every row; with no rows the division below gives NaN.
            double ave = 0.0f;

            foreach( ListViewItem item in listViewHistory.Items )
            {
                ave += Double.Parse( item.SubItems[1].Text );
            }

            ave /= listViewHistory.Items.Count;

            // The message shows the unrounded double.
            MessageBox.Show( "平均 = " + ave.ToString() );
        }

        private void buttonLastAverage_Click(object sender, System.EventArgs e)
        {
            // The sum and division are the same as in buttonAverage_Click; only the message label
            // differs.
            double difAve = 0.0f;

            foreach( ListViewItem item in listViewHistory.Items )
            {
                difAve += Double.Parse( item.SubItems[1].Text );
            }

            difAve /= listViewHistory.Items.Count;

            MessageBox.Show( "服差の平均 = " + difAve.ToString() );
        }

    }
}
