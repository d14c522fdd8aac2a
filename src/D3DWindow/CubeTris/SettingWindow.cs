/*
 * A settings dialog that picks one of six difficulty levels and turns sound on or off, then hands
 * both choices to the owning CubeTrisWindow when OK is pressed. Quit instead passes difficulty -1
 * to that window and applies no sound setting. The sound box starts from the registry value read
 * by readSound, and the difficulty list starts at index 2 unless setDiff changes it.
 */
using System;
using System.Windows.Forms;
using Microsoft.Win32;

namespace CubeTris {
	public class SettingWindow : Form {
		private CubeTrisWindow frm;
		private ComboBox diffBox=new ComboBox();
		private CheckBox soundBox=new CheckBox();
		private Button okButton=new Button();
		private Button quitButton=new Button();

		public SettingWindow(CubeTrisWindow frm) {
			this.frm=frm;
			this.Text="CubeTris! Settings";
			this.FormBorderStyle=FormBorderStyle.FixedDialog;
			this.MaximizeBox=false;
			this.StartPosition=FormStartPosition.CenterScreen;
			this.ClientSize=new System.Drawing.Size(240,105);
			diffBox.DropDownStyle=ComboBoxStyle.DropDownList;
			for(int i=0;i<6;i++)
				diffBox.Items.Add(CubeTrisWindow.getDiffString(i));
			diffBox.SelectedIndex=2;
			diffBox.SetBounds(10,10,220,20);
			soundBox.Text="Sound";
			soundBox.Checked=readSound();
			soundBox.SetBounds(10,40,220,20);
			okButton.Text="OK";
			okButton.SetBounds(10,70,100,25);
			okButton.Click+=new EventHandler(this.onOK);
			quitButton.Text="Quit";
			quitButton.SetBounds(130,70,100,25);
			quitButton.Click+=new EventHandler(this.onQuit);
			this.AcceptButton=okButton;
			this.Controls.AddRange(new Control[] {diffBox,soundBox,okButton,quitButton});
		}

		public void setDiff(int value) {
			diffBox.SelectedIndex=value;
		}

		private bool readSound() {
			RegistryKey key=Registry.CurrentUser.OpenSubKey(@"Software\CubeTris");
			// Sound counts as on unless the key exists and its sound value is the string off, so a
			// missing key or value means on.
			bool on=(key==null || !"off".Equals(key.GetValue("sound")));
			if(key!=null) key.Close();
			return on;
		}

		private void onOK(object sender,EventArgs e) {
			frm.setDifficulty(diffBox.SelectedIndex);
			frm.setSound(soundBox.Checked);
			Close();
		}

		private void onQuit(object sender,EventArgs e) {
			frm.setDifficulty(-1);
			Close();
		}
	}
}
