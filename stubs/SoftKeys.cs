// Stand-in for the Navsuite's UI library (Torrimex.Navsuite.Common.UI): soft key menus, the text box and
// grid dialog, the text edit dialog and the theme. Plain Windows Forms controls, not the real look.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Torrimex.Toolkit.LanguageTranslation;

namespace Torrimex.Navsuite.Common.UI
{
    public enum ButtonState { Up, Disabled }

    public enum ValidationType { None, FileName }

    public enum ThemeSize { StandardDialogRegion }

    public delegate void MultiChangedEventHandler(object sender, MultiChangedEventArgs e);

    public delegate void GridRowClickedEventHandler(object sender, GridRowSelectedEventArgs e);

    public delegate void NavTextboxContentChangedEventHandler(object sender, NavTextboxContentChangedArgs e);

    public delegate void EditFormClosedDelegate(object sender, EventArgs e);

    public class MultiChangedEventArgs : EventArgs
    {
    }

    public class GridRowSelectedEventArgs : EventArgs
    {
        public int NumRowsSelected;
        public int SelectedRowIndex;
    }

    public class NavTextboxContentChangedArgs : EventArgs
    {
        public string NewContent;
    }

    public class Theme
    {
        public Size GetSize(ThemeSize size)
        {
            return size == ThemeSize.StandardDialogRegion ? new Size(480, 360) : Size.Empty;
        }
    }

    /// <summary>Named panels of keys, one panel shown at a time; a key calls its handler when pressed.</summary>
    public class SoftKeyMenu : UserControl
    {
        private readonly Dictionary<string, FlowLayoutPanel> _panels = new Dictionary<string, FlowLayoutPanel>();

        public SoftKeyMenu()
        {
            this.Dock = DockStyle.Fill;
            this.BackColor = SystemColors.Control;
            this.ForeColor = SystemColors.ControlText;
        }

        public SoftKeyButton AddButton(string panelName, string name, string text, MultiChangedEventHandler handler)
        {
            FlowLayoutPanel panel;
            if (!this._panels.TryGetValue(panelName, out panel))
            {
                panel = new FlowLayoutPanel { Dock = DockStyle.Fill, Visible = this._panels.Count == 0 };
                this._panels.Add(panelName, panel);
                this.Controls.Add(panel);
            }
            SoftKeyButton button = new SoftKeyButton { Name = name, Text = text, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink };
            button.Click += delegate { handler(button, new MultiChangedEventArgs()); };
            panel.Controls.Add(button);
            return button;
        }

        public void SetCurrentPanel(string panelName)
        {
            foreach (KeyValuePair<string, FlowLayoutPanel> panel in this._panels)
            {
                panel.Value.Visible = panel.Key == panelName;
            }
        }

        public SoftKeyButton GetButton(string panelName, string name)
        {
            return (SoftKeyButton)this._panels[panelName].Controls[name];
        }
    }

    public class SoftKeyButton : Button
    {
        private ButtonState _state;

        public ButtonState State
        {
            get { return this._state; }
            set
            {
                this._state = value;
                this.Enabled = value != ButtonState.Disabled;
            }
        }
    }

    /// <summary>A dialog with a title, its menu, a text box and a grid whose rows each carry a code.</summary>
    public class NavTextBoxGrid2Dialog : UserControl
    {
        private readonly Label _title = new Label { Dock = DockStyle.Top, Height = 28 };
        private readonly Panel _menuPanel = new Panel { Dock = DockStyle.Top, Height = 40 };
        private readonly TextBox _textBox = new TextBox { Dock = DockStyle.Top };
        private readonly ListView _grid = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, MultiSelect = false, HideSelection = false };
        private SoftKeyMenu _dialogMenu;

        public NavTextBoxGrid2Dialog(string key)
        {
            this.Key = key;
            this.BorderStyle = BorderStyle.FixedSingle;
            this.BackColor = SystemColors.Control;
            this.Controls.AddRange(new Control[] { this._grid, this._textBox, this._menuPanel, this._title });
            this._grid.SelectedIndexChanged += delegate
            {
                if (this.GridRowSelected != null)
                {
                    this.GridRowSelected(this, new GridRowSelectedEventArgs { NumRowsSelected = this._grid.SelectedIndices.Count, SelectedRowIndex = this.GridCurrentSelectedRowIndex() });
                }
            };
            this._textBox.KeyDown += delegate(object sender, KeyEventArgs e)
            {
                if (e.KeyCode == Keys.Enter && this.TextboxContentChanged != null)
                {
                    this.TextboxContentChanged(this, new NavTextboxContentChangedArgs { NewContent = this._textBox.Text });
                }
            };
        }

