namespace AccessControl
{
    partial class AccessControl
    {
        private System.ComponentModel.IContainer components = null;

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
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle4 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle5 = new System.Windows.Forms.DataGridViewCellStyle();
            this.btnWriteToAS = new System.Windows.Forms.Button();
            this.btnReadFromAS = new System.Windows.Forms.Button();
            this.lbAccessServer = new System.Windows.Forms.ListBox();
            this.listboxContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.tabControl2 = new System.Windows.Forms.TabControl();
            this.tpUserList = new System.Windows.Forms.TabPage();
            this.btnDelete_UserList = new System.Windows.Forms.Button();
            this.btnSave_UserList = new System.Windows.Forms.Button();
            this.dgUserList = new System.Windows.Forms.DataGridView();
            this.dgvcolNo = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dgvcolUsername = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dgvcolPassword = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dgvcolLevel = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dgvcolAdmin = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.dgvcolExclusive = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.dgvcolOrigUsername = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dgvcolOrigAdmin = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dgvcolOrigExclusive = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.tpTxAccessTable = new System.Windows.Forms.TabPage();
            this.btnDelete_TxAccessTable = new System.Windows.Forms.Button();
            this.btnSave_TxAccessTable = new System.Windows.Forms.Button();
            this.dgTxAccessTable = new System.Windows.Forms.DataGridView();
            this.tpUserAccessTable = new System.Windows.Forms.TabPage();
            this.btnSave_UserAccessTable = new System.Windows.Forms.Button();
            this.dgUserAccessTable = new System.Windows.Forms.DataGridView();
            this.lblAccessServer = new System.Windows.Forms.Label();
            this.btnExport = new System.Windows.Forms.Button();
            this.btnImport = new System.Windows.Forms.Button();
            this.btnAddAll = new System.Windows.Forms.Button();
            this.btnRefresh = new System.Windows.Forms.Button();
            this.tabControl2.SuspendLayout();
            this.tpUserList.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgUserList)).BeginInit();
            this.tpTxAccessTable.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgTxAccessTable)).BeginInit();
            this.tpUserAccessTable.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgUserAccessTable)).BeginInit();
            this.SuspendLayout();
            // 
            // btnWriteToAS
            // 
            this.btnWriteToAS.Location = new System.Drawing.Point(9, 278);
            this.btnWriteToAS.Margin = new System.Windows.Forms.Padding(2);
            this.btnWriteToAS.Name = "btnWriteToAS";
            this.btnWriteToAS.Size = new System.Drawing.Size(174, 46);
            this.btnWriteToAS.TabIndex = 5;
            this.btnWriteToAS.Text = "Write Setings To Access Server";
            this.btnWriteToAS.UseVisualStyleBackColor = true;
            this.btnWriteToAS.Click += new System.EventHandler(this.btnWriteToAS_Click);
            // 
            // btnReadFromAS
            // 
            this.btnReadFromAS.Location = new System.Drawing.Point(9, 230);
            this.btnReadFromAS.Margin = new System.Windows.Forms.Padding(2);
            this.btnReadFromAS.Name = "btnReadFromAS";
            this.btnReadFromAS.Size = new System.Drawing.Size(174, 46);
            this.btnReadFromAS.TabIndex = 4;
            this.btnReadFromAS.Text = "Read Settings From Access Server";
            this.btnReadFromAS.UseVisualStyleBackColor = true;
            this.btnReadFromAS.Click += new System.EventHandler(this.btnReadFromAS_Click);
            // 
            // lbAccessServer
            // 
            this.lbAccessServer.ContextMenuStrip = this.listboxContextMenu;
            this.lbAccessServer.FormattingEnabled = true;
            this.lbAccessServer.ItemHeight = 12;
            this.lbAccessServer.Location = new System.Drawing.Point(9, 34);
            this.lbAccessServer.Margin = new System.Windows.Forms.Padding(2);
            this.lbAccessServer.Name = "lbAccessServer";
            this.lbAccessServer.Size = new System.Drawing.Size(174, 136);
            this.lbAccessServer.TabIndex = 1;
            this.lbAccessServer.MouseMove += new System.Windows.Forms.MouseEventHandler(this.lbAccessServer_MouseMove);
            this.lbAccessServer.MouseUp += new System.Windows.Forms.MouseEventHandler(this.lbAccessServer_MouseUp);
            // 
            // listboxContextMenu
            // 
            this.listboxContextMenu.Name = "listboxContextMenu";
            this.listboxContextMenu.Size = new System.Drawing.Size(61, 4);
            this.listboxContextMenu.Opening += new System.ComponentModel.CancelEventHandler(this.listboxContextMenu_Opening);
            // 
            // tabControl2
            // 
            this.tabControl2.Controls.Add(this.tpUserList);
            this.tabControl2.Controls.Add(this.tpTxAccessTable);
            this.tabControl2.Controls.Add(this.tpUserAccessTable);
            this.tabControl2.Font = new System.Drawing.Font("PMingLiU", 12F);
            this.tabControl2.Location = new System.Drawing.Point(200, 10);
            this.tabControl2.Margin = new System.Windows.Forms.Padding(2);
            this.tabControl2.Name = "tabControl2";
            this.tabControl2.SelectedIndex = 0;
            this.tabControl2.Size = new System.Drawing.Size(852, 270);
            this.tabControl2.TabIndex = 8;
            this.tabControl2.SelectedIndexChanged += new System.EventHandler(this.tabControl2_SelectedIndexChanged);
            // 
            // tpUserList
            // 
            this.tpUserList.Controls.Add(this.btnDelete_UserList);
            this.tpUserList.Controls.Add(this.btnSave_UserList);
            this.tpUserList.Controls.Add(this.dgUserList);
            this.tpUserList.Font = new System.Drawing.Font("PMingLiU", 12F);
            this.tpUserList.Location = new System.Drawing.Point(4, 26);
            this.tpUserList.Margin = new System.Windows.Forms.Padding(2);
            this.tpUserList.Name = "tpUserList";
            this.tpUserList.Padding = new System.Windows.Forms.Padding(2);
            this.tpUserList.Size = new System.Drawing.Size(844, 240);
            this.tpUserList.TabIndex = 0;
            this.tpUserList.Text = "User List";
            this.tpUserList.UseVisualStyleBackColor = true;
            // 
            // btnDelete_UserList
            // 
            this.btnDelete_UserList.Location = new System.Drawing.Point(760, 38);
            this.btnDelete_UserList.Margin = new System.Windows.Forms.Padding(2);
            this.btnDelete_UserList.Name = "btnDelete_UserList";
            this.btnDelete_UserList.Size = new System.Drawing.Size(70, 32);
            this.btnDelete_UserList.TabIndex = 1;
            this.btnDelete_UserList.Text = "Delete";
            this.btnDelete_UserList.UseVisualStyleBackColor = true;
            this.btnDelete_UserList.Click += new System.EventHandler(this.btnDelete_UserList_Click);
            // 
            // btnSave_UserList
            // 
            this.btnSave_UserList.Location = new System.Drawing.Point(760, 160);
            this.btnSave_UserList.Margin = new System.Windows.Forms.Padding(2);
            this.btnSave_UserList.Name = "btnSave_UserList";
            this.btnSave_UserList.Size = new System.Drawing.Size(70, 32);
            this.btnSave_UserList.TabIndex = 2;
            this.btnSave_UserList.Text = "Save";
            this.btnSave_UserList.UseVisualStyleBackColor = true;
            this.btnSave_UserList.Visible = false;
            // 
            // dgUserList
            // 
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("PMingLiU", 12F);
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dgUserList.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.dgUserList.ColumnHeadersHeight = 42;
            this.dgUserList.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.dgUserList.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.dgvcolNo,
            this.dgvcolUsername,
            this.dgvcolPassword,
            this.dgvcolLevel,
            this.dgvcolAdmin,
            this.dgvcolExclusive,
            this.dgvcolOrigUsername,
            this.dgvcolOrigAdmin,
            this.dgvcolOrigExclusive});
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle2.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle2.Font = new System.Drawing.Font("PMingLiU", 12F);
            dataGridViewCellStyle2.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dgUserList.DefaultCellStyle = dataGridViewCellStyle2;
            this.dgUserList.EditMode = System.Windows.Forms.DataGridViewEditMode.EditOnEnter;
            this.dgUserList.Location = new System.Drawing.Point(0, 0);
            this.dgUserList.Margin = new System.Windows.Forms.Padding(2);
            this.dgUserList.Name = "dgUserList";
            this.dgUserList.RowTemplate.Height = 42;
            this.dgUserList.Size = new System.Drawing.Size(746, 240);
            this.dgUserList.TabIndex = 0;
            this.dgUserList.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgUserList_CellClick);
            this.dgUserList.CellEndEdit += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgUserList_CellEndEdit);
            this.dgUserList.RowLeave += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgUserList_RowLeave);
            // 
            // dgvcolNo
            // 
            this.dgvcolNo.Frozen = true;
            this.dgvcolNo.HeaderText = "No.";
            this.dgvcolNo.Name = "dgvcolNo";
            this.dgvcolNo.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.dgvcolNo.Width = 50;
            // 
            // dgvcolUsername
            // 
            this.dgvcolUsername.Frozen = true;
            this.dgvcolUsername.HeaderText = "Username";
            this.dgvcolUsername.MaxInputLength = 16;
            this.dgvcolUsername.Name = "dgvcolUsername";
            this.dgvcolUsername.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.dgvcolUsername.Width = 160;
            // 
            // dgvcolPassword
            // 
            this.dgvcolPassword.Frozen = true;
            this.dgvcolPassword.HeaderText = "Password";
            this.dgvcolPassword.MaxInputLength = 16;
            this.dgvcolPassword.Name = "dgvcolPassword";
            this.dgvcolPassword.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.dgvcolPassword.Width = 160;
            // 
            // dgvcolLevel
            // 
            dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            this.dgvcolLevel.DefaultCellStyle = dataGridViewCellStyle3;
            this.dgvcolLevel.Frozen = true;
            this.dgvcolLevel.HeaderText = "Privilege";
            this.dgvcolLevel.Name = "dgvcolLevel";
            this.dgvcolLevel.ReadOnly = true;
            this.dgvcolLevel.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.dgvcolLevel.Width = 120;
            // 
            // dgvcolAdmin
            // 
            this.dgvcolAdmin.Frozen = true;
            this.dgvcolAdmin.HeaderText = "Admin";
            this.dgvcolAdmin.Name = "dgvcolAdmin";
            this.dgvcolAdmin.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.dgvcolAdmin.Width = 80;
            // 
            // dgvcolExclusive
            // 
            this.dgvcolExclusive.Frozen = true;
            this.dgvcolExclusive.HeaderText = "Exclusive";
            this.dgvcolExclusive.Name = "dgvcolExclusive";
            // 
            // dgvcolOrigUsername
            // 
            this.dgvcolOrigUsername.Frozen = true;
            this.dgvcolOrigUsername.HeaderText = "hidOrigUsername";
            this.dgvcolOrigUsername.Name = "dgvcolOrigUsername";
            this.dgvcolOrigUsername.Visible = false;
            // 
            // dgvcolOrigAdmin
            // 
            this.dgvcolOrigAdmin.HeaderText = "hidOrigIsAdmin";
            this.dgvcolOrigAdmin.Name = "dgvcolOrigAdmin";
            this.dgvcolOrigAdmin.ReadOnly = true;
            this.dgvcolOrigAdmin.Visible = false;
            // 
            // dgvcolOrigExclusive
            // 
            this.dgvcolOrigExclusive.HeaderText = "hidOrigIsExclusive";
            this.dgvcolOrigExclusive.Name = "dgvcolOrigExclusive";
            this.dgvcolOrigExclusive.Visible = false;
            // 
            // tpTxAccessTable
            // 
            this.tpTxAccessTable.Controls.Add(this.btnDelete_TxAccessTable);
            this.tpTxAccessTable.Controls.Add(this.btnSave_TxAccessTable);
            this.tpTxAccessTable.Controls.Add(this.dgTxAccessTable);
            this.tpTxAccessTable.Location = new System.Drawing.Point(4, 26);
            this.tpTxAccessTable.Margin = new System.Windows.Forms.Padding(2);
            this.tpTxAccessTable.Name = "tpTxAccessTable";
            this.tpTxAccessTable.Padding = new System.Windows.Forms.Padding(2);
            this.tpTxAccessTable.Size = new System.Drawing.Size(844, 240);
            this.tpTxAccessTable.TabIndex = 1;
            this.tpTxAccessTable.Text = "TX Access Table";
            this.tpTxAccessTable.UseVisualStyleBackColor = true;
            // 
            // btnDelete_TxAccessTable
            // 
            this.btnDelete_TxAccessTable.Location = new System.Drawing.Point(679, 38);
            this.btnDelete_TxAccessTable.Margin = new System.Windows.Forms.Padding(2);
            this.btnDelete_TxAccessTable.Name = "btnDelete_TxAccessTable";
            this.btnDelete_TxAccessTable.Size = new System.Drawing.Size(70, 32);
            this.btnDelete_TxAccessTable.TabIndex = 1;
            this.btnDelete_TxAccessTable.Text = "Delete";
            this.btnDelete_TxAccessTable.UseVisualStyleBackColor = true;
            this.btnDelete_TxAccessTable.Click += new System.EventHandler(this.btnDelete_TxAccessTable_Click);
            // 
            // btnSave_TxAccessTable
            // 
            this.btnSave_TxAccessTable.Location = new System.Drawing.Point(679, 160);
            this.btnSave_TxAccessTable.Margin = new System.Windows.Forms.Padding(2);
            this.btnSave_TxAccessTable.Name = "btnSave_TxAccessTable";
            this.btnSave_TxAccessTable.Size = new System.Drawing.Size(70, 32);
            this.btnSave_TxAccessTable.TabIndex = 2;
            this.btnSave_TxAccessTable.Text = "Save";
            this.btnSave_TxAccessTable.UseVisualStyleBackColor = true;
            this.btnSave_TxAccessTable.Visible = false;
            // 
            // dgTxAccessTable
            // 
            this.dgTxAccessTable.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgTxAccessTable.ColumnHeadersVisible = false;
            dataGridViewCellStyle4.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle4.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle4.Font = new System.Drawing.Font("PMingLiU", 12F);
            dataGridViewCellStyle4.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle4.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle4.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle4.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.dgTxAccessTable.DefaultCellStyle = dataGridViewCellStyle4;
            this.dgTxAccessTable.EditMode = System.Windows.Forms.DataGridViewEditMode.EditOnEnter;
            this.dgTxAccessTable.Location = new System.Drawing.Point(0, 0);
            this.dgTxAccessTable.Margin = new System.Windows.Forms.Padding(2);
            this.dgTxAccessTable.MultiSelect = false;
            this.dgTxAccessTable.Name = "dgTxAccessTable";
            this.dgTxAccessTable.RowHeadersVisible = false;
            this.dgTxAccessTable.RowTemplate.Height = 42;
            this.dgTxAccessTable.RowTemplate.ReadOnly = true;
            this.dgTxAccessTable.Size = new System.Drawing.Size(663, 210);
            this.dgTxAccessTable.TabIndex = 0;
            this.dgTxAccessTable.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgTxAccessTable_CellClick);
            this.dgTxAccessTable.CellEndEdit += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgTxAccessTable_CellEndEdit);
            // 
            // tpUserAccessTable
            // 
            this.tpUserAccessTable.Controls.Add(this.btnSave_UserAccessTable);
            this.tpUserAccessTable.Controls.Add(this.dgUserAccessTable);
            this.tpUserAccessTable.Location = new System.Drawing.Point(4, 26);
            this.tpUserAccessTable.Margin = new System.Windows.Forms.Padding(2);
            this.tpUserAccessTable.Name = "tpUserAccessTable";
            this.tpUserAccessTable.Padding = new System.Windows.Forms.Padding(2);
            this.tpUserAccessTable.Size = new System.Drawing.Size(844, 240);
            this.tpUserAccessTable.TabIndex = 2;
            this.tpUserAccessTable.Text = "User Access Table";
            this.tpUserAccessTable.UseVisualStyleBackColor = true;
            // 
            // btnSave_UserAccessTable
            // 
            this.btnSave_UserAccessTable.Location = new System.Drawing.Point(679, 160);
            this.btnSave_UserAccessTable.Margin = new System.Windows.Forms.Padding(2);
            this.btnSave_UserAccessTable.Name = "btnSave_UserAccessTable";
            this.btnSave_UserAccessTable.Size = new System.Drawing.Size(70, 32);
            this.btnSave_UserAccessTable.TabIndex = 1;
            this.btnSave_UserAccessTable.Text = "Save";
            this.btnSave_UserAccessTable.UseVisualStyleBackColor = true;
            this.btnSave_UserAccessTable.Visible = false;
            // 
            // dgUserAccessTable
            // 
            this.dgUserAccessTable.AllowUserToAddRows = false;
            this.dgUserAccessTable.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgUserAccessTable.ColumnHeadersVisible = false;
            dataGridViewCellStyle5.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle5.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle5.Font = new System.Drawing.Font("PMingLiU", 12F);
            dataGridViewCellStyle5.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle5.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle5.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle5.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.dgUserAccessTable.DefaultCellStyle = dataGridViewCellStyle5;
            this.dgUserAccessTable.EditMode = System.Windows.Forms.DataGridViewEditMode.EditOnEnter;
            this.dgUserAccessTable.Location = new System.Drawing.Point(0, 0);
            this.dgUserAccessTable.Margin = new System.Windows.Forms.Padding(2);
            this.dgUserAccessTable.MultiSelect = false;
            this.dgUserAccessTable.Name = "dgUserAccessTable";
            this.dgUserAccessTable.RowHeadersVisible = false;
            this.dgUserAccessTable.RowTemplate.Height = 42;
            this.dgUserAccessTable.Size = new System.Drawing.Size(637, 210);
            this.dgUserAccessTable.TabIndex = 0;
            this.dgUserAccessTable.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgUserAccessTable_CellClick);
            this.dgUserAccessTable.CellEndEdit += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgUserAccessTable_CellEndEdit);
            // 
            // lblAccessServer
            // 
            this.lblAccessServer.AutoSize = true;
            this.lblAccessServer.Location = new System.Drawing.Point(10, 10);
            this.lblAccessServer.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblAccessServer.Name = "lblAccessServer";
            this.lblAccessServer.Size = new System.Drawing.Size(0, 12);
            this.lblAccessServer.TabIndex = 0;
            // 
            // btnExport
            // 
            this.btnExport.Location = new System.Drawing.Point(98, 326);
            this.btnExport.Margin = new System.Windows.Forms.Padding(2);
            this.btnExport.Name = "btnExport";
            this.btnExport.Size = new System.Drawing.Size(85, 46);
            this.btnExport.TabIndex = 7;
            this.btnExport.Text = "Export";
            this.btnExport.UseVisualStyleBackColor = true;
            this.btnExport.Click += new System.EventHandler(this.btnExport_Click);
            // 
            // btnImport
            // 
            this.btnImport.Location = new System.Drawing.Point(9, 326);
            this.btnImport.Margin = new System.Windows.Forms.Padding(2);
            this.btnImport.Name = "btnImport";
            this.btnImport.Size = new System.Drawing.Size(85, 46);
            this.btnImport.TabIndex = 6;
            this.btnImport.Text = "Import";
            this.btnImport.UseVisualStyleBackColor = true;
            this.btnImport.Click += new System.EventHandler(this.btnImport_Click);
            // 
            // btnAddAll
            // 
            this.btnAddAll.Location = new System.Drawing.Point(98, 182);
            this.btnAddAll.Margin = new System.Windows.Forms.Padding(2);
            this.btnAddAll.Name = "btnAddAll";
            this.btnAddAll.Size = new System.Drawing.Size(85, 46);
            this.btnAddAll.TabIndex = 3;
            this.btnAddAll.Text = "Add all";
            this.btnAddAll.UseVisualStyleBackColor = true;
            this.btnAddAll.Click += new System.EventHandler(this.btnAddAll_Click);
            // 
            // btnRefresh
            // 
            this.btnRefresh.Location = new System.Drawing.Point(9, 182);
            this.btnRefresh.Margin = new System.Windows.Forms.Padding(2);
            this.btnRefresh.Name = "btnRefresh";
            this.btnRefresh.Size = new System.Drawing.Size(85, 46);
            this.btnRefresh.TabIndex = 2;
            this.btnRefresh.Text = "Refresh";
            this.btnRefresh.UseVisualStyleBackColor = true;
            this.btnRefresh.Click += new System.EventHandler(this.btnRefresh_Click);
            // 
            // AccessControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1053, 388);
            this.Controls.Add(this.btnAddAll);
            this.Controls.Add(this.btnRefresh);
            this.Controls.Add(this.btnExport);
            this.Controls.Add(this.btnImport);
            this.Controls.Add(this.lblAccessServer);
            this.Controls.Add(this.btnWriteToAS);
            this.Controls.Add(this.btnReadFromAS);
            this.Controls.Add(this.lbAccessServer);
            this.Controls.Add(this.tabControl2);
            this.Margin = new System.Windows.Forms.Padding(2);
            this.Name = "AccessControl";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "AccessControl v2.1.2";
            this.Load += new System.EventHandler(this.AccessControl_Load);
            this.Resize += new System.EventHandler(this.AccessControl_Resize);
            this.tabControl2.ResumeLayout(false);
            this.tpUserList.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgUserList)).EndInit();
            this.tpTxAccessTable.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgTxAccessTable)).EndInit();
            this.tpUserAccessTable.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgUserAccessTable)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Button btnWriteToAS;
        private System.Windows.Forms.Button btnReadFromAS;
        private System.Windows.Forms.ListBox lbAccessServer;
        private System.Windows.Forms.TabControl tabControl2;
        private System.Windows.Forms.TabPage tpUserList;
        private System.Windows.Forms.Button btnDelete_UserList;
        private System.Windows.Forms.Button btnSave_UserList;
        private System.Windows.Forms.DataGridView dgUserList;
        private System.Windows.Forms.TabPage tpTxAccessTable;
        private System.Windows.Forms.Button btnSave_TxAccessTable;
        private System.Windows.Forms.DataGridView dgTxAccessTable;
        private System.Windows.Forms.TabPage tpUserAccessTable;
        private System.Windows.Forms.Button btnSave_UserAccessTable;
        private System.Windows.Forms.DataGridView dgUserAccessTable;
        private System.Windows.Forms.Label lblAccessServer;
        private System.Windows.Forms.Button btnDelete_TxAccessTable;
        private System.Windows.Forms.ContextMenuStrip listboxContextMenu;
        private System.Windows.Forms.Button btnExport;
        private System.Windows.Forms.Button btnImport;
        private System.Windows.Forms.Button btnAddAll;
        private System.Windows.Forms.Button btnRefresh;
        private System.Windows.Forms.DataGridViewTextBoxColumn dgvcolNo;
        private System.Windows.Forms.DataGridViewTextBoxColumn dgvcolUsername;
        private System.Windows.Forms.DataGridViewTextBoxColumn dgvcolPassword;
        private System.Windows.Forms.DataGridViewTextBoxColumn dgvcolLevel;
        private System.Windows.Forms.DataGridViewCheckBoxColumn dgvcolAdmin;
        private System.Windows.Forms.DataGridViewCheckBoxColumn dgvcolExclusive;
        private System.Windows.Forms.DataGridViewTextBoxColumn dgvcolOrigUsername;
        private System.Windows.Forms.DataGridViewTextBoxColumn dgvcolOrigAdmin;
        private System.Windows.Forms.DataGridViewTextBoxColumn dgvcolOrigExclusive;
    }
}
