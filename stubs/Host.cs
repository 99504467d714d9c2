// Stand-in for the Torrimex Navsuite host: the application, controller and pane base classes that
// the host loads applications through, and its menu controller. Not the real host.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml.Linq;
using Torrimex.Navsuite.Common.UI;
using Torrimex.Navsuite.UI;
using Torrimex.Toolkit.LanguageTranslation;

namespace Torrimex.Navsuite.Applications.Common
{
    public enum AppUnavailableReason { NotUnavailable, NetworkUnavailable, NoCameraDeviceOrDeviceUnavailable }

    public enum MenuIndicatorMode { None, Centre }

    public class ChangePaneContentsEventArgs : EventArgs
    {
    }

    /// <summary>An application the host loads; DeliverPane is the host's call for its pane.</summary>
    public abstract class ApplicationBase
    {
        public abstract void Initialise();

        public abstract AppUnavailableReason GetAppUnavailableReason(ChangePaneContentsEventArgs paneArgs);

        protected abstract PaneBaseControl DeliverPaneChild(ChangePaneContentsEventArgs paneArgs);

        protected virtual bool HasActiveX()
        {
            return false;
        }

        public PaneBaseControl DeliverPane(ChangePaneContentsEventArgs paneArgs)
        {
            PaneBaseControl pane = this.DeliverPaneChild(paneArgs);
            pane.InitialisePane();
            MenuController menuController = new MenuController();
            pane.Controller.SetUpApplicationMenu(menuController);
            pane.Controller.SetUpDialogs(menuController);
            return pane;
        }
    }

    public abstract class ControllerBase
    {
        public abstract void SetUpApplicationMenu(MenuController menuController);

        public virtual void SetUpDialogs(MenuController menuController)
        {
        }
    }

    /// <summary>The pane the host shows: menus on top, dialogs and messages over the pane.</summary>
    public class PaneBaseControl : UserControl
    {
        private static readonly Point DialogOffset = new Point(40, 60);
        protected Panel pnlPane = new Panel { Dock = DockStyle.Fill };
        protected Panel pnlMenus = new Panel { Size = new Size(532, 40), Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right };
        protected Panel pnlBorderLeft = new Panel { Dock = DockStyle.Left, Width = 4, BackColor = Color.DimGray };
        protected Panel pnlBorderRight = new Panel { Dock = DockStyle.Right, Width = 4, BackColor = Color.DimGray };
        protected Panel pnlBorderTop = new Panel { Dock = DockStyle.Top, Height = 4, BackColor = Color.DimGray };
        protected Panel pnlBorderBottom = new Panel { Dock = DockStyle.Bottom, Height = 4, BackColor = Color.DimGray };
        protected HelpProvider _HelpProvider = new HelpProvider();
        protected Torrimex.Navsuite.Common.Enumerations.ApplicationType _ApplicationType;
        protected Theme _currentTheme = new Theme();
        private readonly Label _notices = new Label { Dock = DockStyle.Fill, Visible = false, TextAlign = ContentAlignment.MiddleCenter };
        private readonly Dictionary<string, Control> _dialogs = new Dictionary<string, Control>();
        private Control _openDialog;
        private SoftKeyMenu _applicationMenu;
        private bool _available = true;
        private string[] _noticeLines = new string[0];

        public PaneBaseControl()
        {
            this.pnlPane.Controls.AddRange(new Control[] { this.pnlMenus, this.pnlBorderLeft, this.pnlBorderRight, this.pnlBorderTop, this.pnlBorderBottom });
            // the host keeps the soft keys over whatever the pane brings to the front
            this.pnlPane.Layout += delegate
            {
                if (this.pnlPane.Controls.GetChildIndex(this.pnlMenus) != 0)
                {
                    this.pnlMenus.BringToFront();
                }
            };
            this.Controls.Add(this.pnlPane);
            this.Controls.Add(this._notices);
        }

        public ControllerBase Controller { get; set; }

        public bool ControlClicked { get; set; }

        public SoftKeyMenu ApplicationMenu
        {
            get { return this._applicationMenu; }
            set
            {
                this._applicationMenu = value;
                this.pnlMenus.Controls.Clear();
                this.pnlMenus.Controls.Add(value);
            }
        }

