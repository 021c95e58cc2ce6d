using System.ComponentModel;
using System.ServiceProcess;
using System.Timers;
using System.Windows.Forms;
using Microsoft.Win32;



namespace Win7Finger
{
    public partial class Form1:Form
    {
        private IContainer components = null;

        public Form1()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Text = "Form1";
        }
    }
}
