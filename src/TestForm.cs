/*
 * Debug window that runs the watch control in-process. Opening it starts the control, the button
 * kills the media gateway service process, and closing it stops the control.
 */
using System;
using System.Windows.Forms;

namespace WatchServices
{
    public partial class TestForm : Form
    {
        WatchSystemControl ws = new WatchSystemControl();

        public TestForm()
        {
            InitializeComponent();

            ws.StartServer();
        }

        private void button1_Click(object sender, EventArgs e)
        {
            ws.Test();
        }

        private void TestForm_Closing(object sender, FormClosingEventArgs e)
        {
            ws.StopServer();
        }
    }
}