        /// <summary>When false the pane is hidden and its notices are shown instead.</summary>
        public bool Available
        {
            get { return this._available; }
            set
            {
                this._available = value;
                this.pnlPane.Visible = value;
                this._notices.Visible = !value;
            }
        }

        public string[] Notices
        {
            get { return this._noticeLines; }
            set
            {
                this._noticeLines = value;
                this._notices.Text = string.Join(Environment.NewLine, value);
            }
        }

        public Point DialogLocation
        {
            get { return this.PointToScreen(DialogOffset); }
        }

        public virtual bool CacheThisPane
        {
            get { return true; }
        }

        /// <summary>Shows a message over the pane until its Return key is pressed; does not block.</summary>
        public void ShowMessageReturn(string message, string title)
        {
            Panel box = new Panel { BorderStyle = BorderStyle.FixedSingle, BackColor = SystemColors.Info, Bounds = this.DialogBounds() };
            Button returnKey = new Button { Dock = DockStyle.Bottom, Height = 40, Text = LT.Get("Return") };
            returnKey.Click += delegate { box.Dispose(); };
            box.Controls.Add(new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter, Text = title + Environment.NewLine + Environment.NewLine + message });
            box.Controls.Add(returnKey);
            this.Controls.Add(box);
            box.BringToFront();
        }

        public void RegisterDialog(NavTextBoxGrid2Dialog dialog)
        {
            this._dialogs[dialog.Key] = dialog;
        }

        public void OpenDialog(string key)
        {
            this.CloseDialog();
            this._openDialog = this._dialogs[key];
            this._openDialog.Bounds = this.DialogBounds();
            this.Controls.Add(this._openDialog);
            this._openDialog.BringToFront();
        }

        public void CloseDialog()
        {
            this.Controls.Remove(this._openDialog);
            this._openDialog = null;
        }

        /// <summary>The host's call that prepares a delivered pane.</summary>
        public void InitialisePane()
        {
            this.InitialisePaneChild();
        }

        protected virtual void InitialisePaneChild()
        {
        }

        protected virtual void RefreshTheme()
        {
        }

        public virtual void SetMute(bool muteOn)
        {
        }

        public virtual void ReturnFromFullScreen()
        {
        }

        public virtual bool IsFullScreen()
        {
            return false;
        }

        public virtual void DeactivatePane()
        {
        }

        public virtual void Cleanup()
        {
        }

        protected virtual MenuIndicatorMode UseMenuIndicator()
        {
            return MenuIndicatorMode.None;
        }

        private Rectangle DialogBounds()
        {
            return new Rectangle(DialogOffset, this._currentTheme.GetSize(ThemeSize.StandardDialogRegion));
        }
    }
}

namespace Torrimex.Navsuite.UI
{
    public enum ApplicationMenu { AXISCameraApplication }

    public enum ApplicationDialogMenu { SelectCameraDialog }

    /// <summary>Builds soft key menus from Menus/&lt;menu&gt;.xml; each button names the index of its delegate.</summary>
    public class MenuController
    {
        public SoftKeyMenu GetMenu(ApplicationMenu menu, ArrayList delegates)
        {
            return Load(menu.ToString(), delegates);
        }

        public SoftKeyMenu GetMenu(ApplicationDialogMenu dialogMenu, ArrayList delegates, string key)
        {
            SoftKeyMenu menu = Load(dialogMenu.ToString(), delegates);
            menu.Name = key;
            return menu;
        }

        private static SoftKeyMenu Load(string name, ArrayList delegates)
        {
            SoftKeyMenu menu = new SoftKeyMenu();
            XElement layout = XElement.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Menus", name + ".xml"));
            foreach (XElement panel in layout.Elements("Panel"))
            {
                foreach (XElement button in panel.Elements("Button"))
                {
                    menu.AddButton((string)panel.Attribute("Name"), (string)button.Attribute("Name"), LT.Get((string)button.Attribute("Text")),
                        (MultiChangedEventHandler)delegates[(int)button.Attribute("Delegate")]);
                }
            }
            return menu;
        }
    }
}
