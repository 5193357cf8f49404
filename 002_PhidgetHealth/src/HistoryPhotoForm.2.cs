using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace PhidgetHealth
{
    //========================================================================
    // 履歴ビュワー
    //
    //========================================================================
    public class HistoryPhotoForm: System.Windows.Forms.Form
    {
		#region Constant

		// 履歴
		private const int				HISTORY_NUM				             = 5;
		#endregion

        #region 作成時に有効な変数

        private System.ComponentModel.Container components = null;

        #endregion

        #region プログラム内で使われる変数
        
		// 入力ユーザ
        private User					user					= null;

		// 記録された座標
		private ArrayList				rectHolder				= null;
		#endregion

        #region コンストラクタ
        //====================================================================
        // コンストラクタ
        //
        //====================================================================
        public HistoryPhotoForm(User user)
        {
            // The user is kept for drawing; HISTORY_NUM and rectHolder are not used in the shown
            // code.
            InitializeComponent();

            // 初期化
            this.user = user;
        }
        #endregion

        #region  InitializeComponent
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // HistoryPhotoForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size( 5, 12 );
            this.ClientSize = new System.Drawing.Size( 314, 172 );
            this.Location = new System.Drawing.Point( 0, 136 );
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "HistoryPhotoForm";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Text = "TimeMachine";
            this.ResumeLayout( false );

        }
        #endregion

        #region 破棄
        //====================================================================
        // 破棄時処理
        //
        //====================================================================
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if( components != null )
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }
        #endregion
    }
}
