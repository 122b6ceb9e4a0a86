namespace Market.Vendas.View
{
    partial class frmMain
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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.notifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.cmsBandeja = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.miAbrir = new System.Windows.Forms.ToolStripMenuItem();
            this.miSair = new System.Windows.Forms.ToolStripMenuItem();
            this.tabControl = new System.Windows.Forms.TabControl();
            this.tpLog = new System.Windows.Forms.TabPage();
            this.tbLog = new Market.Vendas.View.frmMain.TextBoxLog();
            this.tbErro = new Market.Vendas.View.frmMain.TextBoxLog();
            this.pnServico = new System.Windows.Forms.FlowLayoutPanel();
            this.btnIniciar = new System.Windows.Forms.Button();
            this.btnParar = new System.Windows.Forms.Button();
            this.tpConfiguracao = new System.Windows.Forms.TabPage();
            this.tlpConfiguracao = new System.Windows.Forms.TableLayoutPanel();
            this.btnSalvarConfiguracao = new System.Windows.Forms.Button();
            this.tpUsuarios = new System.Windows.Forms.TabPage();
            this.lbUsuarios = new System.Windows.Forms.ListBox();
            this.tlpUsuario = new System.Windows.Forms.TableLayoutPanel();
            this.lblNmUsuario = new System.Windows.Forms.Label();
            this.tbNmUsuario = new System.Windows.Forms.TextBox();
            this.lblDsSenha = new System.Windows.Forms.Label();
            this.tbDsSenha = new System.Windows.Forms.TextBox();
            this.lblCdVendedor = new System.Windows.Forms.Label();
            this.nudCdVendedor = new System.Windows.Forms.NumericUpDown();
            this.cbTodosClientes = new System.Windows.Forms.CheckBox();
            this.cbPautaSupervisor = new System.Windows.Forms.CheckBox();
            this.pnUsuarios = new System.Windows.Forms.FlowLayoutPanel();
            this.btnNovo = new System.Windows.Forms.Button();
            this.btnExcluir = new System.Windows.Forms.Button();
            this.btnSalvarUsuarios = new System.Windows.Forms.Button();
            this.cmsBandeja.SuspendLayout();
            this.tabControl.SuspendLayout();
            this.tpLog.SuspendLayout();
            this.pnServico.SuspendLayout();
            this.tpConfiguracao.SuspendLayout();
            this.tpUsuarios.SuspendLayout();
            this.tlpUsuario.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudCdVendedor)).BeginInit();
            this.pnUsuarios.SuspendLayout();
            this.SuspendLayout();
            // 
            // notifyIcon
            // 
            this.notifyIcon.ContextMenuStrip = this.cmsBandeja;
            this.notifyIcon.Icon = System.Drawing.SystemIcons.Application;
            this.notifyIcon.Text = "Servidor de vendas externas";
            this.notifyIcon.Visible = true;
            this.notifyIcon.DoubleClick += new System.EventHandler(this.miAbrir_Click);
            // 
            // cmsBandeja
            // 
            this.cmsBandeja.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miAbrir,
            this.miSair});
            // 
            // miAbrir
            // 
            this.miAbrir.Text = "Abrir";
            this.miAbrir.Click += new System.EventHandler(this.miAbrir_Click);
            // 
            // miSair
            // 
            this.miSair.Text = "Sair";
            this.miSair.Click += new System.EventHandler(this.miSair_Click);
            // 
            // tabControl
            // 
            this.tabControl.Controls.Add(this.tpLog);
            this.tabControl.Controls.Add(this.tpConfiguracao);
            this.tabControl.Controls.Add(this.tpUsuarios);
            this.tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            // 
            // tpLog
            // 
            this.tpLog.Controls.Add(this.tbLog);
            this.tpLog.Controls.Add(this.tbErro);
            this.tpLog.Controls.Add(this.pnServico);
            this.tpLog.Text = "Log";
            // 
            // tbLog
            // 
            this.tbLog.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tbLog.Font = new System.Drawing.Font(System.Drawing.FontFamily.GenericMonospace, 8.25F);
            this.tbLog.Multiline = true;
            this.tbLog.ReadOnly = true;
            this.tbLog.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.tbLog.WordWrap = false;
            // 
            // tbErro
            // 
            this.tbErro.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.tbErro.ForeColor = System.Drawing.Color.Red;
            this.tbErro.Height = 60;
            this.tbErro.Multiline = true;
            this.tbErro.ReadOnly = true;
            this.tbErro.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            // 
            // pnServico
            // 
            this.pnServico.AutoSize = true;
            this.pnServico.Controls.Add(this.btnIniciar);
            this.pnServico.Controls.Add(this.btnParar);
            this.pnServico.Dock = System.Windows.Forms.DockStyle.Top;
            // 
            // btnIniciar
            // 
            this.btnIniciar.AutoSize = true;
            this.btnIniciar.Text = "Iniciar serviço";
            this.btnIniciar.Click += new System.EventHandler(this.btnIniciar_Click);
            // 
            // btnParar
            // 
            this.btnParar.AutoSize = true;
            this.btnParar.Text = "Parar serviço";
            this.btnParar.Click += new System.EventHandler(this.btnParar_Click);
            // 
            // tpConfiguracao
            // 
            this.tpConfiguracao.Controls.Add(this.tlpConfiguracao);
            this.tpConfiguracao.Controls.Add(this.btnSalvarConfiguracao);
            this.tpConfiguracao.Text = "Configuração";
            // 
            // tlpConfiguracao
            // 
            this.tlpConfiguracao.AutoScroll = true;
            this.tlpConfiguracao.ColumnCount = 2;
            this.tlpConfiguracao.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 200F));
            this.tlpConfiguracao.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tlpConfiguracao.Dock = System.Windows.Forms.DockStyle.Fill;
            // 
            // btnSalvarConfiguracao
            // 
            this.btnSalvarConfiguracao.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.btnSalvarConfiguracao.Text = "Salvar configuração";
            this.btnSalvarConfiguracao.Click += new System.EventHandler(this.btnSalvarConfiguracao_Click);
            // 
            // tpUsuarios
            // 
            this.tpUsuarios.Controls.Add(this.tlpUsuario);
            this.tpUsuarios.Controls.Add(this.lbUsuarios);
            this.tpUsuarios.Controls.Add(this.pnUsuarios);
            this.tpUsuarios.Text = "Usuários";
            // 
            // lbUsuarios
            // 
            this.lbUsuarios.Dock = System.Windows.Forms.DockStyle.Left;
            this.lbUsuarios.Width = 200;
            this.lbUsuarios.SelectedIndexChanged += new System.EventHandler(this.lbUsuarios_SelectedIndexChanged);
            // 
            // tlpUsuario
            // 
            this.tlpUsuario.ColumnCount = 2;
            this.tlpUsuario.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 140F));
            this.tlpUsuario.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tlpUsuario.Controls.Add(this.lblNmUsuario, 0, 0);
            this.tlpUsuario.Controls.Add(this.tbNmUsuario, 1, 0);
            this.tlpUsuario.Controls.Add(this.lblDsSenha, 0, 1);
            this.tlpUsuario.Controls.Add(this.tbDsSenha, 1, 1);
            this.tlpUsuario.Controls.Add(this.lblCdVendedor, 0, 2);
            this.tlpUsuario.Controls.Add(this.nudCdVendedor, 1, 2);
            this.tlpUsuario.Controls.Add(this.cbTodosClientes, 1, 3);
            this.tlpUsuario.Controls.Add(this.cbPautaSupervisor, 1, 4);
            this.tlpUsuario.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tlpUsuario.RowCount = 5;
            // 
            // lblNmUsuario
            // 
            this.lblNmUsuario.AutoSize = true;
            this.lblNmUsuario.Text = "Usuário";
            // 
            // tbNmUsuario
            // 
            this.tbNmUsuario.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tbNmUsuario.TextChanged += new System.EventHandler(this.CampoUsuario_Changed);
            this.tbNmUsuario.Leave += new System.EventHandler(this.tbNmUsuario_Leave);
            // 
            // lblDsSenha
            // 
            this.lblDsSenha.AutoSize = true;
            this.lblDsSenha.Text = "Senha";
            // 
            // tbDsSenha
            // 
            this.tbDsSenha.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tbDsSenha.UseSystemPasswordChar = true;
            this.tbDsSenha.TextChanged += new System.EventHandler(this.CampoUsuario_Changed);
            // 
            // lblCdVendedor
            // 
            this.lblCdVendedor.AutoSize = true;
            this.lblCdVendedor.Text = "Código do vendedor";
            // 
            // nudCdVendedor
            // 
            this.nudCdVendedor.Maximum = new decimal(new int[] { 999999999, 0, 0, 0 });
            this.nudCdVendedor.ValueChanged += new System.EventHandler(this.CampoUsuario_Changed);
            // 
            // cbTodosClientes
            // 
            this.cbTodosClientes.AutoSize = true;
            this.cbTodosClientes.Text = "Todos os clientes";
            this.cbTodosClientes.CheckedChanged += new System.EventHandler(this.CampoUsuario_Changed);
            // 
            // cbPautaSupervisor
            // 
            this.cbPautaSupervisor.AutoSize = true;
            this.cbPautaSupervisor.Text = "Habilita pauta de supervisor";
            this.cbPautaSupervisor.CheckedChanged += new System.EventHandler(this.CampoUsuario_Changed);
            // 
            // pnUsuarios
            // 
            this.pnUsuarios.AutoSize = true;
            this.pnUsuarios.Controls.Add(this.btnNovo);
            this.pnUsuarios.Controls.Add(this.btnExcluir);
            this.pnUsuarios.Controls.Add(this.btnSalvarUsuarios);
            this.pnUsuarios.Dock = System.Windows.Forms.DockStyle.Bottom;
            // 
            // btnNovo
            // 
            this.btnNovo.AutoSize = true;
            this.btnNovo.Text = "Novo";
            this.btnNovo.Click += new System.EventHandler(this.btnNovo_Click);
            // 
            // btnExcluir
            // 
            this.btnExcluir.AutoSize = true;
            this.btnExcluir.Text = "Excluir";
            this.btnExcluir.Click += new System.EventHandler(this.btnExcluir_Click);
            // 
            // btnSalvarUsuarios
            // 
            this.btnSalvarUsuarios.AutoSize = true;
            this.btnSalvarUsuarios.Text = "Salvar usuários";
            this.btnSalvarUsuarios.Click += new System.EventHandler(this.btnSalvarUsuarios_Click);
            // 
            // frmMain
            // 
            this.ClientSize = new System.Drawing.Size(760, 520);
            this.Controls.Add(this.tabControl);
            this.Icon = System.Drawing.SystemIcons.Application;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Servidor de vendas externas";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmMain_FormClosing);
            this.Load += new System.EventHandler(this.frmMain_Load);
            this.cmsBandeja.ResumeLayout(false);
            this.tabControl.ResumeLayout(false);
            this.tpLog.ResumeLayout(false);
            this.tpLog.PerformLayout();
            this.pnServico.ResumeLayout(false);
            this.pnServico.PerformLayout();
            this.tpConfiguracao.ResumeLayout(false);
            this.tpUsuarios.ResumeLayout(false);
            this.tpUsuarios.PerformLayout();
            this.tlpUsuario.ResumeLayout(false);
            this.tlpUsuario.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudCdVendedor)).EndInit();
            this.pnUsuarios.ResumeLayout(false);
            this.pnUsuarios.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        public System.Windows.Forms.NotifyIcon notifyIcon;
        private System.Windows.Forms.ContextMenuStrip cmsBandeja;
        private System.Windows.Forms.ToolStripMenuItem miAbrir;
        private System.Windows.Forms.ToolStripMenuItem miSair;
        private System.Windows.Forms.TabControl tabControl;
        private System.Windows.Forms.TabPage tpLog;
        public Market.Vendas.View.frmMain.TextBoxLog tbLog;
        public Market.Vendas.View.frmMain.TextBoxLog tbErro;
        private System.Windows.Forms.FlowLayoutPanel pnServico;
        private System.Windows.Forms.Button btnIniciar;
        private System.Windows.Forms.Button btnParar;
        private System.Windows.Forms.TabPage tpConfiguracao;
        private System.Windows.Forms.TableLayoutPanel tlpConfiguracao;
        private System.Windows.Forms.Button btnSalvarConfiguracao;
        private System.Windows.Forms.TabPage tpUsuarios;
        private System.Windows.Forms.ListBox lbUsuarios;
        private System.Windows.Forms.TableLayoutPanel tlpUsuario;
        private System.Windows.Forms.Label lblNmUsuario;
        private System.Windows.Forms.TextBox tbNmUsuario;
        private System.Windows.Forms.Label lblDsSenha;
        private System.Windows.Forms.TextBox tbDsSenha;
        private System.Windows.Forms.Label lblCdVendedor;
        private System.Windows.Forms.NumericUpDown nudCdVendedor;
        private System.Windows.Forms.CheckBox cbTodosClientes;
        private System.Windows.Forms.CheckBox cbPautaSupervisor;
        private System.Windows.Forms.FlowLayoutPanel pnUsuarios;
        private System.Windows.Forms.Button btnNovo;
        private System.Windows.Forms.Button btnExcluir;
        private System.Windows.Forms.Button btnSalvarUsuarios;
    }
}
