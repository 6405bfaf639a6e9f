/*
 * Edits a job's recurrence in a dialog built entirely in code. It returns a changed copy rather
 * than altering the object passed in. Controls are named from enum values, such as rbDAILY, "chk"
 * plus a day name, or rbENDBY, because the shared Function helpers find and set them by name. Fill
 * pushes a stored recurrence into the controls. On OK, OnFormClosed reads them back into a clone
 * of the original, or into a new record when there was none; on cancel, TaskRecurrence stays the
 * object passed in.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using VelveVio.Common;
using VelveVio.DAL;

namespace VelveVio
{
    /// <summary>
    /// Edits a job's recurrence: pattern and interval (Enums.Recur), week days (Enums.WeekDays), first run and
    /// range (Enums.RecurType; RecurTypeCondition holds the number of runs or the end date as MM-dd-yyyy).
    /// Function.GetControlValue reads the values from the control names.
    /// </summary>
    public class Recurrence : Form
    {
        private readonly Panel pnlRecurrencePattern = new Panel { Name = "pnlRecurrencePattern", Left = 10, Top = 10, Width = 110, Height = 100 };
        private readonly Panel pnlWeekly = new Panel { Name = "pnlWeekly", Left = 130, Top = 40, Width = 330, Height = 50 };
        private readonly GroupBox gbRangeOfRecurrence = new GroupBox { Name = "gbRangeOfRecurrence", Text = "Range", Left = 10, Top = 150, Width = 450, Height = 100 };
        private readonly NumericUpDown numInterval = new NumericUpDown { Left = 180, Top = 10, Width = 60, Minimum = 1, Maximum = 999 };
        private readonly NumericUpDown numOccurrences = new NumericUpDown { Left = 160, Top = 44, Width = 60, Minimum = 1, Maximum = 999 };
        private readonly DateTimePicker dtpStartDate = new DateTimePicker { Left = 80, Top = 116, Width = 150 };
        private readonly DateTimePicker dtpStartTime = new DateTimePicker { Left = 240, Top = 116, Width = 110, Format = DateTimePickerFormat.Time, ShowUpDown = true };
        private readonly DateTimePicker dtpEndBy = new DateTimePicker { Left = 160, Top = 70, Width = 150 };
        /// <summary>
        /// Kept so that a cancelled dialog returns it untouched and an accepted one starts from its
        /// clone.
        /// </summary>
        private readonly TaskRecurrence original;

        /// <summary>The recurrence set; the one passed in when the dialog is cancelled.</summary>
        public TaskRecurrence TaskRecurrence { get; private set; }

        public Recurrence(TaskRecurrence taskRecurrence)
        {
            TaskRecurrence = original = taskRecurrence;
            int y = 0;
            // y is incremented inside the initializer, so the first button gets Top 0 and Checked,
            // because y is already 1 when Checked is evaluated; the rest get Top 24, 48 and 72.
            // DAILY is therefore the default when nothing is filled in.
            foreach (Enums.Recur recur in new[] { Enums.Recur.DAILY, Enums.Recur.WEEKLY, Enums.Recur.MONTHLY, Enums.Recur.YEARLY })
                pnlRecurrencePattern.Controls.Add(new RadioButton { Name = "rb" + recur, Text = recur.GetDescription(), Top = y++ * 24, Width = 100, Checked = y == 1 });
            int x = 0;
            // Days go four to a row, 80 pixels apart: the fifth day (x = 4) lands at Left 0, Top
            // 24. Each label is the first three letters of the enum name.
            foreach (Enums.WeekDays day in Enum.GetValues(typeof(Enums.WeekDays)))
                pnlWeekly.Controls.Add(new CheckBox { Name = "chk" + day, Text = day.ToString().Substring(0, 3), Left = (x % 4) * 80, Top = (x++ / 4) * 24, Width = 75 });
            gbRangeOfRecurrence.Controls.AddRange(new Control[] {
                new RadioButton { Name = "rbNOENDDATE", Text = "No end date", Left = 10, Top = 18, Width = 140, Checked = true },
                new RadioButton { Name = "rbENDAFTEROCCURANCE", Text = "End after (runs)", Left = 10, Top = 44, Width = 140 }, numOccurrences,
                new RadioButton { Name = "rbENDBY", Text = "End by", Left = 10, Top = 70, Width = 140 }, dtpEndBy });
            Button btnOk = new Button { Text = "OK", Left = 290, Top = 260, Width = 80, DialogResult = DialogResult.OK };
            Button btnCancel = new Button { Text = "Cancel", Left = 380, Top = 260, Width = 80, DialogResult = DialogResult.Cancel };
            Controls.AddRange(new Control[] { pnlRecurrencePattern, new Label { Text = "Every", Left = 130, Top = 14, Width = 45 }, numInterval,
                pnlWeekly, new Label { Text = "Start", Left = 10, Top = 120, Width = 60 }, dtpStartDate, dtpStartTime, gbRangeOfRecurrence, btnOk, btnCancel });
            AcceptButton = btnOk;
            CancelButton = btnCancel;
            ClientSize = new System.Drawing.Size(470, 294);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            Text = Singleton.applicationName + " - Recurrence";
            if (taskRecurrence != null) Fill(taskRecurrence);
        }

        private void Fill(TaskRecurrence recurrence)
        {
            int value;
            // Recur and RecurType are stored as numeric text; the number is cast to the enum, and
            // its name, upper-cased, rebuilds the button name. Text that does not parse leaves the
            // default buttons checked.
            if (int.TryParse(recurrence.Recur, out value))
                Function.SetRadioButton(pnlRecurrencePattern, ("rb" + (Enums.Recur)value).ToUpper());
            if (int.TryParse(recurrence.RecurType, out value))
                Function.SetRadioButton(gbRangeOfRecurrence, ("rb" + (Enums.RecurType)value).ToUpper());
            // A null RecurValue is passed on as empty text instead of null.
            Function.SetCheckBox(pnlWeekly, Function.GetCheckBox("WeekDays", recurrence.RecurValue ?? ""));
            // Clamped because NumericUpDown.Value throws outside 1–999, e.g. a stored 0 shows as
            // 1.
            numInterval.Value = Math.Max(numInterval.Minimum, Math.Min(numInterval.Maximum, recurrence.Interval));
            // One stored value feeds both pickers: the first shows its date, the second its time
            // of day.
            dtpStartDate.Value = dtpStartTime.Value = recurrence.StartTime;
            // RecurType "1" is the run-count range and "2" the end-date range, matching what
            // OnFormClosed writes; a count below 1 is raised to 1, the box's minimum.
            if (recurrence.RecurType == "1" && int.TryParse(recurrence.RecurTypeCondition, out value)) numOccurrences.Value = Math.Max(1, value);
            DateTime endBy;
            // The end date is parsed with the same invariant MM-dd-yyyy format it is written in;
            // any other text leaves the picker at its default.
            if (recurrence.RecurType == "2" && DateTime.TryParseExact(recurrence.RecurTypeCondition, "MM-dd-yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out endBy))
                dtpEndBy.Value = endBy;
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            if (DialogResult == DialogResult.OK)
            {
                // Cloning keeps the caller's object unchanged by this dialog; a null original
                // yields a new record marked IsNew and stamped with the current Windows user.
                TaskRecurrence recurrence = original != null ? (TaskRecurrence)original.Clone() : new TaskRecurrence { IsNew = true, CreatedBy = Environment.UserName };
                recurrence.Recur = Function.GetControlValue("RadioButton", pnlRecurrencePattern, "pnlRecurrencePattern");
                recurrence.RecurValue = Function.GetControlValue("CheckBox", pnlWeekly, "pnlWeekly");
                recurrence.Interval = (int)numInterval.Value;
                recurrence.RecurStartDate = dtpStartDate.Value.Date;
                // The date comes from one picker and the time of day from the other, e.g. a chosen
                // day at 14:30 gives that day 14:30; EndTime receives the same value.
                recurrence.StartTime = recurrence.EndTime = dtpStartDate.Value.Date + dtpStartTime.Value.TimeOfDay;
                recurrence.RecurType = Function.GetControlValue("RadioButton", gbRangeOfRecurrence, "gbRangeOfRecurrence");
                // The condition depends on the chosen range: "1" stores the run count, e.g. "5";
                // "2" stores the end date in invariant MM-dd-yyyy; anything else stores an empty
                // string.
                recurrence.RecurTypeCondition = recurrence.RecurType == "1" ? numOccurrences.Value.ToString()
                    : recurrence.RecurType == "2" ? dtpEndBy.Value.ToString("MM-dd-yyyy", CultureInfo.InvariantCulture) : "";
                recurrence.ModifiedBy = Environment.UserName;
                recurrence.ModifiedOn = DateTime.Now;
                TaskRecurrence = recurrence;
            }
            base.OnFormClosed(e);
        }
    }
}
