namespace IntegratedVision
{
    partial class ResultMappingContextControl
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
                ResultMappingService.Instance.BeforeSaveExecute -= ResultMappingService_BeforeSaveExecute;
                ResultMappingService.Instance.InSightStateChanged -= ResultMappingService_InSightStateChanged;
                ResultMappingService.Instance.JobConfirmation -= ResultMappingService_JobConfirmation;
                ResultMappingService.Instance.ResultsChanged -= ResultMappingService_ResultsChanged;
                ResultMappingService.Instance.ToolNameChanged -= ResultMappingService_ToolNameChanged;

                EZSystem = null;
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ResultMappingContextControl));
            this.grdMapping = new System.Windows.Forms.DataGridView();
            this.colComponent = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colDataType = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colResultGroup = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.colResult = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colValue = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.btnRevert = new System.Windows.Forms.Button();
            this.dataGridViewTextBoxColumn1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewComboBoxColumn1 = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.dataGridViewTextBoxColumn3 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn4 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.panel1 = new System.Windows.Forms.Panel();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.panel2 = new System.Windows.Forms.Panel();
            this.labelCameraTargetInputs = new System.Windows.Forms.Label();
            this.panel3 = new System.Windows.Forms.Panel();
            this.grdTarget = new System.Windows.Forms.DataGridView();
            this.colTargetComponent = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colTargetValue = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.labelResultingCamTarget = new System.Windows.Forms.Label();
            this.ctxItemType = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripDelete = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripRename = new System.Windows.Forms.ToolStripMenuItem();
            this.lstItemTypes = new System.Windows.Forms.ListView();
            this.btnAddItemType = new System.Windows.Forms.Button();
            this.btnDeleteItemType = new System.Windows.Forms.Button();
            this.btnRenameItemType = new System.Windows.Forms.Button();
            this.grpItemTypes = new System.Windows.Forms.GroupBox();
            this.errorProviderItem = new System.Windows.Forms.ErrorProvider(this.components);
            this.errorProviderResult = new System.Windows.Forms.ErrorProvider(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.grdMapping)).BeginInit();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.panel3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grdTarget)).BeginInit();
            this.ctxItemType.SuspendLayout();
            this.grpItemTypes.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorProviderItem)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProviderResult)).BeginInit();
            this.SuspendLayout();
            //
            // grdMapping
            //
            this.grdMapping.AllowUserToAddRows = false;
            this.grdMapping.AllowUserToDeleteRows = false;
            this.grdMapping.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.grdMapping.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.grdMapping.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.colComponent,
            this.colDataType,
            this.colResultGroup,
            this.colResult,
            this.colValue});
            resources.ApplyResources(this.grdMapping, "grdMapping");
            this.grdMapping.EditMode = System.Windows.Forms.DataGridViewEditMode.EditOnEnter;
            this.grdMapping.Name = "grdMapping";
            this.grdMapping.RowHeadersVisible = false;
            this.grdMapping.CellFormatting += new System.Windows.Forms.DataGridViewCellFormattingEventHandler(this.grdMapping_CellFormatting);
            this.grdMapping.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.grdMapping_CellValueChanged);
            //
            // colComponent
            //
            this.colComponent.FillWeight = 80F;
            resources.ApplyResources(this.colComponent, "colComponent");
            this.colComponent.Name = "colComponent";
            this.colComponent.ReadOnly = true;
            this.colComponent.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            //
            // colDataType
            //
            this.colDataType.FillWeight = 80F;
            resources.ApplyResources(this.colDataType, "colDataType");
            this.colDataType.Name = "colDataType";
            this.colDataType.ReadOnly = true;
            this.colDataType.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            //
            // colResultGroup
            //
            this.colResultGroup.FillWeight = 130F;
            resources.ApplyResources(this.colResultGroup, "colResultGroup");
            this.colResultGroup.Items.AddRange(new object[] {
            "Constant"});
            this.colResultGroup.Name = "colResultGroup";
            //
            // colResult
            //
            this.colResult.FillWeight = 130F;
            resources.ApplyResources(this.colResult, "colResult");
            this.colResult.MaxInputLength = 80;
            this.colResult.Name = "colResult";
            this.colResult.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            //
            // colValue
            //
            this.colValue.FillWeight = 130F;
            resources.ApplyResources(this.colValue, "colValue");
            this.colValue.Name = "colValue";
            this.colValue.ReadOnly = true;
            this.colValue.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            //
            // btnRevert
            //
            resources.ApplyResources(this.btnRevert, "btnRevert");
            this.btnRevert.Name = "btnRevert";
            this.btnRevert.UseVisualStyleBackColor = true;
            this.btnRevert.Click += new System.EventHandler(this.btnRevert_Click);
            //
            // dataGridViewTextBoxColumn1
            //
            resources.ApplyResources(this.dataGridViewTextBoxColumn1, "dataGridViewTextBoxColumn1");
            this.dataGridViewTextBoxColumn1.Name = "dataGridViewTextBoxColumn1";
            this.dataGridViewTextBoxColumn1.ReadOnly = true;
            this.dataGridViewTextBoxColumn1.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            //
            // dataGridViewTextBoxColumn2
            //
            resources.ApplyResources(this.dataGridViewTextBoxColumn2, "dataGridViewTextBoxColumn2");
            this.dataGridViewTextBoxColumn2.Name = "dataGridViewTextBoxColumn2";
            this.dataGridViewTextBoxColumn2.ReadOnly = true;
            this.dataGridViewTextBoxColumn2.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            //
            // dataGridViewComboBoxColumn1
            //
            this.dataGridViewComboBoxColumn1.DisplayStyle = System.Windows.Forms.DataGridViewComboBoxDisplayStyle.ComboBox;
            this.dataGridViewComboBoxColumn1.DisplayStyleForCurrentCellOnly = true;
            this.dataGridViewComboBoxColumn1.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            resources.ApplyResources(this.dataGridViewComboBoxColumn1, "dataGridViewComboBoxColumn1");
            this.dataGridViewComboBoxColumn1.Items.AddRange(new object[] {
            "Constant"});
            this.dataGridViewComboBoxColumn1.Name = "dataGridViewComboBoxColumn1";
            //
            // dataGridViewTextBoxColumn3
            //
            resources.ApplyResources(this.dataGridViewTextBoxColumn3, "dataGridViewTextBoxColumn3");
            this.dataGridViewTextBoxColumn3.Name = "dataGridViewTextBoxColumn3";
            this.dataGridViewTextBoxColumn3.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            //
            // dataGridViewTextBoxColumn4
            //
            resources.ApplyResources(this.dataGridViewTextBoxColumn4, "dataGridViewTextBoxColumn4");
            this.dataGridViewTextBoxColumn4.Name = "dataGridViewTextBoxColumn4";
            this.dataGridViewTextBoxColumn4.ReadOnly = true;
            this.dataGridViewTextBoxColumn4.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            //
            // panel1
            //
            this.panel1.Controls.Add(this.splitContainer1);
            this.panel1.Controls.Add(this.btnRevert);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            //
            // splitContainer1
            //
            resources.ApplyResources(this.splitContainer1, "splitContainer1");
            this.splitContainer1.Name = "splitContainer1";
            //
            // splitContainer1.Panel1
            //
            this.splitContainer1.Panel1.Controls.Add(this.panel2);
            //
            // splitContainer1.Panel2
            //
            this.splitContainer1.Panel2.Controls.Add(this.panel3);
            //
            // panel2
            //
            resources.ApplyResources(this.panel2, "panel2");
            this.panel2.Controls.Add(this.grdMapping);
            this.panel2.Controls.Add(this.labelCameraTargetInputs);
            this.panel2.Name = "panel2";
            //
            // labelCameraTargetInputs
            //
            this.labelCameraTargetInputs.AutoEllipsis = true;
            resources.ApplyResources(this.labelCameraTargetInputs, "labelCameraTargetInputs");
            this.labelCameraTargetInputs.Name = "labelCameraTargetInputs";
            //
            // panel3
            //
            resources.ApplyResources(this.panel3, "panel3");
            this.panel3.Controls.Add(this.grdTarget);
            this.panel3.Controls.Add(this.labelResultingCamTarget);
            this.panel3.Name = "panel3";
            //
            // grdTarget
            //
            this.grdTarget.AllowUserToAddRows = false;
            this.grdTarget.AllowUserToDeleteRows = false;
            this.grdTarget.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.grdTarget.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.grdTarget.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.colTargetComponent,
            this.colTargetValue});
            resources.ApplyResources(this.grdTarget, "grdTarget");
            this.grdTarget.Name = "grdTarget";
            this.grdTarget.ReadOnly = true;
            this.grdTarget.RowHeadersVisible = false;
            this.grdTarget.RowTemplate.ReadOnly = true;
            //
            // colTargetComponent
            //
            this.colTargetComponent.FillWeight = 80F;
            resources.ApplyResources(this.colTargetComponent, "colTargetComponent");
            this.colTargetComponent.Name = "colTargetComponent";
            this.colTargetComponent.ReadOnly = true;
            this.colTargetComponent.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            //
            // colTargetValue
            //
            this.colTargetValue.FillWeight = 130F;
            resources.ApplyResources(this.colTargetValue, "colTargetValue");
            this.colTargetValue.Name = "colTargetValue";
            this.colTargetValue.ReadOnly = true;
            this.colTargetValue.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            //
            // labelResultingCamTarget
            //
            this.labelResultingCamTarget.AutoEllipsis = true;
            resources.ApplyResources(this.labelResultingCamTarget, "labelResultingCamTarget");
            this.labelResultingCamTarget.Name = "labelResultingCamTarget";
            //
            // ctxItemType
            //
            this.ctxItemType.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.ctxItemType.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripDelete,
            this.toolStripRename});
            this.ctxItemType.Name = "ctxItemType";
            resources.ApplyResources(this.ctxItemType, "ctxItemType");
            //
            // toolStripDelete
            //
            this.toolStripDelete.Name = "toolStripDelete";
            resources.ApplyResources(this.toolStripDelete, "toolStripDelete");
            this.toolStripDelete.Click += new System.EventHandler(this.toolStripDelete_Click);
            //
            // toolStripRename
            //
            this.toolStripRename.Name = "toolStripRename";
            resources.ApplyResources(this.toolStripRename, "toolStripRename");
            this.toolStripRename.Click += new System.EventHandler(this.toolStripRename_Click);
            //
            // lstItemTypes
            //
            resources.ApplyResources(this.lstItemTypes, "lstItemTypes");
            this.lstItemTypes.ContextMenuStrip = this.ctxItemType;
            this.lstItemTypes.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.lstItemTypes.HideSelection = false;
            this.errorProviderItem.SetIconAlignment(this.lstItemTypes, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("lstItemTypes.IconAlignment"))));
            this.errorProviderItem.SetIconPadding(this.lstItemTypes, ((int)(resources.GetObject("lstItemTypes.IconPadding"))));
            this.lstItemTypes.LabelEdit = true;
            this.lstItemTypes.MultiSelect = false;
            this.lstItemTypes.Name = "lstItemTypes";
            this.lstItemTypes.ShowGroups = false;
            this.lstItemTypes.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.lstItemTypes.UseCompatibleStateImageBehavior = false;
            this.lstItemTypes.View = System.Windows.Forms.View.List;
            this.lstItemTypes.AfterLabelEdit += new System.Windows.Forms.LabelEditEventHandler(this.lstItemTypes_AfterLabelEdit);
            this.lstItemTypes.SelectedIndexChanged += new System.EventHandler(this.lstItemTypes_SelectedIndexChanged);
            //
            // btnAddItemType
            //
            resources.ApplyResources(this.btnAddItemType, "btnAddItemType");
            this.btnAddItemType.Name = "btnAddItemType";
            this.btnAddItemType.UseVisualStyleBackColor = true;
            this.btnAddItemType.Click += new System.EventHandler(this.btnAddItemType_Click);
            //
            // btnDeleteItemType
            //
            resources.ApplyResources(this.btnDeleteItemType, "btnDeleteItemType");
            this.btnDeleteItemType.Name = "btnDeleteItemType";
            this.btnDeleteItemType.UseVisualStyleBackColor = true;
            this.btnDeleteItemType.Click += new System.EventHandler(this.btnDeleteItemType_Click);
            //
            // btnRenameItemType
            //
            resources.ApplyResources(this.btnRenameItemType, "btnRenameItemType");
            this.btnRenameItemType.Name = "btnRenameItemType";
            this.btnRenameItemType.UseVisualStyleBackColor = true;
            this.btnRenameItemType.Click += new System.EventHandler(this.btnRenameItemType_Click);
            //
            // grpItemTypes
            //
            this.grpItemTypes.Controls.Add(this.btnRenameItemType);
            this.grpItemTypes.Controls.Add(this.btnDeleteItemType);
            this.grpItemTypes.Controls.Add(this.btnAddItemType);
            this.grpItemTypes.Controls.Add(this.lstItemTypes);
            resources.ApplyResources(this.grpItemTypes, "grpItemTypes");
            this.grpItemTypes.Name = "grpItemTypes";
            this.grpItemTypes.TabStop = false;
            //
            // errorProviderItem
            //
            this.errorProviderItem.ContainerControl = this;
            //
            // errorProviderResult
            //
            this.errorProviderResult.ContainerControl = this;
            //
            // ResultMappingContextControl
            //
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.grpItemTypes);
            this.Controls.Add(this.panel1);
            this.Name = "ResultMappingContextControl";
            ((System.ComponentModel.ISupportInitialize)(this.grdMapping)).EndInit();
            this.panel1.ResumeLayout(false);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel1.PerformLayout();
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.panel3.ResumeLayout(false);
            this.panel3.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grdTarget)).EndInit();
            this.ctxItemType.ResumeLayout(false);
            this.grpItemTypes.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.errorProviderItem)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProviderResult)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.DataGridView grdMapping;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn2;
        private System.Windows.Forms.DataGridViewComboBoxColumn dataGridViewComboBoxColumn1;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn3;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn4;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label labelCameraTargetInputs;
        private System.Windows.Forms.ContextMenuStrip ctxItemType;
        private System.Windows.Forms.ToolStripMenuItem toolStripDelete;
        private System.Windows.Forms.ToolStripMenuItem toolStripRename;
        private System.Windows.Forms.Label labelResultingCamTarget;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.ListView lstItemTypes;
        private System.Windows.Forms.Button btnAddItemType;
        private System.Windows.Forms.Button btnDeleteItemType;
        private System.Windows.Forms.Button btnRenameItemType;
        private System.Windows.Forms.GroupBox grpItemTypes;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.DataGridView grdTarget;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.DataGridViewTextBoxColumn colComponent;
        private System.Windows.Forms.DataGridViewTextBoxColumn colDataType;
        private System.Windows.Forms.DataGridViewComboBoxColumn colResultGroup;
        private System.Windows.Forms.DataGridViewTextBoxColumn colResult;
        private System.Windows.Forms.DataGridViewTextBoxColumn colValue;
        private System.Windows.Forms.DataGridViewTextBoxColumn colTargetComponent;
        private System.Windows.Forms.DataGridViewTextBoxColumn colTargetValue;
        private System.Windows.Forms.ErrorProvider errorProviderItem;
        private System.Windows.Forms.ErrorProvider errorProviderResult;
        private System.Windows.Forms.Button btnRevert;
    }
}
