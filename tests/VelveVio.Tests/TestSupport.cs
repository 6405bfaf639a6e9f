using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using VelveVio.DAL;

namespace VelveVio.Tests
{
    // Helpers the test classes share.
    static class TestSupport
    {
        /// <summary>
        /// Lets Get and Click reach the windows' private fields and handlers. Static members are
        /// not included.
        /// </summary>
        public const BindingFlags Any = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;

        // SqlDbLayer keeps one connection for the process: drop it so that the next call opens BaseRepository.ConnectionString.
        public static void ResetConnection()
        {
            FieldInfo instance = typeof(SqlDbLayer).GetField("m_Instance", BindingFlags.NonPublic | BindingFlags.Static);
            ((SqlDbLayer)instance.GetValue(null))?.Dispose();
            instance.SetValue(null, null);
        }

        /// <summary>
        /// GetField returns null for an unknown name, so a misspelt field fails with a
        /// NullReferenceException rather than a clear message.
        /// </summary>
        public static T Get<T>(object form, string name) => (T)form.GetType().GetField(name, Any).GetValue(form);

        // Runs answer on the next modal window (dialog or message box) once it is open.
        public static void OnModal(Action<Form> answer)
        {
            // A Windows Forms timer ticks on the UI thread, so it fires while the modal window's
            // own message loop runs and can act on it from inside the blocking call.
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                // The last open modal is the newest, so a message box over a dialog is chosen
                // before the dialog. Returning keeps polling until one opens.
                Form modal = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal);
                if (modal == null) return;
                // Dispose before answering, so a modal opened inside answer (a message box over a
                // dialog) is left to its own OnModal rather than caught twice.
                timer.Dispose();
                answer(modal);
            };
            timer.Start();
        }

        // Closes the next message box, adding its text to messages.
        public static void AnswerMessage(List<string> messages) => OnModal(box => { messages.Add(Get<string>(box, "msgbox_text")); box.Close(); });

        // Stops the main window's scheduler and timers, which would go on polling the next test's database, and disposes it.
        public static void DisposeWindow(VelveVio window)
        {
            Get<Timer>(window, "tmrTaskExe").Enabled = Get<Timer>(window, "tmrServiceStatus").Enabled = false;
            MelneRia.TaskScheduler scheduler = Get<MelneRia.TaskScheduler>(window, "_taskScheduler");
            if (scheduler != null) scheduler.Enabled = false;
            window.Dispose();
        }
    }
}
