/*
 * Fixed-size dialog that shows a background picture, a stop picture and a line of status text
 * painted below the background. All captions, images, prompts and the stop action come from the
 * IFormThread passed in. As an IThreadServer, it lets a worker push text and ask for closing, and
 * both calls marshal to the UI thread with BeginInvoke when made from another thread. Clicking
 * stop and closing the window both ask for confirmation, but only while the provider reports work
 * in progress.
 */
using System;
using System.Windows.Forms;

namespace GetResource
{
    public class FormThread : Form, IThreadServer
    {
        IFormThread m_IServer;
        public FormThread()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Chains to this() so the picture boxes exist before they are filled. picBg is resized to
        /// match its image.
        /// </summary>
        public FormThread(IFormThread IServer):this()
        {
            m_IServer = IServer;
            picBg.Image = m_IServer.BackImage; 
            picBg.Size = m_IServer.BackImage.Size;

            picStop.Image = m_IServer.StopPicture1;
            Text = m_IServer.Caption;
        }

        private void InitializeComponent()
        {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FormThread));
            this.picStop = new System.Windows.Forms.PictureBox();
            this.picBg = new System.Windows.Forms.PictureBox();
            this.SuspendLayout();
            // 
            // picStop
            // 
            this.picStop.Location = new System.Drawing.Point(344, 203);
            this.picStop.Name = "picStop";
            this.picStop.Size = new System.Drawing.Size(37, 15);
            this.picStop.TabIndex = 0;
            this.picStop.TabStop = false;
            this.picStop.Click += new System.EventHandler(this.picStop_Click);
            this.picStop.MouseEnter += new System.EventHandler(this.picStop_MouseEnter);
            this.picStop.MouseLeave += new System.EventHandler(this.picStop_MouseLeave);
            // 
            // picBg
            // 
            this.picBg.Location = new System.Drawing.Point(0, 0);
            this.picBg.Name = "picBg";
            this.picBg.TabIndex = 1;
            this.picBg.TabStop = false;
            // 
            // FormThread
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
            this.BackColor = System.Drawing.SystemColors.ControlText;
            this.ClientSize = new System.Drawing.Size(392, 221);
            this.Controls.Add(this.picStop);
            this.Controls.Add(this.picBg);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormThread";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Closing += new System.ComponentModel.CancelEventHandler(this.FormThread_Closing);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.FormThread_Paint);
            this.ResumeLayout(false);
        }

        private void picStop_Click(object sender, EventArgs e)
        {
            // Does nothing while idle. After the user confirms, it stops the work and then closes,
            // which still raises FormThread_Closing.
            if (m_IServer.IsWorking && GetMsgYes(m_IServer.StopClickedHint))
            {
                m_IServer.Stop();

                Close();
            }
        }
        private bool GetMsgYes(string Message)
        {
            DialogResult ret = MessageBox.Show(Message, "系统提示",
                MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            return ret == DialogResult.Yes;
        }
        string m_strShow = "";

        public bool ShowProgress(string Info)
        {
            // Null becomes "" so the painting code always has a string to draw. BeginInvoke queues
            // the repaint without waiting, and the method always returns true.
            m_strShow = Info == null ? "" : Info;
            if (InvokeRequired)
                BeginInvoke(new MethodInvoker(Invalidate));
            else
                Invalidate();
            return true;
        }

        public void ThreadStatusChange(int nTag)
        {
            // Only tag 2 closes the window, and every other value is ignored. Closing still goes
            // through FormThread_Closing, so the user is asked if work is still reported.
            if (nTag == 2)
            {
                if (InvokeRequired)
                    BeginInvoke(new MethodInvoker(Close));
                else
                    Close();
            }
        }

        private void picStop_MouseEnter(object sender, EventArgs e)
        {
            picStop.Image = m_IServer.StopPicture2;
        }

        private void picStop_MouseLeave(object sender, EventArgs e)
        {
            picStop.Image = m_IServer.StopPicture1;
        }

        private void FormThread_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (m_IServer.IsWorking)
            {
                if (GetMsgYes(m_IServer.CloseWindowHint))
                {
                    m_IServer.Stop();
                }
                else
                    e.Cancel = true;
            }

        }

        private void FormThread_Paint(object sender, PaintEventArgs e)
        {
            // The text is drawn 5 px from the left and 4 px below the background image, in white
            // on the form's ControlText back colour.
            e.Graphics.DrawString(m_strShow, Font, System.Drawing.Brushes.White,
                new System.Drawing.Point(5, picBg.Height+4));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        private System.ComponentModel.Container components = null;
        private System.Windows.Forms.PictureBox picStop;
        private System.Windows.Forms.PictureBox picBg;

        #endregion

    }
}
