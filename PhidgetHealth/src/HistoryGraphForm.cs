/*
 * Declares a form with no controls or handlers of its own; disposal releases its components
 * container, if one exists, and then defers to the base Form's Dispose.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace PhidgetHealth
{
    //========================================================================
    // 体重変化のグラフ
    //
    //========================================================================
    public class HistoryGraphForm:System.Windows.Forms.Form
    {	
        private System.ComponentModel.Container components = null;

        #region IDisposable
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}
		#endregion        
    }
}
