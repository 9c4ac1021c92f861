/*
 * A question dialog for updates that have been downloaded. Result starts as Cancel, and each
 * button stores its own choice through Answer before closing the window. ProcessAvaible has to be
 * set before the form loads, for example before Show or ShowDialog, because OnLoad reads it only
 * once. While it is false, the close-and-install button is hidden and the wait button simply reads
 * "Instaluj".
 */
using System;
using System.Windows.Forms;

namespace privolio.UpdateSystem
{
    /// <summary>
    /// Pytanie o instalację ściągniętych pakietów; zamknięcie okna oznacza Cancel
    /// </summary>
    public partial class InstallQuestion : Form
    {
        public enum ResultCheck
        {
            Cancel,
            WaitForEnd,
            CloseProcess
        }

        public InstallQuestion(string name)
        {
            InitializeComponent();
            lQuestion.Text = string.Format("Aktualizacje oprogramowania {0} zostały ściągnięte. Zainstalować je teraz?", name);
            Result = ResultCheck.Cancel;
        }

        public ResultCheck Result { get; private set; }

        /// <summary>
        /// Czy proces aplikacji nadal działa; gdy nie, nie ma czego zamykać ani na co czekać
        /// </summary>
        public bool ProcessAvaible { get; set; }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // These values are read only at load, so changing ProcessAvaible later does not update
            // the buttons.
            bCloseProcess.Visible = ProcessAvaible;
            bWaitForEnd.Text = ProcessAvaible ? "Instaluj po zamknięciu programu" : "Instaluj";
        }

        private void Answer(ResultCheck result)
        {
            // Result is stored before Close, so the caller can read the choice once ShowDialog
            // returns.
            Result = result;
            Close();
        }

        private void bCancel_Click(object sender, EventArgs e)
        {
            Answer(ResultCheck.Cancel);
        }

        private void bWaitForEnd_Click(object sender, EventArgs e)
        {
            Answer(ResultCheck.WaitForEnd);
        }

        private void bCloseProcess_Click(object sender, EventArgs e)
        {
            Answer(ResultCheck.CloseProcess);
        }
    }
}
