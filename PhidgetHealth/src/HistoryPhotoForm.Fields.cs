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
    public partial class HistoryPhotoForm: System.Windows.Forms.Form
    {
		#region Constant

		// 履歴
		private const int				HISTORY_NUM				             = 5;
		#endregion

        #region プログラム内で使われる変数
        
		// 記録された座標
		private ArrayList				rectHolder				= null;
		#endregion
    }
}
