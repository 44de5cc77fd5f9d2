using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Dongzr.MidiLite;

using n_VM;
using n_VMForm;
using n_M;
using n_V;
using n_IO;
using n_SG;
using n_SG_MyControl;
using n_CommonData;
using n_ImagePanel;
using n_SG_MyControlPanel;
using n_KeyBoard;


namespace n_VMForm
{
	partial class VMForm : Form
	{
		
		public System.Windows.Forms.ListBox listBoxLibList;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.Button buttonRestore;
		private System.Windows.Forms.Button buttonStatus;
		private System.Windows.Forms.CheckBox checkBoxEditEnable;
		private System.Windows.Forms.Panel panel3;
		private System.Windows.Forms.CheckBox checkBoxDebugMode;
		public System.Windows.Forms.ListBox listBoxCurList;
		public n_SG_MyControlPanel.MyControlPanel myControlPanel1;
		/// <summary>
		/// Designer variable used to keep track of non-visual components.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		
		/// <summary>
		/// This method is required for Windows Forms designer support.
		/// Do not change the method contents inside the source code editor. The Forms designer might
		/// not be able to load this method if it was changed manually.
		/// </summary>
		private void InitializeComponent()
		{
			this.listBoxCurList = new System.Windows.Forms.ListBox();
			this.panel1 = new System.Windows.Forms.Panel();
			this.panel3 = new System.Windows.Forms.Panel();
			this.listBoxLibList = new System.Windows.Forms.ListBox();
			this.panel2 = new System.Windows.Forms.Panel();
			this.myControlPanel1 = new n_SG_MyControlPanel.MyControlPanel();
			this.buttonRestore = new System.Windows.Forms.Button();
			this.buttonStatus = new System.Windows.Forms.Button();
			this.checkBoxEditEnable = new System.Windows.Forms.CheckBox();
			this.checkBoxDebugMode = new System.Windows.Forms.CheckBox();
			this.panel1.SuspendLayout();
			this.panel3.SuspendLayout();
			this.panel2.SuspendLayout();
			this.SuspendLayout();
			// 
			// listBoxCurList
			// 
			this.listBoxCurList.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.listBoxCurList.FormattingEnabled = true;
			this.listBoxCurList.ItemHeight = 12;
			this.listBoxCurList.Location = new System.Drawing.Point(0, 129);
			this.listBoxCurList.Name = "listBoxCurList";
			this.listBoxCurList.Size = new System.Drawing.Size(136, 256);
			this.listBoxCurList.TabIndex = 1;
			this.listBoxCurList.SelectedIndexChanged += new System.EventHandler(this.ListBox1SelectedIndexChanged);
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.panel3);
			this.panel1.Controls.Add(this.panel2);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Right;
			this.panel1.Location = new System.Drawing.Point(381, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(336, 385);
			this.panel1.TabIndex = 2;
			// 
			// panel3
			// 
			this.panel3.Controls.Add(this.listBoxLibList);
			this.panel3.Controls.Add(this.listBoxCurList);
			this.panel3.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel3.Location = new System.Drawing.Point(0, 0);
			this.panel3.Name = "panel3";
			this.panel3.Size = new System.Drawing.Size(136, 385);
			this.panel3.TabIndex = 4;
			// 
			// listBoxLibList
			// 
			this.listBoxLibList.BackColor = System.Drawing.SystemColors.GradientActiveCaption;
			this.listBoxLibList.Dock = System.Windows.Forms.DockStyle.Fill;
			this.listBoxLibList.FormattingEnabled = true;
			this.listBoxLibList.ItemHeight = 12;
			this.listBoxLibList.Items.AddRange(new object[] {
									"光标编辑",
									"场景",
									"窗口",
									"图片面板",
									"按钮",
									"标签",
									"滑动条",
									"数字框",
									"选择框",
									"精灵"});
			this.listBoxLibList.Location = new System.Drawing.Point(0, 0);
			this.listBoxLibList.Name = "listBoxLibList";
			this.listBoxLibList.Size = new System.Drawing.Size(136, 129);
			this.listBoxLibList.TabIndex = 2;
			this.listBoxLibList.Click += new System.EventHandler(this.ListBoxLibListClick);
			// 
			// panel2
			// 
			this.panel2.Controls.Add(this.myControlPanel1);
			this.panel2.Controls.Add(this.buttonRestore);
			this.panel2.Controls.Add(this.buttonStatus);
			this.panel2.Controls.Add(this.checkBoxEditEnable);
			this.panel2.Controls.Add(this.checkBoxDebugMode);
			this.panel2.Dock = System.Windows.Forms.DockStyle.Right;
			this.panel2.Location = new System.Drawing.Point(136, 0);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(200, 385);
			this.panel2.TabIndex = 3;
			// 
			// myControlPanel1
			// 
			this.myControlPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.myControlPanel1.Location = new System.Drawing.Point(0, 104);
			this.myControlPanel1.Name = "myControlPanel1";
			this.myControlPanel1.Size = new System.Drawing.Size(200, 281);
			this.myControlPanel1.TabIndex = 6;
			// 
			// buttonRestore
			// 
			this.buttonRestore.BackColor = System.Drawing.SystemColors.GradientActiveCaption;
			this.buttonRestore.Dock = System.Windows.Forms.DockStyle.Top;
			this.buttonRestore.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.buttonRestore.Font = new System.Drawing.Font("微软雅黑", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
			this.buttonRestore.ForeColor = System.Drawing.Color.Black;
			this.buttonRestore.Location = new System.Drawing.Point(0, 76);
			this.buttonRestore.Name = "buttonRestore";
			this.buttonRestore.Size = new System.Drawing.Size(200, 28);
			this.buttonRestore.TabIndex = 4;
			this.buttonRestore.Text = "更新控件属性";
			this.buttonRestore.UseVisualStyleBackColor = false;
			this.buttonRestore.Click += new System.EventHandler(this.ButtonRestoreClick);
			// 
			// buttonStatus
			// 
			this.buttonStatus.BackColor = System.Drawing.Color.Tan;
			this.buttonStatus.Dock = System.Windows.Forms.DockStyle.Top;
			this.buttonStatus.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.buttonStatus.Font = new System.Drawing.Font("微软雅黑", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
			this.buttonStatus.ForeColor = System.Drawing.Color.Black;
			this.buttonStatus.Location = new System.Drawing.Point(0, 48);
			this.buttonStatus.Name = "buttonStatus";
			this.buttonStatus.Size = new System.Drawing.Size(200, 28);
			this.buttonStatus.TabIndex = 3;
			this.buttonStatus.Text = "暂停刷新";
			this.buttonStatus.UseVisualStyleBackColor = false;
			this.buttonStatus.Click += new System.EventHandler(this.ButtonStatusClick);
			// 
			// checkBoxEditEnable
			// 
			this.checkBoxEditEnable.Dock = System.Windows.Forms.DockStyle.Top;
			this.checkBoxEditEnable.Font = new System.Drawing.Font("微软雅黑", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
			this.checkBoxEditEnable.Location = new System.Drawing.Point(0, 24);
			this.checkBoxEditEnable.Name = "checkBoxEditEnable";
			this.checkBoxEditEnable.Size = new System.Drawing.Size(200, 24);
			this.checkBoxEditEnable.TabIndex = 5;
			this.checkBoxEditEnable.Text = "允许编辑";
			this.checkBoxEditEnable.UseVisualStyleBackColor = true;
			this.checkBoxEditEnable.CheckedChanged += new System.EventHandler(this.CheckBoxEditEnableCheckedChanged);
			// 
			// checkBoxDebugMode
			// 
			this.checkBoxDebugMode.Dock = System.Windows.Forms.DockStyle.Top;
			this.checkBoxDebugMode.Font = new System.Drawing.Font("微软雅黑", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
			this.checkBoxDebugMode.Location = new System.Drawing.Point(0, 0);
			this.checkBoxDebugMode.Name = "checkBoxDebugMode";
			this.checkBoxDebugMode.Size = new System.Drawing.Size(200, 24);
			this.checkBoxDebugMode.TabIndex = 7;
			this.checkBoxDebugMode.Text = "调试模式";
			this.checkBoxDebugMode.UseVisualStyleBackColor = true;
			this.checkBoxDebugMode.CheckedChanged += new System.EventHandler(this.CheckBoxDebugModeCheckedChanged);
			// 
			// VMForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(717, 385);
			this.Controls.Add(this.panel1);
			this.Name = "VMForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "remo";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainFormFormClosing);
			this.Load += new System.EventHandler(this.VMFormLoad);
			this.ClientSizeChanged += new System.EventHandler(this.MainFormClientSizeChanged);
			this.SizeChanged += new System.EventHandler(this.VMFormSizeChanged);
			this.panel1.ResumeLayout(false);
			this.panel3.ResumeLayout(false);
			this.panel2.ResumeLayout(false);
			this.ResumeLayout(false);
		}
	}
}
