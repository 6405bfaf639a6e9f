using System;
using FileAccess = System.IO.FileAccess;
using System.Windows.Forms;

namespace VelveVio
{
	public partial class Scheduler : Form
	{
		protected override void Dispose(bool disposing)
		{
			if (disposing && c8436ebf9bbb7168c0d011bf360cf39d9 != null) {
				c8436ebf9bbb7168c0d011bf360cf39d9.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Event Handler Callback Functions

		private void lnkRemoteAgent_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			RemoteAgentSetting remoteAgentSetting = new RemoteAgentSetting(cdec04d6a3cc87920979e4eb6268924f5);
			remoteAgentSetting.ShowDialog();

			if (!string.IsNullOrEmpty(remoteAgentSetting.IpAddress)) {
				cdec04d6a3cc87920979e4eb6268924f5.IpAddress = remoteAgentSetting.IpAddress;
				cdec04d6a3cc87920979e4eb6268924f5.Port = remoteAgentSetting.Port;
				cdec04d6a3cc87920979e4eb6268924f5.MinBlockSizeKB = remoteAgentSetting.MinBlockSizeKB;
				cdec04d6a3cc87920979e4eb6268924f5.UseCompression = Convert.ToInt16(remoteAgentSetting.UseCompression);
				cdec04d6a3cc87920979e4eb6268924f5.UseEncryption = Convert.ToInt16(remoteAgentSetting.UseEncryption);
				c91cb01cc8ef0a6cdf692ab2fb592b104.Text = "IP: " + Convert.ToString(cdec04d6a3cc87920979e4eb6268924f5.IpAddress) + " Port: " + Convert.ToString(cdec04d6a3cc87920979e4eb6268924f5.Port);
			}
		}

		private void chkRemoteAgent_CheckedChanged(object sender, EventArgs e)
		{
			c91cb01cc8ef0a6cdf692ab2fb592b104.Visible = c4278721564f45cec6e2ff295b17caead.Checked;
		}

		private void btnThreadCount_Click(object sender, EventArgs e)
		{
			int maxThreadCount = 0;
			int.TryParse(cf6f55c66f341b9fd545234a6b32c94de.Text, out maxThreadCount);

			TaskConcurrency objTaskConDlg = new TaskConcurrency(maxThreadCount);
			objTaskConDlg.ShowDialog(this);

			//if selected a number of threads, then set it on the dialog
			if (objTaskConDlg.ThreadValue > 0)
			{
				cf6f55c66f341b9fd545234a6b32c94de.Text = Convert.ToString(objTaskConDlg.ThreadValue);
			}
		}

		private void btnAddFolder_Click(object sender, EventArgs e)
		{
			FileForm objFileForm = new FileForm();
			objFileForm.DialogBoxType = VelveVio.DAL.Enums.DialogType.FolderDialog;
			objFileForm.ShowDialog(this);

			string sPath = objFileForm.FileName.Trim();

			if (sPath.Length > 0)
			{
				AddToGrid(sPath, "Folder", "Include");
			}
		}

		private void btnAddFile_Click(object sender, EventArgs e)
		{
			FileForm objFileForm = new FileForm();
			objFileForm.DialogBoxType = VelveVio.DAL.Enums.DialogType.FileDialog;
			objFileForm.ShowDialog(this);
			string sPath = objFileForm.FileName.Trim();

			if (sPath.Length > 0)
			{
				AddToGrid(sPath, "File", "Include");
			}

		}
		#endregion
	}
}
