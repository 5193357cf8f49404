using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace PhidgetHealth
{
	/// <summary>
	/// Lists every reading of the user. Pressing Delete removes the selected rows from the list and
	/// from the user's readings.
	/// </summary>
	public class ListForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.ColumnHeader columnHeaderDate;
		private System.Windows.Forms.ColumnHeader columnHeaderWeight;
		private System.Windows.Forms.ListView listViewWeight;

		public User user;
		private System.ComponentModel.Container components = null;

		public ListForm(User user)
		{
			InitializeComponent();
			this.user = user;
			this.Text = "体重履歴: " +user.name;
			InitList();
		}

		#region Windows フォーム デザイナで生成されたコード 
		private void InitializeComponent()
		{
			this.listViewWeight = new System.Windows.Forms.ListView();
			this.columnHeaderDate = new System.Windows.Forms.ColumnHeader();
			this.columnHeaderWeight = new System.Windows.Forms.ColumnHeader();
			this.SuspendLayout();
			// 
			// listViewWeight
			// 
			this.listViewWeight.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																							 this.columnHeaderDate,
																							 this.columnHeaderWeight});
			this.listViewWeight.GridLines = true;
			this.listViewWeight.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.listViewWeight.Location = new System.Drawing.Point(8, 8);
			this.listViewWeight.Name = "listViewWeight";
			this.listViewWeight.Size = new System.Drawing.Size(224, 304);
			this.listViewWeight.Sorting = System.Windows.Forms.SortOrder.Descending;
			this.listViewWeight.TabIndex = 17;
			this.listViewWeight.View = System.Windows.Forms.View.Details;
			this.listViewWeight.KeyDown += new System.Windows.Forms.KeyEventHandler(this.listViewWeight_KeyDown);
			// 
			// columnHeaderDate
			// 
			this.columnHeaderDate.Text = "日付/時刻";
			this.columnHeaderDate.Width = 132;
			// 
			// columnHeaderWeight
			// 
			this.columnHeaderWeight.Text = "体重(kg)";
			this.columnHeaderWeight.Width = 63;
			// 
			// ListForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.ClientSize = new System.Drawing.Size(242, 320);
			this.Controls.Add(this.listViewWeight);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Name = "ListForm";
			this.Text = "体重履歴:";
			this.ResumeLayout(false);

		}
		#endregion

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitList()
		{
			foreach(DateTime date in this.user.weightHolder.Keys)
			{
				string dateStr = date.ToShortDateString() + " "+ date.ToShortTimeString();
				string[] subStr = new string[]{dateStr, ((double)(this.user.weightHolder[date])).ToString()};
				if(this.listViewWeight.Items.Count == 1 && this.listViewWeight.Items[0].SubItems[0].Text == "")
					this.listViewWeight.Items[0] = new ListViewItem(subStr);
				else
					this.listViewWeight.Items.Add(new ListViewItem(subStr));

			}
		}

		private void listViewWeight_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if(e.KeyCode == Keys.Delete)
			{
				int[] indices = new int[this.listViewWeight.SelectedIndices.Count];
				this.listViewWeight.SelectedIndices.CopyTo(indices, 0);
				Array.Sort(indices);
				// Removes rows from the highest index down so earlier removals do not shift the
				// rows still to be removed.
				for(int i = indices.Length-1; i >= 0; i--)
				{
					int index = indices[i];
					// The text holds the date and time without seconds, so a stored reading is
					// removed only when its key equals this value exactly.
					DateTime date = DateTime.Parse(this.listViewWeight.Items[index].SubItems[0].Text);
				
					if(this.listViewWeight.Items[index] != null)
					{
						if(this.user.weightHolder.Contains(date))
							this.user.weightHolder.Remove(date);
						
						this.listViewWeight.Items.RemoveAt(index);
					}
				}
			}
		}

	}
}
