/*
 * Draws a user's weight readings as a bar chart over a chosen window of days, shows up to three
 * photo thumbnails for the day under the mouse, and exports the visible readings to a CSV file.
 * InitWeight maps each reading in user.weightHolder to a day offset from the picker date.
 * LoadPhoto runs once and keys thumbnails by file write time, and InitPhoto maps those times to
 * day offsets the same way. UpdateGraphics then redraws the graph, the photo panel and the date
 * label. InitWeight must run before InitPhoto and UpdateGraphics, because it sets drawSpan and
 * drawRange, which set the window length and whether offsets count forward or backward.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using System.Threading;

namespace PhidgetHealth
{
	public partial class HistoryPhotoForm : System.Windows.Forms.Form
	{
		//定数
		private const string DEFAULT_PHOTO_EXTENSION = "(jpg|png|gif|bmp)$";
		/// <summary>
		/// Thumbnails are scaled to this width and keep their aspect ratio, so a 400x300 photo
		/// becomes 100x75.
		/// </summary>
		private const int	 DEFAULT_PHOTO_WIDTH     = 100;
		/// <summary>
		/// Capacity of each day's BitmapArray; further photos on the same day are dropped.
		/// </summary>
		private const int	 DEFAULT_PHOTO_COUNT     = 3;

		/// <summary>
		/// Header of the weight column in the CSV; the date column's header is left empty.
		/// </summary>
		private const string EXPORT_COLUMN_TITLE = "体重";
		
		//コンポーネント
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Panel panelGraph;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.DateTimePicker dateTimePickerStart;
		private System.Windows.Forms.ComboBox comboBoxRange;
		private System.Windows.Forms.Button buttonUpdate;
		private System.Windows.Forms.ComboBox comboBoxSpan;
		private System.Windows.Forms.Panel panelPhoto;
		private System.Windows.Forms.Label labelCurrentDay;
		private System.Windows.Forms.Button buttonExport;
		private System.Windows.Forms.GroupBox groupBox2;

		private User user;
		private DrawSpan drawSpan;
		private DrawRange drawRange;

		//アプリケーション内変数
		private System.ComponentModel.Container components = null;

		private string PHOTO_DIR     = Path.Combine(Application.StartupPath, "photo");
		/// <summary>
		/// LoadPhoto caches one JPEG thumbnail here per photo, named after the photo's file name
		/// without extension.
		/// </summary>
		private string THUMBNAIL_DIR = Path.Combine(Application.StartupPath, "photo", "thumbnail");
		
		/// <summary>
		/// Maps a day offset to its weight, holding only readings inside the current window;
		/// InitWeight rebuilds it.
		/// </summary>
		private Hashtable visibleWeightHolder = null;
		/// <summary>
		/// Maps a file write time to a thumbnail for every loaded photo; it is filled once and
		/// never rebuilt.
		/// </summary>
		private Hashtable photoHolder         = null;
		/// <summary>
		/// Maps a day offset to the BitmapArray of photos from that day; InitPhoto rebuilds it.
		/// </summary>
		private Hashtable visiblePhotoHolder  = null;

		/// <summary>
		/// Both objects come from CreateGraphics, so drawing happens outside Paint, and Dispose
		/// releases them.
		/// </summary>
		private Graphics graphics      = null;
		private Graphics graphicsPhoto = null;
		/// <summary>
		/// Top of the weight axis, recomputed from the visible readings on each redraw.
		/// </summary>
		private double   weightMax     = 0;

		/// <summary>
		/// Day offset under the mouse; 0 is the picker date itself.
		/// </summary>
		private int currentDay         = 0;

		public HistoryPhotoForm(User user)
		{
			InitializeComponent();
			this.user = user; 
			this.Text = "体重履歴: " + user.name;
			
			//Graphicsオブジェクトを、作成
			this.graphics      = this.panelGraph.CreateGraphics();
			this.graphicsPhoto = this.panelPhoto.CreateGraphics();
			
			//主たる処理
			InitWeight();
			LoadPhoto();
			InitPhoto();
			UpdateGraphics();
		}

		#region Windows フォーム デザイナで生成されたコード 
		private void InitializeComponent()
		{
			this.panelGraph = new System.Windows.Forms.Panel();
			this.dateTimePickerStart = new System.Windows.Forms.DateTimePicker();
			this.comboBoxSpan = new System.Windows.Forms.ComboBox();
			this.label1 = new System.Windows.Forms.Label();
			this.comboBoxRange = new System.Windows.Forms.ComboBox();
			this.label2 = new System.Windows.Forms.Label();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.buttonUpdate = new System.Windows.Forms.Button();
			this.panelPhoto = new System.Windows.Forms.Panel();
			this.labelCurrentDay = new System.Windows.Forms.Label();
			this.buttonExport = new System.Windows.Forms.Button();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.groupBox1.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.SuspendLayout();
			// 
			// panelGraph
			// 
			this.panelGraph.Location = new System.Drawing.Point(8, 56);
			this.panelGraph.Name = "panelGraph";
			this.panelGraph.Size = new System.Drawing.Size(365, 250);
			this.panelGraph.TabIndex = 0;
			this.panelGraph.Paint += new System.Windows.Forms.PaintEventHandler(this.panelGraph_Paint);
			this.panelGraph.MouseMove += new System.Windows.Forms.MouseEventHandler(this.panelGraph_MouseMove);
			// 
			// dateTimePickerStart
			// 
			this.dateTimePickerStart.Location = new System.Drawing.Point(8, 16);
			this.dateTimePickerStart.Name = "dateTimePickerStart";
			this.dateTimePickerStart.Size = new System.Drawing.Size(128, 19);
			this.dateTimePickerStart.TabIndex = 1;
			// 
			// comboBoxSpan
			// 
			this.comboBoxSpan.Items.AddRange(new object[] {
															  "1週間",
															  "1ヶ月",
															  "1年"});
			this.comboBoxSpan.Location = new System.Drawing.Point(160, 16);
			this.comboBoxSpan.Name = "comboBoxSpan";
			this.comboBoxSpan.Size = new System.Drawing.Size(80, 20);
			this.comboBoxSpan.TabIndex = 2;
			this.comboBoxSpan.Text = "1週間";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(136, 24);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(24, 16);
			this.label1.TabIndex = 3;
			this.label1.Text = "から";
			// 
			// comboBoxRange
			// 
			this.comboBoxRange.Items.AddRange(new object[] {
															   "前",
															   "後"});
			this.comboBoxRange.Location = new System.Drawing.Point(248, 16);
			this.comboBoxRange.Name = "comboBoxRange";
			this.comboBoxRange.Size = new System.Drawing.Size(40, 20);
			this.comboBoxRange.TabIndex = 4;
			this.comboBoxRange.Text = "前";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(288, 24);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(24, 16);
			this.label2.TabIndex = 5;
			this.label2.Text = "まで";
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.buttonUpdate);
			this.groupBox1.Controls.Add(this.comboBoxSpan);
			this.groupBox1.Controls.Add(this.label2);
			this.groupBox1.Controls.Add(this.comboBoxRange);
			this.groupBox1.Controls.Add(this.label1);
			this.groupBox1.Controls.Add(this.dateTimePickerStart);
			this.groupBox1.Location = new System.Drawing.Point(8, 0);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(368, 48);
			this.groupBox1.TabIndex = 0;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "表示期間";
			// 
			// buttonUpdate
			// 
			this.buttonUpdate.Location = new System.Drawing.Point(320, 16);
			this.buttonUpdate.Name = "buttonUpdate";
			this.buttonUpdate.Size = new System.Drawing.Size(40, 20);
			this.buttonUpdate.TabIndex = 6;
			this.buttonUpdate.Text = "更新";
			this.buttonUpdate.Click += new System.EventHandler(this.buttonUpdate_Click);
			// 
			// panelPhoto
			// 
			this.panelPhoto.ForeColor = System.Drawing.Color.MediumPurple;
			this.panelPhoto.Location = new System.Drawing.Point(384, 72);
			this.panelPhoto.Name = "panelPhoto";
			this.panelPhoto.Size = new System.Drawing.Size(144, 232);
			this.panelPhoto.TabIndex = 1;
			// 
			// labelCurrentDay
			// 
			this.labelCurrentDay.Font = new System.Drawing.Font("MS UI Gothic", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.labelCurrentDay.ForeColor = System.Drawing.Color.BlueViolet;
			this.labelCurrentDay.Location = new System.Drawing.Point(408, 56);
			this.labelCurrentDay.Name = "labelCurrentDay";
			this.labelCurrentDay.Size = new System.Drawing.Size(112, 16);
			this.labelCurrentDay.TabIndex = 2;
			this.labelCurrentDay.Text = "2006年0月0日";
			// 
			// buttonExport
			// 
			this.buttonExport.Location = new System.Drawing.Point(32, 16);
			this.buttonExport.Name = "buttonExport";
			this.buttonExport.Size = new System.Drawing.Size(72, 20);
			this.buttonExport.TabIndex = 3;
			this.buttonExport.Text = "エクスポート";
			this.buttonExport.Click += new System.EventHandler(this.buttonExport_Click);
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.buttonExport);
			this.groupBox2.Location = new System.Drawing.Point(384, 0);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(144, 48);
			this.groupBox2.TabIndex = 4;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "コマンド";
			// 
			// HistoryPhotoForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.ClientSize = new System.Drawing.Size(538, 312);
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.labelCurrentDay);
			this.Controls.Add(this.panelPhoto);
			this.Controls.Add(this.panelGraph);
			this.Controls.Add(this.groupBox1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Name = "HistoryPhotoForm";
			this.Text = "体重履歴: ";
			this.groupBox1.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Besides the designer components, this releases the two Graphics objects taken in the
		/// constructor and in panelGraph_Paint.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
				graphics.Dispose();
				graphicsPhoto.Dispose();
			}
			base.Dispose( disposing );
		}


		/// <summary>
		/// Rereads the picker and both combo boxes, then rebuilds both day tables before redrawing.
		/// </summary>
		private void buttonUpdate_Click(object sender, System.EventArgs e)
		{
			InitWeight();
			InitPhoto();
			UpdateGraphics();
		}

		private void panelGraph_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			// The panel may have been scaled to the font since the constructor took its Graphics,
			// so the old one is released and a new one taken.
			this.graphics.Dispose();
			this.graphics = this.panelGraph.CreateGraphics();
			UpdateGraphics();
		}

		private void panelGraph_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			//マウスの座標と値を取得
			int x = e.X;
			int y = e.Y;
			
			//日数を取得
			int dayMax = GetDayLength();

			//描画比率を取得
			double dx = this.panelGraph.Width/dayMax;
			double dy = (double)this.panelGraph.Height/weightMax;

			//現在日数
			int tempCurrentDay = 0;

			// With Width 365 and Week, dx is 365/7 = 52 after integer division; for x=105, After
			// gives (105-1)/52 = 2, and Before gives 7-(int)(158/52) = 4, matching DrawGraph's bar
			// positions.
			if(this.drawRange == DrawRange.After)
				tempCurrentDay = (int)(((double)x-1)/dx);
			else
				tempCurrentDay = (int)(dayMax-(int)(((double)x+(dx+1))/dx));
			
			//更新要求
			if(tempCurrentDay != this.currentDay)
			{
				// The panels are redrawn only when the hovered day changes, not on every pixel the
				// mouse moves.
				this.currentDay = tempCurrentDay;
				UpdateGraphics();
			}
		}

		/// <summary>
		/// weightMax is computed first because the draw helpers scale by it, and the border is
		/// drawn last so the bars cannot cover it; with no readings in the window, only the
		/// background and border are drawn, and the photo panel and date label keep their old
		/// content.
		/// </summary>
		private void UpdateGraphics()
		{
			this.weightMax = GetWeightMax();
			Brush backBrush = Brushes.LightGray;
			Pen borderPen   = Pens.BlueViolet;
			Rectangle window  = new Rectangle(0,0,this.panelGraph.Width-1,this.panelGraph.Height-1);
			graphics.FillRectangle(backBrush, window);
			if(this.visibleWeightHolder.Count > 0)
			{
				DrawBackLines(weightMax);
				DrawMaxValue(weightMax);
				DrawGraph(weightMax);
				DrawPhoto();
				DrawDate();
			}
			graphics.DrawRectangle(borderPen, window);
			this.panelGraph.Update();
		}


		private void DrawMaxValue(double weightMax)
		{
			// The maximum is cast to int, but GetWeightMax already returns a multiple of 10.
			string msg = String.Format("Max:{0}kg", (int)weightMax);
			Rectangle rect = new Rectangle(2,2,60,12);
			graphics.DrawString(msg, this.Font,Brushes.BlueViolet, rect);
		}

		/// <summary>
		/// Draws one horizontal line per 10 kg; with weightMax 80 and height 250 there are 8 lines,
		/// 31.25 px apart, the first on the bottom edge.
		/// </summary>
		private void DrawBackLines(double weightMax)
		{
			int lineCnt = (int)(weightMax/10);
			int x = 0;
			int y = 0;

			for(int lineIndex=0; lineIndex<lineCnt; lineIndex++)
			{
				x = this.panelGraph.Width;
				y = (int)(this.panelGraph.Height - lineIndex*10*((double)this.panelGraph.Height/weightMax));
				graphics.DrawLine(Pens.LightCyan, 0, y, x, y);
			}
		}

		private void DrawDate()
		{
			DateTime currentDate;
			// Converts currentDay back to a calendar date, counting forward for After and backward
			// for Before.
			if(this.drawRange == DrawRange.After)
				currentDate = dateTimePickerStart.Value.AddDays(this.currentDay);
			else
				currentDate = dateTimePickerStart.Value.AddDays(-(this.currentDay));
			
			string dateStr = string.Format("{0}年{1}月{2}日", currentDate.Year, currentDate.Month, currentDate.Day);
			this.labelCurrentDay.Text = dateStr;
		}
		
		/// <summary>
		/// Bar heights are weight times Height/weightMax, and each bar rectangle extends below the
		/// panel, where it is clipped.
		/// </summary>
		private void DrawGraph(double weightMax)
		{
			int x = 0;
			int y = 0;

			int dayMax = GetDayLength();
			
			double dx = this.panelGraph.Width/dayMax;
			double dy = (double)this.panelGraph.Height/weightMax;
			
			Pen borderPen   = null;
			Brush brush     = null;

			foreach(int day in this.visibleWeightHolder.Keys)
			{
				// Day 0 is tested first, so the picker date keeps its colour even while hovered.
				if (day == 0)
				{
					brush   = Brushes.LightYellow;
					borderPen = Pens.DarkRed;
				}
				else if(day == this.currentDay)
				{
					brush   = Brushes.LightGoldenrodYellow;
					borderPen = Pens.DarkRed;
				}
				else
				{
					brush   = Brushes.AliceBlue;
					borderPen = Pens.BlueViolet;
				}

				double lineVal;
				Rectangle rect;
				
				if(this.drawRange == DrawRange.After)
				{
					lineVal = (double)this.visibleWeightHolder[day];
					x = (int)(day*dx + 1);
					y = (int)(dy*lineVal);
					rect = new Rectangle(x,this.panelGraph.Height-y,(int)dx,this.panelGraph.Height);
				}
				else
				{
					lineVal = (double)this.visibleWeightHolder[day];
					// Before mirrors the axis: with dx 52, day 2 starts at x = 5*52-53 = 207, so
					// later offsets lie further left.
					x = (int)((dayMax-day)*dx-(dx+1));
					y = (int)(dy*lineVal);
					rect = new Rectangle(x,this.panelGraph.Height-y,(int)dx,this.panelGraph.Height);
				}
				
				// At widths that leave a column one pixel wide or less, such as Year (365 days) on
				// a 365-px panel, bars become single vertical lines.
				if (dx > 1)
				{
					graphics.FillRectangle(brush,rect);
					graphics.DrawRectangle(borderPen, rect);
				}
				else
				{
					graphics.DrawLine(borderPen, x, this.panelGraph.Height-y, x, this.panelGraph.Height);
				}
			}
		}

		/// <summary>
		/// Stacks the hovered day's thumbnails top-down, each centred horizontally with 5 px gaps;
		/// unused array slots are null and skipped.
		/// </summary>
		private void DrawPhoto()
		{
			int x = 0;
			int y = 5;
			graphicsPhoto.Clear(Control.DefaultBackColor);
			
			if(this.visiblePhotoHolder.Contains(this.currentDay))
			{
				BitmapArray bArray = (BitmapArray)this.visiblePhotoHolder[this.currentDay];

				foreach(Bitmap bm in bArray.GetAll())
					if(bm != null)
					{
						x = (this.panelPhoto.Width-bm.Width)/2;
						graphicsPhoto.DrawImage(bm, x, y);
						y += bm.Height+5;
					}
			}
			
			this.panelPhoto.Update();
			
		}

		/// <summary>
		/// Photos without a cached thumbnail get one made and saved with the photo's write time
		/// copied, so later runs read the same date from the thumbnail alone; files that are not
		/// images give null and are skipped, and of photos sharing one write time only the first is
		/// kept.
		/// </summary>
		private void LoadPhoto()
		{
			this.photoHolder = new Hashtable();
			if(!Directory.Exists(PHOTO_DIR))
				Directory.CreateDirectory(PHOTO_DIR);

			if(!Directory.Exists(THUMBNAIL_DIR))
				Directory.CreateDirectory(THUMBNAIL_DIR);
			
			string[] files = Directory.GetFiles(PHOTO_DIR);
			string[] thumbs = Directory.GetFiles(THUMBNAIL_DIR);
			
			foreach(string file in files)
			{
				// The thumbnail is the one whose file name, without extension, is the photo's.
				int index = FindElement(thumbs, Path.GetFileNameWithoutExtension(file));
				Bitmap bitmap = null;
				DateTime date;
				if(index < 0)
				{
					bitmap = CreateBitmap(file);
					date = File.GetLastWriteTime(file);
					if(bitmap != null)
					{
						string filePath = Path.Combine(THUMBNAIL_DIR, Path.GetFileNameWithoutExtension(file)+".jpg");
						bitmap.Save(filePath, ImageFormat.Jpeg);
						File.SetLastWriteTime(filePath, date);
					}
					
				}
				else
				{	
					bitmap = CreateBitmap(thumbs[index]);
					date = File.GetLastWriteTime(thumbs[index]);
				}

				if(!photoHolder.Contains(date) && bitmap != null)
					photoHolder.Add(date, bitmap);
			}


		}

		/// <summary>
		/// Linear search by file name without extension; returns the first match or -1.
		/// </summary>
		private int FindElement(string[] array, string targetStr)
		{
			int ret = -1;
			for(int index = 0; index<array.Length; index++)
			{
				if(Path.GetFileNameWithoutExtension(array[index]) == targetStr)
				{
					ret = index;
					break;
				}
			}
			return ret;
		}

		/// <summary>
		/// Mirrors InitWeight's offset mapping for photos; for example, with Before, a picker date
		/// of the 10th and a photo from the 7th, the photo lands on offset 3.
		/// </summary>
		private void InitPhoto()
		{
			this.visiblePhotoHolder = new Hashtable();
			DateTime startDate = dateTimePickerStart.Value.Date;
			TimeSpan tempSpan = new TimeSpan(GetDayLength(),0,0,0,0);

			foreach(DateTime date in this.photoHolder.Keys)
			{
				long timeSpan = 0;
				
				if (this.drawRange == DrawRange.After)
					timeSpan = date.Date.Ticks - startDate.Ticks;
				else
					timeSpan = startDate.Ticks - date.Date.Ticks;

				// Both bounds are inclusive, so a Week window accepts offsets 0 through 7.
				if(timeSpan >= 0 && timeSpan <= tempSpan.Ticks)
				{
					int days = (int)(timeSpan/TimeSpan.TicksPerDay);
					if(!this.visiblePhotoHolder.Contains(days))
					{
						BitmapArray bArray = new BitmapArray(DEFAULT_PHOTO_COUNT, (Bitmap)this.photoHolder[date]);
						this.visiblePhotoHolder.Add(days, bArray);
					}
					else
					{
						BitmapArray bArray = (BitmapArray)this.visiblePhotoHolder[days];
						// When the day already holds DEFAULT_PHOTO_COUNT photos, Add returns false
						// and this photo is not shown.
						if(bArray.Add((Bitmap)this.photoHolder[date]))
							this.visiblePhotoHolder[days] = bArray;
					}
						
				}
				
			}
		}

		private Bitmap CreateBitmap(string file)
		{
			Bitmap bitmap = null;
			if(File.Exists(file))
			{
				// The pattern only checks the end of the path, ignoring case, so any file not
				// ending in one of the four image extensions yields null.
				Regex r = new Regex(HistoryPhotoForm.DEFAULT_PHOTO_EXTENSION, RegexOptions.IgnoreCase);
				Match m = r.Match(file);
				if(m.Success)
				{
					try
					{
						Bitmap srcBm = (Bitmap)Bitmap.FromFile(file);
						int cx = HistoryPhotoForm.DEFAULT_PHOTO_WIDTH;
						// Height is scaled by the same ratio as the width, for example 3000 *
						// (100/4000) = 75.
						int cy = (int)(srcBm.Height*((double)cx/srcBm.Width));
						bitmap = new Bitmap(srcBm, cx, cy);
						// The full-size image is released at once, so the photo file is not held.
						srcBm.Dispose();
					}
					catch
					{
						Thread.Sleep(1);
					}
				}
			}
			return bitmap;
		}

		/// <summary>
		/// The tables are rebuilt before export so that the file matches what the graph now shows.
		/// </summary>
		private void buttonExport_Click(object sender, System.EventArgs e)
		{
			InitWeight();
			InitPhoto();
			UpdateGraphics();
			SaveFileDialog dialog = new SaveFileDialog();
			dialog.InitialDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.DesktopDirectory);
			dialog.Filter = "csv file (*.csv)|*.csv";	
			dialog.RestoreDirectory = true;

			if(dialog.ShowDialog()==DialogResult.OK)
			{
				string[] lines = GetWeightArray();
				ExportWeightArray(dialog.FileName, lines);
			}
		}
		
		private string[] GetWeightArray()
		{
			// Slots are indexed by day offset; days with no reading stay null and the writer skips
			// them.
			string[] lines = new string[GetDayLength()];
			DateTime currentDate;
			foreach(int day in this.visibleWeightHolder.Keys)
			{
				
				if(this.drawRange == DrawRange.After)
					currentDate = dateTimePickerStart.Value.AddDays(day);
				else
					currentDate = dateTimePickerStart.Value.AddDays(-day);

				// Offset GetDayLength() passes InitWeight's inclusive bound but has no slot here,
				// so it is not exported.
				if(day < lines.Length)
					lines[day] = string.Format("{0},{1}", currentDate.ToShortDateString(), visibleWeightHolder[day]);
			}

			return lines;
		}

		private void ExportWeightArray(string filename, string[] lines)
		{
			System.IO.StreamWriter sw = null;
			try
			{
				// Overwrites any existing file and writes it in code page 932; any error is
				// reported in a message box, and the writer is still closed.
				sw = new System.IO.StreamWriter(filename, false, System.Text.Encoding.GetEncoding(932));
				sw.WriteLine(",{0}", HistoryPhotoForm.EXPORT_COLUMN_TITLE);
				foreach(string line in lines)
					if(line != "" && line != null)
						sw.WriteLine(line);
			}
			catch(Exception e)
			{
				MessageBox.Show(e.Message);
			}
			finally
			{
				if(sw != null)
					sw.Close();
			}

		}

		/// <summary>
		/// The combo indices are cast straight to the enums, so item order must match the enum
		/// values; an index of -1 falls through to 7 days in GetDayLength and counts as Before.
		/// When two readings share a calendar day, the first enumerated is kept.
		/// </summary>
		private void InitWeight()
		{
			this.drawSpan  = (DrawSpan)(this.comboBoxSpan.SelectedIndex);
			this.drawRange = (DrawRange)(this.comboBoxRange.SelectedIndex);

			this.visibleWeightHolder = new Hashtable();

			DateTime startDate = dateTimePickerStart.Value.Date;
			TimeSpan tempSpan = new TimeSpan(GetDayLength(),0,0,0,0);

			try
			{
				if(this.user.weightHolder.Count == 0)
					return;
				foreach(DateTime date in this.user.weightHolder.Keys)
				{
					long timeSpan = 0;
				
					if (this.drawRange == DrawRange.After)
						timeSpan = date.Date.Ticks - startDate.Ticks;
					else
						timeSpan = startDate.Ticks - date.Date.Ticks;

					if(timeSpan >= 0 && timeSpan <= tempSpan.Ticks)
					{
						int days = (int)(timeSpan/TimeSpan.TicksPerDay);

						if(!this.visibleWeightHolder.Contains(days))
							this.visibleWeightHolder.Add(days, this.user.weightHolder[date]);
					}	
				}
			}
			catch(Exception)
			{
				Thread.Sleep(1);
			}

		}

		/// <summary>
		/// Month is a fixed 31 days regardless of the calendar month.
		/// </summary>
		private int GetDayLength()
		{
			int dayMax = 0;
			switch(this.drawSpan)
			{
				case DrawSpan.Week:
					dayMax = 7;
					break;
				case DrawSpan.Month:
					dayMax = 31;
					break;
				case DrawSpan.Year:
					dayMax = 365;
					break;
				default:
					dayMax = 7;
					break;
			}
			return dayMax;
		}

		/// <summary>
		/// Rounds up to the next multiple of 10 above the maximum: 72.5 gives 80, exactly 70 also
		/// gives 80, and no readings give 10.
		/// </summary>
		private int GetWeightMax()
		{
			double max = 0;
			int newMax = 0;

			foreach(double weight in this.visibleWeightHolder.Values)
				if(max < weight)
					max = weight;

			newMax = ((int)(max/10))*10+10;

			return newMax;
		}

		private enum DrawSpan
		{
			Week  = 0,
			Month = 1,
			Year  = 2
		}

		private enum DrawRange
		{
			Before = 0,
			After  = 1
		}

		/// <summary>
		/// Fixed-capacity holder filled from the front; GetAll returns the whole array, including
		/// empty null slots.
		/// </summary>
		private class BitmapArray
		{
			
			private Bitmap[] bitmaps;
			public int cnt = 0;
			public int cntMax = 0;
			
			public BitmapArray(int cntMax, Bitmap bitmap)
			{
				this.cntMax = cntMax;
				bitmaps = new Bitmap[cntMax];
				bitmaps[0] = bitmap; 
				cnt++;
			}
			public bool Add(Bitmap bitmap)
			{
				bool ret;
				if(cnt < cntMax)
				{
					bitmaps[cnt] = bitmap;
					cnt++;
					ret = true;
				}
				else
					ret = false;

				return ret;
			}

			public Bitmap[] GetAll() {return bitmaps;}
		}
	}
}
