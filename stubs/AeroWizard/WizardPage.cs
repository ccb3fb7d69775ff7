// Stand-in for a page of the third-party AeroWizard control library, written from its callers
// (DevicePersonalization Wizard, DalriLin GalveRelBase, SecureBoardSettings Wizard); only the members they use.
using System;
using System.Windows.Forms;

namespace AeroWizard
{
    /// <summary>Raised when a page is entered.</summary>
    public class WizardPageInitEventArgs : EventArgs
    {
    }

    /// <summary>Raised when a page is left by Next (Commit) or Back (Rollback); Cancel stays on it.</summary>
    public class WizardPageConfirmEventArgs : EventArgs
    {
        public bool Cancel { get; set; }
    }

    /// <summary>One page of a <see cref="WizardControl"/>; Text is its heading.</summary>
    public class WizardPage : Control
    {
        private bool _allowBack = true, _allowNext = true, _allowCancel = true;
        private bool _showCancel = true, _showNext = true, _isFinishPage;

        internal WizardControl Owner { get; set; }

        public event EventHandler<WizardPageInitEventArgs> Initialize;
        public event EventHandler<WizardPageConfirmEventArgs> Commit;
        public event EventHandler<WizardPageConfirmEventArgs> Rollback;

        public bool AllowBack { get => _allowBack; set { _allowBack = value; Changed(); } }
        public bool AllowNext { get => _allowNext; set { _allowNext = value; Changed(); } }
        public bool AllowCancel { get => _allowCancel; set { _allowCancel = value; Changed(); } }
        public bool ShowCancel { get => _showCancel; set { _showCancel = value; Changed(); } }
        public bool ShowNext { get => _showNext; set { _showNext = value; Changed(); } }
        public bool IsFinishPage { get => _isFinishPage; set { _isFinishPage = value; Changed(); } }

        /// <summary>The page Next goes to; null goes to the following page in Pages.</summary>
        public WizardPage NextPage { get; set; }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            Changed();
        }

        private void Changed() => Owner?.UpdateChrome();

        internal void OnInitialize() => Initialize?.Invoke(this, new WizardPageInitEventArgs());

        internal bool OnCommit() => Confirm(Commit);

        internal bool OnRollback() => Confirm(Rollback);

        private bool Confirm(EventHandler<WizardPageConfirmEventArgs> handler)
        {
            var e = new WizardPageConfirmEventArgs();
            handler?.Invoke(this, e);
            return !e.Cancel;
        }
    }
}
