/*
 * Static helpers for a Windows Forms UI that move values between comma-separated strings of enum
 * numbers and the checked state of check boxes and radio buttons, and that style data grids.
 * Control names carry enum member names. GetCheckBox turns stored numbers into upper-case "CHK"
 * names for SetCheckBox, and GetControlValue strips the name prefix and parses the rest back into
 * enum numbers, so renaming a control breaks that round trip. The setters recurse through the
 * whole control tree, while GetControlValue and ClearControlValue look only at direct children.
 * SetDataGridView and the CellFormatting handler style the same grids, and the handler reuses one
 * cached bold font.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Globalization;
using System.Drawing;

namespace VelveVio
{
    public class Function
    {
        /// <summary>
        /// Builds zero-based positions of the checked items, e.g. "0,2,5", and returns an empty
        /// string when nothing is checked. IndexOf returns the first equal item, so duplicate items
        /// report the same position.
        /// </summary>
        public static string GetSelectedItems(CheckedListBox checkedListBox)
        {
            string indices = string.Empty;
            foreach (object itemChecked in checkedListBox.CheckedItems)
                indices += checkedListBox.Items.IndexOf(itemChecked) + ",";    // checkbox index
            // Drops the comma appended after the last index.
            return indices.EndsWith(",") ? indices.Remove(indices.Length - 1, 1) : indices;
        }
        /// <summary>
        /// Each get reads the repository again and returns a new dictionary; nothing is cached.
        /// </summary>
        public static Dictionary<string, string> MailSystemConfig
        {
            get
            {
                Dictionary<string, string> configItems = new Dictionary<string, string>();
                List<DAL.SystemConfig> systemConfigs = new DAL.VelveVioRepository().GetSystemConfig("", false);
                foreach (DAL.SystemConfig item in systemConfigs)
                {
                    // The prefix test is case-sensitive, while the key stored below is upper-cased
                    // and trimmed, so two names differing only in case would make Add throw on a
                    // duplicate key.
                    if (item.Name.StartsWith("Mail"))
                    {
                        configItems.Add(item.Name.ToUpper().Trim(), item.Value.Trim());
                    }
                }
                return configItems;
            }
        }
        /// <summary>
        /// True when the typed character is neither a digit nor backspace (char 8). The input is a
        /// single character, so the "+" in the pattern has no effect.
        /// </summary>
        public static Boolean isNonNumericKey(KeyPressEventArgs e)
        {
            return !Regex.IsMatch(e.KeyChar.ToString(), @"\d+") && !(e.KeyChar == 8);
        }
        
        /// <summary>
        /// Matching compares the control's upper-cased name with ctrlName as given, so callers must
        /// pass an upper-case name.
        /// </summary>
        public static void SetRadioButton(Control control, string ctrlName)
        {
            foreach (Control item in control.Controls)
            {
                if (item.GetType() == typeof(RadioButton))
                {
                    string name = item.Name.ToUpper();
                    if (name.Equals(ctrlName))
                    {
                        ((RadioButton)item).Checked = true;
                        // The break ends only the loop at this level; callers higher in the
                        // recursion keep scanning their remaining children.
                        break;
                    }
                }
                SetRadioButton(item, ctrlName);
            }
        }
        /// <summary>
        /// Every CheckBox in the tree is set, so boxes not named in the list are unchecked. List
        /// entries must be upper-case, as GetCheckBox produces.
        /// </summary>
        public static void SetCheckBox(Control control, List<string> lstCheckBox)
        {
            foreach (Control item in control.Controls)
            {
                if (item.GetType() == typeof(CheckBox))
                {
                    string name = item.Name.ToUpper();
                    ((CheckBox)item).Checked = lstCheckBox.Contains(name);
                }
                SetCheckBox(item, lstCheckBox);
            }
        }
        /// <summary>
        /// Maps stored numbers to upper-case control names, e.g. "WeekDays" with "1,3" gives "CHK"
        /// plus the upper-cased names of members 1 and 3. An unrecognised type or an empty string
        /// yields an empty list.
        /// </summary>
        public static List<string> GetCheckBox(string type, string values)
        {
            List<string> ctrlName = new List<string>();
           
            foreach (string item in values.Split(','))
            {
                // Skips empty pieces such as the one a trailing comma would leave.
                if (!string.IsNullOrEmpty(item))
                {
                    switch (type)
	                {
                        case "OptionFlagValue":
                            // Convert.ToInt16 throws on non-numeric text. A number with no enum
                            // member prints as digits, giving a name like "CHK99" that no control
                            // would match.
                            ctrlName.Add(String.Concat("chk", ((DAL.Enums.TaskCopyFlag)Convert.ToInt16(item)).ToString().Trim()).ToUpper()); 
                        break;

                        case "OptionMiscValue":
                            ctrlName.Add(String.Concat("chk", ((DAL.Enums.TaskMisc)Convert.ToInt16(item)).ToString().Trim()).ToUpper()); 
                        break;

                        case "WeekDays":
                            ctrlName.Add(String.Concat("chk", ((DAL.Enums.WeekDays)Convert.ToInt16(item)).ToString().Trim()).ToUpper()); 
                        break;

                        default:
                        break;
	                }
                }
            }
            return ctrlName;
        }
        /// <summary>
        /// Lower-casing first matters because ToTitleCase leaves all-caps words unchanged: "MONDAY"
        /// would stay as is, while "monday" becomes "Monday". A fixed culture without user
        /// overrides keeps the result the same on every machine.
        /// </summary>
        public static string ConvertTo_ProperCase(string text)
        {
            CultureInfo ci = new CultureInfo("en-US", false);
            TextInfo ti = ci.TextInfo;

            return ti.ToTitleCase(text.ToLower());
        }
        /// <summary>
        /// Radio buttons give the number of the first checked button. Check boxes give the numbers
        /// of every checked box joined with commas. An unknown group name or control type gives an
        /// empty string, and Enum.Parse throws if the stripped name is not a member.
        /// </summary>
        public static string GetControlValue(string ctrlType, Control control, string grpBoxName)
        {
            string value = "";
            foreach (Control item in control.Controls)
            {
                if (ctrlType.ToUpper().Equals("RADIOBUTTON"))
                {
                    if (item.GetType() == typeof(RadioButton))
                    {
                        if (((RadioButton)item).Checked)
                        {
                            // Removes the two-character name prefix. A name shorter than two
                            // characters makes Remove throw.
                            string ctrlName = item.Name.Remove(0, 2).ToUpper();
                            // Replace removes every underscore, not just the leading one.
                            ctrlName = ctrlName.StartsWith("_") ? ctrlName.Replace("_", "") : ctrlName;
                            switch (grpBoxName.ToUpper())
                            {
                                case "GBCOPYOPTION":
                                    value = Convert.ToInt32(Enum.Parse(typeof(DAL.Enums.TaskCopyOption), ctrlName)).ToString();
                                    break;
                                case "PNLDAILY":
                                case "PNLMONTHLY":
                                case "PNLYEARLY":
                                    value = Convert.ToInt32(Enum.Parse(typeof(DAL.Enums.RecurKey), ctrlName)).ToString();
                                    break;
                                case "PNLRECURRENCEPATTERN":
                                    value = Convert.ToInt32(Enum.Parse(typeof(DAL.Enums.Recur), ctrlName)).ToString();
                                    break;
                                case "GBRANGEOFRECURRENCE":
                                    value = Convert.ToInt32(Enum.Parse(typeof(DAL.Enums.RecurType), ctrlName)).ToString();
                                    break;
                                default:
                                    break;
                            }
                            // Only one radio button in a group can be checked, so scanning stops
                            // here.
                            break;
                        }
                    }
                }
                else if (ctrlType.ToUpper().Equals("CHECKBOX"))
                {
                    if (item.GetType() == typeof(CheckBox))
                    {
                        if (((CheckBox)item).Checked)
                        {
                            // Check box names lose a three-character prefix, e.g. "chkXyz" becomes
                            // "XYZ". Enum.Parse is case-sensitive here, so the enum member must be
                            // all upper-case.
                            string ctrlName = item.Name.Remove(0, 3).ToUpper();
                            switch (grpBoxName.ToUpper())
                            {
                                case "GBCOPYFLAG":
                                    value += Convert.ToInt32(Enum.Parse(typeof(DAL.Enums.TaskCopyFlag), ctrlName)).ToString() + ",";
                                    break;
                                case "GBMISC":
                                    value += Convert.ToInt32(Enum.Parse(typeof(DAL.Enums.TaskMisc), ctrlName)).ToString() + ",";
                                    break;
                                case "PNLWEEKLY":
                                    // Week-day members are matched in proper case, so "MONDAY"
                                    // becomes "Monday" before parsing.
                                    ctrlName = ConvertTo_ProperCase(ctrlName);
                                    value += Convert.ToInt32(Enum.Parse(typeof(DAL.Enums.WeekDays), ctrlName)).ToString() + ",";
                                    break;
                                default:
                                   break;
                            }
                        }
                    }
                }
            }
            // Removes the comma left after the last number.
            return value.EndsWith(",") ? value.Remove(value.Length - 1, 1) : value;
        }
        /// <summary>
        /// Unchecks only direct children of the given control; controls nested in inner containers
        /// keep their state.
        /// </summary>
        public static void ClearControlValue(string ctrlType, Control control, string grpBoxName)
        {
            foreach (Control item in control.Controls)
            {
                if (ctrlType.ToUpper().Equals("RADIOBUTTON") && item.GetType() == typeof(RadioButton))
                {
                    ((RadioButton)item).Checked = false;
                }
                else if (ctrlType.ToUpper().Equals("CHECKBOX") && item.GetType() == typeof(CheckBox))
                {
                    ((CheckBox)item).Checked = false;
                }
            }
        }
        /// <summary>
        /// colName must name a column that already exists in the grid. Width is a percentage of the
        /// grid's current width: 800 pixels at 25 gives 200. Multiplying before the integer
        /// division keeps the fraction from being lost.
        /// </summary>
        public static void SetDataGridViewColumn(DataGridView grid, string colName, string dataPropertyName, Type colType,int colPerWidth,bool isReadOnly=true)
        {
            int width = grid.Width;
            grid.Columns[colName].DataPropertyName = dataPropertyName;
            grid.Columns[colName].Width = width * colPerWidth/100;
            grid.Columns[colName].ReadOnly = isReadOnly;

            if (colType == typeof(string))
            {
                grid.Columns[colName].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            }
            else if (colType == typeof(int))
            {
                grid.Columns[colName].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
            }
            else if (colType == typeof(DateTime))
            {
                grid.Columns[colName].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                // Dates show in a fixed month/day/year 24-hour format whatever the user's locale.
                grid.Columns[colName].DefaultCellStyle.Format = "MM/dd/yyyy HH:mm:ss";
            }
            else
            {
                // Any type other than string, int or DateTime is centred.
                grid.Columns[colName].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            }
        }
        /// <summary>
        /// Turning off AutoGenerateColumns means only columns defined on the grid are shown, and
        /// SetDataGridViewColumn binds them by DataPropertyName.
        /// </summary>
        public static void SetDataGridView(DataGridView grid)
        {
            //use this to make the display user friendly
            grid.AutoGenerateColumns = false;
            grid.RowHeadersVisible = false;
            grid.EnableHeadersVisualStyles = false;
            grid.AllowUserToResizeRows = false;
            grid.ScrollBars = ScrollBars.Both;
            grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            grid.BackgroundColor = Color.FromArgb(0xbf, 0xdb, 0xfe);
            grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            grid.AlternatingRowsDefaultCellStyle = new DataGridViewCellStyle() { BackColor = Color.Lavender };
            grid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.EnableResizing;
            grid.ColumnHeadersHeight = 30;
            grid.ColumnHeadersDefaultCellStyle = new DataGridViewCellStyle()
            {
                Font = new System.Drawing.Font("Microsoft Sans Serif", 9.0F, FontStyle.Bold),
                BackColor = Color.Teal,
                ForeColor = Color.White,
                WrapMode = DataGridViewTriState.True,
                Alignment  = DataGridViewContentAlignment.MiddleCenter
            };
            
            // Column dividers are added only when the grid has more than one column.
            if (grid.Columns.Count > 1)
            {
                foreach (DataGridViewColumn item in grid.Columns)
                {
                    item.DividerWidth = 1;
                }
            }
            grid.DefaultCellStyle = new DataGridViewCellStyle()
            {
                Font = new System.Drawing.Font("Microsoft Sans Serif", 9.0F, FontStyle.Regular),
                SelectionBackColor = Color.LightSeaGreen,
                WrapMode = DataGridViewTriState.True,
                Alignment = DataGridViewContentAlignment.MiddleLeft
            };
            
            grid.RowHeadersWidth = 90;
            grid.Refresh();
        }
        /// <summary>
        /// The font of a selected row's cells, made once: one per formatted cell would use up the GDI handles.
        /// </summary>
        private static readonly Font SelectedRowFont = new Font("Microsoft Sans Serif", 10.5f, FontStyle.Bold);

        /// <summary>
        /// Header cells have a row or column index of -1, so both indexes are checked before a cell
        /// is read.
        /// </summary>
        public static void GridView_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            //use this to make the display user friendly
            DataGridView grid = (DataGridView)sender;
            if (e.RowIndex >= 0 && e.ColumnIndex >= 0)
            {
                DataGridViewCell cellValue = grid.Rows[e.RowIndex].Cells[e.ColumnIndex];
                // Tooltips go only on text box columns and show the full cell value, which can be
                // long when the cell text wraps.
                if (cellValue != null && grid.Columns[e.ColumnIndex].CellType.Name.Equals("DataGridViewTextBoxCell"))
                {
                    cellValue.ToolTipText = Convert.ToString(grid.Rows[e.RowIndex].Cells[e.ColumnIndex].Value);
                }
            }

            if (e.RowIndex >= 0 && grid.Rows[e.RowIndex].Selected)
            {
                // Bolds every cell of a selected row with the shared font instead of creating a
                // new font for each cell.
                e.CellStyle.Font = SelectedRowFont;
            }
        }
        /// <summary>
        /// Any exception from the call, such as an unreachable endpoint, gives false. The exception
        /// message is read but not used.
        /// </summary>
        public static bool IsRegistrationServiceAvailable(RegServiceReference.VelveVioRegServiceClient richCopyWebService)
        {
            try
            {
                 return richCopyWebService.IsServiceRunning();
            }
            catch (Exception ex)
            {
                 string errMsg = ex.Message;
            }
            return false;
        }
    }
}
