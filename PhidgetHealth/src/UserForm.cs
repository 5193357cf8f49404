/*
 * Edits a User's name, height and sex in a modal dialog. The constructor copies the given User
 * into the controls. The OK click copies them back into that same object before the dialog closes
 * with OK. Cancel closes without copying, so the caller sees the User unchanged. The form's icon
 * is taken from MainForm's resources.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace PhidgetHealth
{
	//====================================================================
	// ユーザ
	//
    //====================================================================
    public class UserForm: System.Windows.Forms.Form
	{
        #region 初期引数
        private ComponentResourceManager resources;
        private System.ComponentModel.Container components = null;

        private Label labelHeight;
        private NumericUpDown numericUpDownHeight;
        private Label labelCm;
        private Label labelName;
        private TextBox textBoxName;
        private RadioButton radioButtonMan;
        private RadioButton radioButtonWoman;
        private Button buttonOk;
        private Button buttonCancel;

        // 入力ユーザ
        private User user = null;
        #endregion
		//====================================================================
		// コンストラクタ
		//
		//====================================================================
		public UserForm(User user)
        {
            // The resource manager must exist before InitializeComponent, which reads the icon
            // from it.
            resources = new System.ComponentModel.ComponentResourceManager( typeof( MainForm ) );
            InitializeComponent();
            // Runs no code.
            InitializeConstructor();

            // 値を表示
            this.user = user;
            // The controls are filled from the user given; OK copies them back.
            UpdateControls( false );
        }

		//====================================================================
		// 破棄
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

        #region  InitializeComponent
        private void InitializeComponent()
        {
            this.labelHeight = new System.Windows.Forms.Label();
            this.numericUpDownHeight = new System.Windows.Forms.NumericUpDown();
            this.labelCm = new System.Windows.Forms.Label();
            this.labelName = new System.Windows.Forms.Label();
            this.textBoxName = new System.Windows.Forms.TextBox();
            this.radioButtonMan = new System.Windows.Forms.RadioButton();
            this.radioButtonWoman = new System.Windows.Forms.RadioButton();
            this.buttonOk = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            ( (System.ComponentModel.ISupportInitialize)( this.numericUpDownHeight ) ).BeginInit();
            this.SuspendLayout();
            // 
            // labelHeight
            // 
            this.labelHeight.Location = new System.Drawing.Point( 8, 56 );
            this.labelHeight.Name = "labelHeight";
            this.labelHeight.Size = new System.Drawing.Size( 40, 16 );
            this.labelHeight.TabIndex = 17;
            this.labelHeight.Text = "身長：";
            // 
            // numericUpDownHeight
            // 
            this.numericUpDownHeight.Location = new System.Drawing.Point( 48, 56 );
            this.numericUpDownHeight.Maximum = new decimal(new int[] {
            300,
            0,
            0,
            0} );
            this.numericUpDownHeight.Name = "numericUpDownHeight";
            this.numericUpDownHeight.Size = new System.Drawing.Size( 56, 19 );
            this.numericUpDownHeight.TabIndex = 16;
            // 
            // labelCm
            // 
            this.labelCm.Location = new System.Drawing.Point( 112, 56 );
            this.labelCm.Name = "labelCm";
            this.labelCm.Size = new System.Drawing.Size( 40, 16 );
            this.labelCm.TabIndex = 18;
            this.labelCm.Text = "cm";
            // 
            // labelName
            // 
            this.labelName.Location = new System.Drawing.Point( 8, 24 );
            this.labelName.Name = "labelName";
            this.labelName.Size = new System.Drawing.Size( 40, 16 );
            this.labelName.TabIndex = 19;
            this.labelName.Text = "名前：";
            // 
            // textBoxName
            // 
            this.textBoxName.Location = new System.Drawing.Point( 48, 24 );
            this.textBoxName.Name = "textBoxName";
            this.textBoxName.Size = new System.Drawing.Size( 120, 19 );
            this.textBoxName.TabIndex = 20;
            this.textBoxName.Text = "";
            // 
            // radioButtonMan
            // 
            this.radioButtonMan.Location = new System.Drawing.Point( 8, 88 );
            this.radioButtonMan.Name = "radioButtonMan";
            this.radioButtonMan.Size = new System.Drawing.Size( 56, 16 );
            this.radioButtonMan.TabIndex = 21;
            this.radioButtonMan.Text = "男";
            // 
            // radioButtonWoman
            // 
            this.radioButtonWoman.Checked = true;
            this.radioButtonWoman.Location = new System.Drawing.Point( 56, 88 );
            this.radioButtonWoman.Name = "radioButtonWoman";
            this.radioButtonWoman.Size = new System.Drawing.Size( 56, 16 );
            this.radioButtonWoman.TabIndex = 22;
            this.radioButtonWoman.TabStop = true;
            this.radioButtonWoman.Text = "女";
            // 
            // buttonOk
            // 
            this.buttonOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOk.Location = new System.Drawing.Point( 128, 112 );
            this.buttonOk.Name = "buttonOk";
            this.buttonOk.Size = new System.Drawing.Size( 40, 23 );
            this.buttonOk.TabIndex = 23;
            this.buttonOk.Text = "OK";
            this.buttonOk.Click += new System.EventHandler( this.buttonOk_Click );
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point( 80, 112 );
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size( 40, 23 );
            this.buttonCancel.TabIndex = 24;
            this.buttonCancel.Text = "Cancel";
            // 
            // UserForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size( 5, 12 );
            this.ClientSize = new System.Drawing.Size( 176, 144 );
            this.Controls.Add( this.labelHeight );
            this.Controls.Add( this.numericUpDownHeight );
            this.Controls.Add( this.labelCm );
            this.Controls.Add( this.labelName );
            this.Controls.Add( this.textBoxName );
            this.Controls.Add( this.radioButtonMan );
            this.Controls.Add( this.radioButtonWoman );
            this.Controls.Add( this.buttonOk );
            this.Controls.Add( this.buttonCancel );
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ( (System.Drawing.Icon)( resources.GetObject( "$this.Icon" ) ) );
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "UserForm";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Text = "PhidgetHealthのぷろふぃーる";
            ( (System.ComponentModel.ISupportInitialize)( this.numericUpDownHeight ) ).EndInit();
            this.ResumeLayout( false );

        }
        #endregion
        //====================================================================
        // 初期化
        //
        //====================================================================
        private void InitializeConstructor()
        {
        }

        //====================================================================
        // OKボタン
        //
        //====================================================================
        private void buttonOk_Click( object sender, System.EventArgs e )
        {
            // The button's DialogResult is OK, so the form closes after this copy has finished.
            UpdateControls( true );
        }

        //====================================================================
        // 値をGUIに反映
        //
        //====================================================================
        private void UpdateControls( bool fromComponent )
        {
            // True copies the controls into the User; false copies the User into the controls.
            if( fromComponent )
            {
                //--------------------------------
                // 画面
                //--------------------------------
                user.name = textBoxName.Text;
                // The height box allows whole centimetres from 0 to 300.
                user.height = (double)numericUpDownHeight.Value;
                // Sex is Man only when the Man button is checked; otherwise it is Woman.
                user.sex = ( radioButtonMan.Checked ) ? User.Sexes.Man : User.Sexes.Woman;
            }
            else
            {
                //--------------------------------
                // ユーザー情報
                //--------------------------------
                textBoxName.Text = user.name;
                // A stored height outside the box's 0 to 300 range makes setting Value throw
                // ArgumentOutOfRangeException.
                numericUpDownHeight.Value = (decimal)user.height;

                // 性別
                if( user.sex == User.Sexes.Man )
                    radioButtonMan.Checked = true;
                else
                    radioButtonWoman.Checked = true;
            }
        }
	}
}
