namespace testCanApp
{
	partial class CanNodeForm
	{
		/// <summary>
		/// Designer variable used to keep track of non-visual components.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.TabControl tabControlSpaces;
		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.TabPage tabCAN;
		private System.Windows.Forms.TabPage tabLOG;
		private System.Windows.Forms.TextBox textBoxLog;
		private System.Windows.Forms.TabPage tabConnections;
		private System.Windows.Forms.Label labelConnections;
		private System.Windows.Forms.Button buttonUpdateConnections;
		private System.Windows.Forms.Button buttonExit;
		private System.Windows.Forms.Button buttonRes;
		private System.Windows.Forms.Button buttonGetResource;
		private System.Windows.Forms.Button buttonFail;
		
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
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.buttonFail = new System.Windows.Forms.Button();
			this.buttonGetResource = new System.Windows.Forms.Button();
			this.buttonRes = new System.Windows.Forms.Button();
			this.buttonExit = new System.Windows.Forms.Button();
			this.tabControlSpaces = new System.Windows.Forms.TabControl();
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.tabCAN = new System.Windows.Forms.TabPage();
			this.tabLOG = new System.Windows.Forms.TabPage();
			this.textBoxLog = new System.Windows.Forms.TextBox();
			this.tabConnections = new System.Windows.Forms.TabPage();
			this.buttonUpdateConnections = new System.Windows.Forms.Button();
			this.labelConnections = new System.Windows.Forms.Label();
			this.groupBox1.SuspendLayout();
			this.tabControl1.SuspendLayout();
			this.tabCAN.SuspendLayout();
			this.tabLOG.SuspendLayout();
			this.tabConnections.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.buttonFail);
			this.groupBox1.Controls.Add(this.buttonGetResource);
			this.groupBox1.Controls.Add(this.buttonRes);
			this.groupBox1.Controls.Add(this.buttonExit);
			this.groupBox1.Dock = System.Windows.Forms.DockStyle.Top;
			this.groupBox1.Location = new System.Drawing.Point(3, 3);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(205, 81);
			this.groupBox1.TabIndex = 1;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Controls";
			// 
			// buttonFail
			// 
			this.buttonFail.Location = new System.Drawing.Point(7, 48);
			this.buttonFail.Name = "buttonFail";
			this.buttonFail.Size = new System.Drawing.Size(51, 23);
			this.buttonFail.TabIndex = 3;
			this.buttonFail.Text = "Fail";
			this.buttonFail.UseVisualStyleBackColor = true;
			this.buttonFail.Visible = false;
			this.buttonFail.Click += new System.EventHandler(this.buttonFail_Click);
			// 
			// buttonGetResource
			// 
			this.buttonGetResource.Location = new System.Drawing.Point(137, 48);
			this.buttonGetResource.Name = "buttonGetResource";
			this.buttonGetResource.Size = new System.Drawing.Size(62, 23);
			this.buttonGetResource.TabIndex = 2;
			this.buttonGetResource.Text = "getRes";
			this.buttonGetResource.UseVisualStyleBackColor = true;
			this.buttonGetResource.Click += new System.EventHandler(this.buttonGetResource_Click);
			// 
			// buttonRes
			// 
			this.buttonRes.Location = new System.Drawing.Point(137, 19);
			this.buttonRes.Name = "buttonRes";
			this.buttonRes.Size = new System.Drawing.Size(62, 23);
			this.buttonRes.TabIndex = 1;
			this.buttonRes.Text = "newRes";
			this.buttonRes.UseVisualStyleBackColor = true;
			this.buttonRes.Click += new System.EventHandler(this.buttonRes_Click);
			// 
			// buttonExit
			// 
			this.buttonExit.Location = new System.Drawing.Point(7, 19);
			this.buttonExit.Name = "buttonExit";
			this.buttonExit.Size = new System.Drawing.Size(51, 23);
			this.buttonExit.TabIndex = 0;
			this.buttonExit.Text = "Exit";
			this.buttonExit.UseVisualStyleBackColor = true;
			this.buttonExit.Click += new System.EventHandler(this.buttonExit_Click);
			// 
			// tabControlSpaces
			// 
			this.tabControlSpaces.Location = new System.Drawing.Point(6, 90);
			this.tabControlSpaces.Name = "tabControlSpaces";
			this.tabControlSpaces.SelectedIndex = 0;
			this.tabControlSpaces.Size = new System.Drawing.Size(200, 200);
			this.tabControlSpaces.TabIndex = 2;
			// 
			// tabControl1
			// 
			this.tabControl1.Controls.Add(this.tabCAN);
			this.tabControl1.Controls.Add(this.tabLOG);
			this.tabControl1.Controls.Add(this.tabConnections);
			this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabControl1.Location = new System.Drawing.Point(0, 0);
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.Size = new System.Drawing.Size(219, 324);
			this.tabControl1.TabIndex = 3;
			// 
			// tabCAN
			// 
			this.tabCAN.Controls.Add(this.groupBox1);
			this.tabCAN.Controls.Add(this.tabControlSpaces);
			this.tabCAN.Location = new System.Drawing.Point(4, 22);
			this.tabCAN.Name = "tabCAN";
			this.tabCAN.Padding = new System.Windows.Forms.Padding(3);
			this.tabCAN.Size = new System.Drawing.Size(211, 298);
			this.tabCAN.TabIndex = 0;
			this.tabCAN.Text = "CAN";
			this.tabCAN.UseVisualStyleBackColor = true;
			// 
			// tabLOG
			// 
			this.tabLOG.Controls.Add(this.textBoxLog);
			this.tabLOG.Location = new System.Drawing.Point(4, 22);
			this.tabLOG.Name = "tabLOG";
			this.tabLOG.Padding = new System.Windows.Forms.Padding(3);
			this.tabLOG.Size = new System.Drawing.Size(211, 298);
			this.tabLOG.TabIndex = 1;
			this.tabLOG.Text = "LOG";
			this.tabLOG.UseVisualStyleBackColor = true;
			// 
			// textBoxLog
			// 
			this.textBoxLog.Dock = System.Windows.Forms.DockStyle.Fill;
			this.textBoxLog.Location = new System.Drawing.Point(3, 3);
			this.textBoxLog.Multiline = true;
			this.textBoxLog.Name = "textBoxLog";
			this.textBoxLog.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.textBoxLog.Size = new System.Drawing.Size(205, 292);
			this.textBoxLog.TabIndex = 0;
			// 
			// tabConnections
			// 
			this.tabConnections.Controls.Add(this.buttonUpdateConnections);
			this.tabConnections.Controls.Add(this.labelConnections);
			this.tabConnections.Location = new System.Drawing.Point(4, 22);
			this.tabConnections.Name = "tabConnections";
			this.tabConnections.Padding = new System.Windows.Forms.Padding(3);
			this.tabConnections.Size = new System.Drawing.Size(211, 298);
			this.tabConnections.TabIndex = 2;
			this.tabConnections.Text = "Connections";
			this.tabConnections.UseVisualStyleBackColor = true;
			// 
			// buttonUpdateConnections
			// 
			this.buttonUpdateConnections.Location = new System.Drawing.Point(7, 250);
			this.buttonUpdateConnections.Name = "buttonUpdateConnections";
			this.buttonUpdateConnections.Size = new System.Drawing.Size(75, 23);
			this.buttonUpdateConnections.TabIndex = 1;
			this.buttonUpdateConnections.Text = "Update";
			this.buttonUpdateConnections.UseVisualStyleBackColor = true;
			this.buttonUpdateConnections.Click += new System.EventHandler(this.buttonUpdateConnections_Click);
			// 
			// labelConnections
			// 
			this.labelConnections.AutoSize = true;
			this.labelConnections.Location = new System.Drawing.Point(8, 3);
			this.labelConnections.Name = "labelConnections";
			this.labelConnections.Size = new System.Drawing.Size(0, 13);
			this.labelConnections.TabIndex = 0;
			// 
			// CanNodeForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(219, 324);
			this.Controls.Add(this.tabControl1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
			this.Name = "CanNodeForm";
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.Text = "CanNode";
			this.groupBox1.ResumeLayout(false);
			this.tabControl1.ResumeLayout(false);
			this.tabCAN.ResumeLayout(false);
			this.tabLOG.ResumeLayout(false);
			this.tabLOG.PerformLayout();
			this.tabConnections.ResumeLayout(false);
			this.tabConnections.PerformLayout();
			this.ResumeLayout(false);

		}
		
		#endregion
	}
}
