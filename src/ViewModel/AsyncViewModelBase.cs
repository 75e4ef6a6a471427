namespace Ixmebex.KnxPanel.ViewModel
{
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// View model that runs an operation in the background and shows its progress.
    /// </summary>
    public class AsyncViewModelBase : ViewModelBase
    {
        private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        private bool _isBusy;
        private int _progressValue;
        private string _progressText;

        /// <summary>
        /// Gets the token handed to the operations; it is cancelled on Dispose.
        /// </summary>
        protected CancellationToken CancellationToken
        {
            get { return this._cancellationTokenSource.Token; }
        }

        public bool IsBusy
        {
            get { return this._isBusy; }
            private set { this.SetField(ref this._isBusy, value, () => this.IsBusy); }
        }

        public int ProgressValue
        {
            get { return this._progressValue; }
            private set { this.SetField(ref this._progressValue, value, () => this.ProgressValue); }
        }

        public string ProgressText
        {
            get { return this._progressText; }
            private set { this.SetField(ref this._progressText, value, () => this.ProgressText); }
        }

        /// <summary>
        /// Starts the unstarted task and keeps the view model busy until it ends.
        /// </summary>
        protected void Run(Task task)
        {
            this.IsBusy = true;
            task.ContinueWith(t => { this.IsBusy = false; });
            task.Start();
        }

        protected void ReportProgress(int percent, string text)
        {
            this.ProgressValue = percent;
            this.ProgressText = text;
        }

        public override void Dispose()
        {
            this._cancellationTokenSource.Cancel();
            base.Dispose();
        }
    }
}
