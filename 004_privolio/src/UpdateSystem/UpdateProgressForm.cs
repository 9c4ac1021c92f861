using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace privolio.UpdateSystem
{
    /// <summary>
    /// Okno postępu ściągania i instalacji; metody są wołane z innych wątków, więc każda
    /// przekazuje swoją pracę do wątku okna
    /// </summary>
    public partial class UpdateProgressForm : Form
    {
        private readonly ManualResetEvent loaded = new ManualResetEvent(false);

        public UpdateProgressForm()
        {
            InitializeComponent();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            loaded.Set();
        }

        private void OnFormThread(Action action)
        {
            loaded.WaitOne();
            try
            {
                BeginInvoke(action);
            }
            catch (InvalidOperationException)
            {
                // pod Mono okno traci czasem uchwyt po błędzie rysowania GDI+; postęp przepada, ale
                // ściąganie i instalacja, które go zgłaszają, idą dalej
            }
        }

        private static int Percent(int value)
        {
            return Math.Max(0, Math.Min(100, value));
        }

        public void SetImage(Image image)
        {
            OnFormThread(() => pbImage.Image = image);
        }

        public void SetSmallStep(int value)
        {
            OnFormThread(() => pbSmall.Value = Percent(value));
        }

        public void SetBigStep(int value)
        {
            OnFormThread(() => pbBig.Value = Percent(value));
        }

        public void SetSmallLabel(string text)
        {
            OnFormThread(() => lSmall.Text = text);
        }

        public void SetBigLabel(string text)
        {
            OnFormThread(() => lBig.Text = text);
        }

        public void CloseWindow()
        {
            OnFormThread(Close);
        }
    }
}
