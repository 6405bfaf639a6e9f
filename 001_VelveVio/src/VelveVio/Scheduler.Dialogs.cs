/*
 * Applies the results of modal dialogs opened from the job editor. Each handler shows a dialog,
 * reads its result after it closes, and copies that result into the shared Task or the filter
 * lists. The remote agent settings are applied only when an IP address came back, the thread count
 * only when it is positive, and patterns only when they are not blank.
 */
using System;
using FileAccess = System.IO.FileAccess;
using System.Windows.Forms;

namespace VelveVio
{
	public partial class Scheduler : Form
	{
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Event Handler Callback Functions

		private void lnkRemoteAgent_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			RemoteAgentSetting remoteAgentSetting = new RemoteAgentSetting(Task);
			remoteAgentSetting.ShowDialog();

			// An empty IpAddress counts as cancel, so Task keeps its earlier agent settings.
			if (!string.IsNullOrEmpty(remoteAgentSetting.IpAddress)) {
				Task.IpAddress = remoteAgentSetting.IpAddress;
				Task.Port = remoteAgentSetting.Port;
				Task.MinBlockSizeKB = remoteAgentSetting.MinBlockSizeKB;
				// Convert.ToInt16 stores true as 1 and false as 0.
				Task.UseCompression = Convert.ToInt16(remoteAgentSetting.UseCompression);
				Task.UseEncryption = Convert.ToInt16(remoteAgentSetting.UseEncryption);
				btnNetworkSettings.Text = "IP: " + Convert.ToString(Task.IpAddress) + " Port: " + Convert.ToString(Task.Port);
			}
		}

		private void chkRemoteAgent_CheckedChanged(object sender, EventArgs e)
		{
			btnNetworkSettings.Visible = chkUseRemoteBlockCopy.Checked;
		}

		private void btnThreadCount_Click(object sender, EventArgs e)
		{
			int maxThreadCount = 0;
			// Text that does not parse, such as "abc", leaves maxThreadCount at 0, which is passed
			// to the dialog.
			int.TryParse(txtNoOfConcurrentFileCopy.Text, out maxThreadCount);

			TaskConcurrency objTaskConDlg = new TaskConcurrency(maxThreadCount);
			objTaskConDlg.ShowDialog(this);

			//if selected a number of threads, then set it on the dialog
			if (objTaskConDlg.ThreadValue > 0)
			{
				txtNoOfConcurrentFileCopy.Text = Convert.ToString(objTaskConDlg.ThreadValue);
			}
		}

		private void btnAddFolder_Click(object sender, EventArgs e)
		{
			FileForm objFileForm = new FileForm();
			objFileForm.DialogBoxType = global::VelveVio.DAL.Enums.DialogType.Folder;
			objFileForm.ShowDialog(this);

			// FileName is read before Dispose. Trimming makes "  *.tmp " become "*.tmp", and turns
			// whitespace-only input into the empty string that skips the add.
			string sPath = objFileForm.FileName.Trim();
			objFileForm.Dispose();

			if (sPath.Length > 0)
			{
				// New patterns start as Include; the user can switch them to Exclude in the grid.
				AddToLookup(sPath, "Folder", "Include");
			}
		}

		private void btnAddFile_Click(object sender, EventArgs e)
		{
			FileForm objFileForm = new FileForm();
			objFileForm.DialogBoxType = global::VelveVio.DAL.Enums.DialogType.File;
			objFileForm.ShowDialog(this);
			string sPath = objFileForm.FileName.Trim();
			objFileForm.Dispose();

			if (sPath.Length > 0)
			{
				AddToLookup(sPath, "File", "Include");
			}

		}
		#endregion
	}
}
