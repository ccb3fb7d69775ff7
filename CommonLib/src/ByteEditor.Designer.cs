namespace CommonLib
{
   partial class ByteEditor
   {
      /// <summary> 
      /// Required designer variable.
      /// </summary>
      private System.ComponentModel.IContainer components = null;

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

      #region Component Designer generated code

      /// <summary> 
      /// Required method for Designer support - do not modify 
      /// the contents of this method with the code editor.
      /// </summary>
      private void InitializeComponent()
      {
         System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
         System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
         this.dataGridChar = new CommonLib.AsciiDataGridView();
         this.dataGridHex = new CommonLib.HexDataGridView();
         ((System.ComponentModel.ISupportInitialize)(this.dataGridChar)).BeginInit();
         ((System.ComponentModel.ISupportInitialize)(this.dataGridHex)).BeginInit();
         this.SuspendLayout();
         // 
         // dataGridChar
         // 
         this.dataGridChar.AllowUserToAddRows = false;
         this.dataGridChar.AllowUserToDeleteRows = false;
         this.dataGridChar.AllowUserToResizeColumns = false;
         this.dataGridChar.AllowUserToResizeRows = false;
         this.dataGridChar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                     | System.Windows.Forms.AnchorStyles.Right)));
         this.dataGridChar.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
         this.dataGridChar.ColumnHeadersVisible = false;
         dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
         dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Window;
         dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
         dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.ControlText;
         dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.InactiveCaption;
         dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.InactiveCaptionText;
         dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
         this.dataGridChar.DefaultCellStyle = dataGridViewCellStyle1;
         this.dataGridChar.Location = new System.Drawing.Point(161, 0);
         this.dataGridChar.Name = "dataGridChar";
         this.dataGridChar.RowHeadersVisible = false;
         this.dataGridChar.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
         this.dataGridChar.Size = new System.Drawing.Size(104, 169);
         this.dataGridChar.StandardTab = true;
         this.dataGridChar.TabIndex = 1;
         this.dataGridChar.SelectionMarkChanged += new System.EventHandler(this.dataGrid_SelectionMarkChanged);
         this.dataGridChar.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGrid_CellValueChanged);
         this.dataGridChar.CurrentCellChanged += new System.EventHandler(this.dataGrid_CurrentCellChanged);
         this.dataGridChar.Scroll += new System.Windows.Forms.ScrollEventHandler(this.dataGrid_Scroll);
         this.dataGridChar.Enter += new System.EventHandler(this.dataGrid_Enter);
         this.dataGridChar.Leave += new System.EventHandler(this.dataGrid_Leave);
         // 
         // dataGridHex
         // 
         this.dataGridHex.AllowUserToAddRows = false;
         this.dataGridHex.AllowUserToDeleteRows = false;
         this.dataGridHex.AllowUserToResizeColumns = false;
         this.dataGridHex.AllowUserToResizeRows = false;
         this.dataGridHex.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
         this.dataGridHex.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
         this.dataGridHex.ColumnHeadersVisible = false;
         dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
         dataGridViewCellStyle2.BackColor = System.Drawing.SystemColors.Window;
         dataGridViewCellStyle2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
         dataGridViewCellStyle2.ForeColor = System.Drawing.SystemColors.ControlText;
         dataGridViewCellStyle2.Format = "x2";
         dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.InactiveCaption;
         dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.InactiveCaptionText;
         dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
         this.dataGridHex.DefaultCellStyle = dataGridViewCellStyle2;
         this.dataGridHex.Location = new System.Drawing.Point(0, 0);
         this.dataGridHex.Name = "dataGridHex";
         this.dataGridHex.RowHeadersVisible = false;
         this.dataGridHex.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
         this.dataGridHex.Size = new System.Drawing.Size(153, 169);
         this.dataGridHex.StandardTab = true;
         this.dataGridHex.TabIndex = 0;
         this.dataGridHex.SelectionMarkChanged += new System.EventHandler(this.dataGrid_SelectionMarkChanged);
         this.dataGridHex.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGrid_CellValueChanged);
         this.dataGridHex.CurrentCellChanged += new System.EventHandler(this.dataGrid_CurrentCellChanged);
         this.dataGridHex.Scroll += new System.Windows.Forms.ScrollEventHandler(this.dataGrid_Scroll);
         this.dataGridHex.Enter += new System.EventHandler(this.dataGrid_Enter);
         this.dataGridHex.Leave += new System.EventHandler(this.dataGrid_Leave);
         // 
         // ByteEditor
         // 
         this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
         this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
         this.Controls.Add(this.dataGridChar);
         this.Controls.Add(this.dataGridHex);
         this.Name = "ByteEditor";
         this.Size = new System.Drawing.Size(265, 169);
         ((System.ComponentModel.ISupportInitialize)(this.dataGridChar)).EndInit();
         ((System.ComponentModel.ISupportInitialize)(this.dataGridHex)).EndInit();
         this.ResumeLayout(false);

      }

      #endregion

      private HexDataGridView dataGridHex;
      private AsciiDataGridView dataGridChar;
   }
}
