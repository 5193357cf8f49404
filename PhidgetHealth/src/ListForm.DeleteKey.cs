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
	public partial class ListForm : System.Windows.Forms.Form
	{
		private void listViewHistory_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if(e.KeyCode == Keys.Delete)
			{
				int[] indices = new int[this.listViewHistory.SelectedIndices.Count];
				this.listViewHistory.SelectedIndices.CopyTo(indices, 0);
				Array.Sort(indices);
				// Removes rows from the highest index down so earlier removals do not shift the
				// rows still to be removed.
				for(int i = indices.Length-1; i >= 0; i--)
				{
					int index = indices[i];
					// The text is the reading's date.ToString(), which holds no fraction of a
					// second, so the reading is found by comparing that text.
					DateTime date = DateTime.MinValue;
					foreach(DateTime key in this.user.weightDates)
						if(key.ToString() == this.listViewHistory.Items[index].SubItems[0].Text)
							date = key;
				
					if(this.listViewHistory.Items[index] != null)
					{
						if(this.user.weightHolder.Contains(date))
							this.user.weightHolder.Remove(date);
						this.user.weightDates.Remove(date);
						
						this.listViewHistory.Items.RemoveAt(index);
					}
				}
			}
		}

	}
}
