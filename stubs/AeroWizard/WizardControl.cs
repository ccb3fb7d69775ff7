// Stand-in for the wizard control of the third-party AeroWizard control library, written from its
// callers (DevicePersonalization Wizard, DalriLin GalveRelBase, SecureBoardSettings Wizard); only the members they use. Plain Windows
// Forms: a title bar, the page heading and body, and Back / Next-or-Finish / Cancel buttons.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace AeroWizard
{
    /// <summary>Drawing style; the stand-in draws one plain style.</summary>
    public enum WizardClassicStyle
    {
        Automatic
    }

    /// <summary>A wizard filling its form: shows one page of <see cref="Pages"/> at a time.</summary>
    public class WizardControl : Control, ISupportInitialize
    {
        private readonly Label _title = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft };
        private readonly PictureBox _icon = new PictureBox { Dock = DockStyle.Left, Width = 32, SizeMode = PictureBoxSizeMode.CenterImage };
        private readonly Label _heading = new Label { Dock = DockStyle.Top, Height = 36, Padding = new Padding(20, 0, 0, 0), TextAlign = ContentAlignment.MiddleLeft };
        private readonly Panel _body = new Panel { Dock = DockStyle.Fill, Padding = new Padding(24, 0, 24, 8) };
        private readonly Button _back = new Button { Text = "< &Back", AutoSize = true };
        private readonly Button _next = new Button { AutoSize = true };
        private readonly Button _cancel = new Button { AutoSize = true };
        private readonly Stack<WizardPage> _history = new Stack<WizardPage>();
        private WizardPage _page;
        private string _nextText = "&Next", _finishText = "&Finish", _cancelText = "&Cancel";
        private Icon _titleIcon;
        private Form _form;

        public WizardControl()
        {
            Dock = DockStyle.Fill;
            Pages = new WizardPageCollection(this);
            var titleBar = new Panel { Dock = DockStyle.Top, Height = 36, Padding = new Padding(6, 0, 0, 0) };
            titleBar.Controls.Add(_title);
            titleBar.Controls.Add(_icon);
            var buttons = new FlowLayoutPanel
            {
                Dock = DockStyle.Bottom, Height = 44, FlowDirection = FlowDirection.RightToLeft,
                Padding = new Padding(0, 8, 8, 0), BackColor = SystemColors.Control
            };
            buttons.Controls.AddRange(new Control[] { _cancel, _next, _back });
            // Docking takes the last added first: title bar on top, heading below it, body fills.
            Controls.AddRange(new Control[] { _body, _heading, titleBar, buttons });
            _back.Click += (s, e) => GoBack();
            _next.Click += (s, e) => NextPage();
            _cancel.Click += (s, e) => FindForm()?.Close();
            OnFontChanged(EventArgs.Empty);
            UpdateChrome();
        }

        public WizardPageCollection Pages { get; }

        public WizardClassicStyle ClassicStyle { get; set; }

        /// <summary>The stand-in never copies Title and TitleIcon to its form.</summary>
        public bool SuppressParentFormCaptionSync { get; set; }

        public bool SuppressParentFormIconSync { get; set; }

        public string Title { get => _title.Text; set => _title.Text = value; }

        public Icon TitleIcon
        {
            get => _titleIcon;
            set
            {
                _titleIcon = value;
                _icon.Image?.Dispose();
                _icon.Image = value == null ? null : new Icon(value, 16, 16).ToBitmap();
            }
        }

        public string NextButtonText { get => _nextText; set { _nextText = value; UpdateChrome(); } }

        public string FinishButtonText { get => _finishText; set { _finishText = value; UpdateChrome(); } }

        public string CancelButtonText { get => _cancelText; set { _cancelText = value; UpdateChrome(); } }

        public void BeginInit()
        {
        }

        public void EndInit() => UpdateChrome();

        /// <summary>
        /// Commits the current page (unless skipCommit; a handler's Cancel stays) and goes to
        /// <paramref name="page"/>, else the page's NextPage, else the following page in Pages.
        /// Committing a finish page (or the last page) closes the form.
        /// </summary>
        public void NextPage(WizardPage page = null, bool skipCommit = false)
        {
            var current = _page;
            if (current != null && !skipCommit && !current.OnCommit()) return;
            if (current != null && page == null)
                page = current.IsFinishPage ? null : current.NextPage ?? Following(current);
            if (page == null)
            {
                FindForm()?.Close();
                return;
            }
            if (current != null) _history.Push(current);
            EnterPage(page);
        }

        /// <summary>Forgets the history and enters the first page again.</summary>
        public void RestartPages()
        {
            _history.Clear();
            if (Pages.Count > 0) EnterPage(Pages[0]);
        }

        private void GoBack()
        {
            if (_history.Count == 0 || !_page.OnRollback()) return;
            EnterPage(_history.Pop());
        }

        private WizardPage Following(WizardPage page)
        {
            int i = Pages.IndexOf(page) + 1;
            return i > 0 && i < Pages.Count ? Pages[i] : null;
        }

        private void EnterPage(WizardPage page)
        {
            if (_page != null && _page != page) _page.Visible = false;
            _page = page;
            page.Visible = true;
            UpdateChrome();
            // Last, so a handler may move on at once (NextPage from Initialize).
            page.OnInitialize();
        }

        internal void UpdateChrome()
        {
            var p = _page;
            _heading.Text = p?.Text;
            _back.Enabled = p != null && p.AllowBack && _history.Count > 0;
            _next.Text = p != null && p.IsFinishPage ? _finishText : _nextText;
            _next.Visible = p == null || p.ShowNext;
            _next.Enabled = p != null && p.AllowNext;
            _cancel.Text = _cancelText;
            _cancel.Visible = p == null || p.ShowCancel;
            _cancel.Enabled = p == null || p.AllowCancel;
        }

        protected override void OnFontChanged(EventArgs e)
        {
            base.OnFontChanged(e);
            _title.Font = new Font(Font.FontFamily, Font.Size * 1.1f);
            _heading.Font = new Font(Font.FontFamily, Font.Size * 1.4f);
        }

        /// <summary>The first page is entered when the form is first shown.</summary>
        protected override void OnParentChanged(EventArgs e)
        {
            base.OnParentChanged(e);
            if (_form != null || (_form = FindForm()) == null) return;
            _form.Load += (s, a) =>
            {
                if (_page == null) RestartPages();
            };
        }

        internal void Adopt(WizardPage page)
        {
            page.Owner = this;
            page.Visible = false;
            page.Dock = DockStyle.Fill;
            _body.Controls.Add(page);
        }
    }

    /// <summary>The pages of a wizard, in their default order.</summary>
    public class WizardPageCollection : Collection<WizardPage>
    {
        private readonly WizardControl _owner;

        internal WizardPageCollection(WizardControl owner) => _owner = owner;

        protected override void InsertItem(int index, WizardPage item)
        {
            base.InsertItem(index, item);
            _owner.Adopt(item);
        }
    }
}
