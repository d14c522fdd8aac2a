/*
 * A Windows Forms dialog that lists up to ten names and scores for one difficulty, read from and
 * saved to the current user's registry, and asks for a name when a new score ranks. Show loads the
 * table, finds the new score's rank by walking up from the bottom, and opens the form. onOK then
 * shifts the lower entries down, stores the new one and writes the whole table back. The place
 * field carries the pending rank from Show to onOK and is reset to -1 once used, so a second OK
 * closes the form.
 */
using System;
using System.Windows.Forms;
using Microsoft.Win32;

namespace CubeTris {
	public class HighScores : Form {
		/// <summary>
		/// True from Show until OnClosed runs.
		/// </summary>
		public bool Active=false;
		private string[] names=new string[10];
		private long[] scores=new long[10];
		private int count=0;
		/// <summary>
		/// Zero-based rank the new score would take, or -1 when it makes no entry or has already
		/// been entered.
		/// </summary>
		private int place=-1;
		private long score;
		private string keyName;
		private ListBox table=new ListBox();
		private Label askLabel=new Label();
		private TextBox nameBox=new TextBox();
		private Button okButton=new Button();

		public HighScores() {
			this.FormBorderStyle=FormBorderStyle.FixedDialog;
			this.MaximizeBox=false;
			this.StartPosition=FormStartPosition.CenterScreen;
			this.ClientSize=new System.Drawing.Size(280,235);
			table.SetBounds(10,10,260,150);
			askLabel.SetBounds(10,170,260,20);
			nameBox.SetBounds(10,200,170,20);
			okButton.Text="OK";
			okButton.SetBounds(190,198,80,25);
			okButton.Click+=new EventHandler(this.onOK);
			this.AcceptButton=okButton;
			this.Controls.AddRange(new Control[] {table,askLabel,nameBox,okButton});
		}

		// Shows the table of the ten best scores of this difficulty, kept under Software\regtitle,
		// and asks for a name when the score is good enough for it.
		public void Show(string regtitle,long score,int diff) {
			this.Text="High Scores : "+CubeTrisWindow.getDiffString(diff);
			this.keyName=@"Software\"+regtitle+@"\HighScores"+diff;
			this.score=score;
			loadTable();
			// Start below the last entry and move up past every stored score strictly lower than
			// the new one, so a tie keeps the older entry ahead; e.g. scores 900, 500, 300 and a
			// new 500 stop at place 2.
			place=count;
			while(place>0 && scores[place-1]<score)
				place--;
			// With ten entries and a score not above the tenth, place stays 10 and becomes -1
			// here.
			if(place>9) place=-1;
			askLabel.Text="Your score : "+score+". Enter your name:";
			askLabel.Visible=nameBox.Visible=(place>-1);
			showTable();
			Active=true;
			Show();
		}

		private void onOK(object sender,EventArgs e) {
			if(place<0) {
				Close();
				return;
			}
			string name=nameBox.Text.Trim();
			if(name.Length==0) {
				nameBox.Focus();
				return;
			}
			// Shift entries from place down by one; starting at min(count,9) lets a full table
			// drop its tenth entry, since index 9 takes index 8's value.
			for(int i=Math.Min(count,9);i>place;i--) {
				names[i]=names[i-1];
				scores[i]=scores[i-1];
			}
			names[place]=name;
			scores[place]=score;
			count=Math.Min(count+1,10);
			place=-1;
			saveTable();
			askLabel.Visible=nameBox.Visible=false;
			showTable();
		}

		private void showTable() {
			table.Items.Clear();
			for(int i=0;i<count;i++)
				table.Items.Add((i+1)+". "+names[i]+" : "+scores[i]);
		}

		private void loadTable() {
			count=0;
			RegistryKey key=Registry.CurrentUser.OpenSubKey(keyName);
			if(key==null) return;
			// Entries are read as Name0/Score0 onward and stop at the first missing name; a stored
			// score that is not a number makes long.Parse throw.
			while(count<10 && key.GetValue("Name"+count)!=null) {
				names[count]=key.GetValue("Name"+count).ToString();
				scores[count]=long.Parse(key.GetValue("Score"+count).ToString());
				count++;
			}
			key.Close();
		}

		private void saveTable() {
			RegistryKey key=Registry.CurrentUser.CreateSubKey(keyName);
			for(int i=0;i<count;i++) {
				key.SetValue("Name"+i,names[i]);
				// Scores are saved as strings and parsed back into longs by loadTable.
				key.SetValue("Score"+i,scores[i].ToString());
			}
			key.Close();
		}

		protected override void OnClosed(EventArgs e) {
			Active=false;
			base.OnClosed(e);
		}
	}
}