        public event GridRowClickedEventHandler GridRowSelected;

        /// <summary>Raised when the user confirms the text box with Enter.</summary>
        public event NavTextboxContentChangedEventHandler TextboxContentChanged;

        public string Key { get; private set; }

        public string DialogTitle
        {
            set { this._title.Text = value; }
        }

        public SoftKeyMenu DialogMenu
        {
            get { return this._dialogMenu; }
            set
            {
                this._dialogMenu = value;
                this._menuPanel.Controls.Clear();
                this._menuPanel.Controls.Add(value);
            }
        }

        public string GridText
        {
            get { return this._textBox.Text; }
            set { this._textBox.Text = value; }
        }

        public bool TextBoxEnabled
        {
            set { this._textBox.Enabled = value; }
        }

        public void GridInitialise(int columns, int rowHeight)
        {
            for (int i = 0; i < columns; i++)
            {
                this._grid.Columns.Add(string.Empty, 200);
            }
        }

        public void GridAddHeaderRow(string code, string[] headers)
        {
            for (int i = 0; i < headers.Length; i++)
            {
                this._grid.Columns[i].Text = headers[i];
            }
        }

        public void GridAddRow(string code, string[] data)
        {
            this._grid.Items.Add(new ListViewItem(data) { Tag = code });
        }

        public void GridDeleteAllRows()
        {
            this._grid.Items.Clear();
        }

        public void GridScrollToTop()
        {
            if (this._grid.Items.Count > 0)
            {
                this._grid.Items[0].EnsureVisible();
            }
        }

        public string[] GridSelectedRowCodes()
        {
            List<string> codes = new List<string>();
            foreach (ListViewItem item in this._grid.SelectedItems)
            {
                codes.Add((string)item.Tag);
            }
            return codes.ToArray();
        }

        public int GridCurrentSelectedRowIndex()
        {
            return this._grid.SelectedIndices.Count > 0 ? this._grid.SelectedIndices[0] : -1;
        }

        public string GetCellText(int row, int column)
        {
            return this._grid.Items[row].SubItems[column].Text;
        }

        public void GridSetCellText(int row, int column, string text)
        {
            this._grid.Items[row].SubItems[column].Text = text;
        }
    }

    /// <summary>A window with a text box; OK hands on the text, Cancel drops it.</summary>
    public class NavTextboxEditDialog : Form
    {
        private readonly TextBox _textBox = new TextBox { Dock = DockStyle.Top };

        public NavTextboxEditDialog(string text)
        {
            this._textBox.Text = text;
            this.StartPosition = FormStartPosition.Manual;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Controls.Add(this._textBox);
        }

        public event NavTextboxContentChangedEventHandler ContentChanged;

        public event EditFormClosedDelegate EditFormClosed;

        public SoftKeyMenu DialogMenu { get; set; }

        public ValidationType ValidationType { get; set; }

        public Theme CurrentTheme { get; set; }

        public void SetupSoftKeyMenu()
        {
            this.DialogMenu.AddButton("MainPanel", "btnOK", LT.Get("OK"), this.DoOK);
            this.DialogMenu.AddButton("MainPanel", "btnCancel", LT.Get("Cancel"), delegate { this.Close(); });
            this.DialogMenu.Dock = DockStyle.Top;
            this.DialogMenu.Height = 40;
            this.Controls.Add(this.DialogMenu);
        }

        private void DoOK(object sender, MultiChangedEventArgs e)
        {
            if (this.ValidationType == ValidationType.FileName && this._textBox.Text.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                return;
            }
            if (this.ContentChanged != null)
            {
                this.ContentChanged(this, new NavTextboxContentChangedArgs { NewContent = this._textBox.Text });
            }
            this.Close();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);
            if (this.EditFormClosed != null)
            {
                this.EditFormClosed(this, e);
            }
        }
    }
}
