/*
 * Declares, inside the partial Form that implements ISubscriptionCallback, a tab-selection enum
 * and delegate types whose signatures cover list rebuilding, FileCopyArg progress reports, button
 * enabling and visibility, and reloading tasks from a topic with a TaskData payload. No fields or
 * methods are defined here.
 */
using VelveVio.DAL;
using MelneRia;
using CyveDor;
using log4net;
using Microsoft.Win32;
using System;
using System.Management;
using System.Net.NetworkInformation;
using System.ServiceModel;
using System.Windows.Forms;
using VelveVio.BlockCopyEngine.RemotableObjects;
using System.Diagnostics.Eventing.Reader;
using System.Security.Principal;


namespace VelveVio
{
    public partial class VelveVio : Form, ISubscriptionCallback
    {
        #region Enum, Delegate

        /// <summary>
        /// Values are numbered implicitly from 0, so INFO is 0 and NONE is 4; reordering them
        /// changes any compared integer.
        /// </summary>
        public enum EnumSelectedTab
        {
            INFO,
            JOBS,
            STATUSLOG,
            CONFIGURATION,
            NONE
        };

        #region background task thread
        private delegate void RebuildListDelegate(bool isRefresh);

        /// <summary>
        /// Public, unlike the other delegates here, so code outside this form can declare handlers
        /// of this type.
        /// </summary>
        public delegate void ProgressUpdateHandler(FileCopyArg arg);

        private delegate void UpdateEventTextFromThreadDelegate();

        #endregion

        #region General
        private delegate void EnableTaskButtonsDelegate(bool isEnabled);

        private delegate void TaskButtonPanelVisibleDelegate(bool isVisible);
        #endregion

        #region Service Watch
        private delegate void ReloadSubscriptionTasksDelegate(string topic, Payload<TaskData> payload);

        private delegate void ReloadDetailTasksDelegate();
        #endregion

        #endregion
    }
}
