namespace vstudio2
{
    partial class Form1
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private ElekInterface elekInterface;
        private System.Windows.Forms.TextBox serial;
        private System.Windows.Forms.TextBox computer;
        private System.Windows.Forms.TextBox key;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Button okRegister;
        private System.Windows.Forms.GroupBox register;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.elekInterface = new vstudio2.ElekInterface();
            this.serial = new System.Windows.Forms.TextBox();
            this.computer = new System.Windows.Forms.TextBox();
            this.key = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.okRegister = new System.Windows.Forms.Button();
            this.register = new System.Windows.Forms.GroupBox();
            this.register.SuspendLayout();
            this.SuspendLayout();
            // 
            // elekInterface
            // 
            this.elekInterface.Location = new System.Drawing.Point(12, 12);
            this.elekInterface.Name = "elekInterface";
            this.elekInterface.Size = new System.Drawing.Size(992, 717);
            this.elekInterface.TabIndex = 0;
            this.elekInterface.MouseClick += new System.Windows.Forms.MouseEventHandler(this.elekInterface_MouseClick);
            // 
            // serial
            // 
            this.serial.Location = new System.Drawing.Point(6, 42);
            this.serial.Name = "serial";
            this.serial.Size = new System.Drawing.Size(349, 20);
            this.serial.TabIndex = 0;
            // 
            // computer
            // 
            this.computer.Location = new System.Drawing.Point(6, 92);
            this.computer.Name = "computer";
            this.computer.Size = new System.Drawing.Size(349, 20);
            this.computer.TabIndex = 1;
            // 
            // key
            // 
            this.key.Location = new System.Drawing.Point(6, 140);
            this.key.Name = "key";
            this.key.Size = new System.Drawing.Size(349, 20);
            this.key.TabIndex = 2;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
            this.label1.Location = new System.Drawing.Point(6, 26);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(33, 13);
            this.label1.TabIndex = 3;
            this.label1.Text = "Serial";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
            this.label2.Location = new System.Drawing.Point(6, 76);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(66, 13);
            this.label2.TabIndex = 4;
            this.label2.Text = "Computer ID";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
            this.label3.Location = new System.Drawing.Point(6, 124);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(25, 13);
            this.label3.TabIndex = 5;
            this.label3.Text = "Key";
            // 
            // okRegister
            // 
            this.okRegister.BackColor = System.Drawing.Color.DarkGoldenrod;
            this.okRegister.Location = new System.Drawing.Point(146, 178);
            this.okRegister.Name = "okRegister";
            this.okRegister.Size = new System.Drawing.Size(81, 23);
            this.okRegister.TabIndex = 6;
            this.okRegister.Text = "OK";
            this.okRegister.UseVisualStyleBackColor = false;
            this.okRegister.Click += new System.EventHandler(this.okRegister_Click);
            // 
            // register
            // 
            this.register.Controls.Add(this.okRegister);
            this.register.Controls.Add(this.label3);
            this.register.Controls.Add(this.label2);
            this.register.Controls.Add(this.label1);
            this.register.Controls.Add(this.key);
            this.register.Controls.Add(this.computer);
            this.register.Controls.Add(this.serial);
            this.register.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
            this.register.Location = new System.Drawing.Point(23, 27);
            this.register.Name = "register";
            this.register.Size = new System.Drawing.Size(361, 218);
            this.register.TabIndex = 1;
            this.register.TabStop = false;
            this.register.Text = "Registration Information";
            // 
            // Form1
            // 
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(0)))));
            this.ClientSize = new System.Drawing.Size(1016, 741);
            this.Controls.Add(this.register);
            this.Controls.Add(this.elekInterface);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "Form1";
            this.Text = "pribera V-STUDIO 2.1.3";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.MouseClick += new System.Windows.Forms.MouseEventHandler(this.Form1_MouseClick);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
            this.Resize += new System.EventHandler(this.Form1_Resize);
            this.register.ResumeLayout(false);
            this.register.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

    }
}
