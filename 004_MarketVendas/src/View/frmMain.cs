/*
 * Builds the server's main window. The constructor makes one label and one editor per
 * configuration field by reflection. Load fills those editors and the user list from storage, then
 * starts the service with the controls disabled. The server's threads reach the window through the
 * static Instance, and their calls are moved onto the UI thread with Invoke or BeginInvoke.
 * FormClosing decides between hiding and closing by the finalizando flag, so FinalizeServer must
 * run before Close for the program to end. Users are edited in memory and written only by the save
 * button, while carregandoUsuario keeps code-driven control updates from counting as edits.
 */
using Market.Vendas.Control;
using Market.Vendas.Engine;
using Market.Vendas.Model.Entity;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;

namespace Market.Vendas.View
{
    /// <summary>
    /// Main window: log of the server, start and stop of the service, the configuration and the
    /// users. The program lives in the tray icon: closing the window only hides it, and only
    /// FinalizeServer or the tray's "Sair" end the program.
    /// </summary>
    public partial class frmMain : Form
    {
        /// <summary>
        /// TextBox whose writes from worker threads are run on the UI thread. LogManager and
        /// AutoUpdateService write tbLog and tbErro from the server's threads; the writer waits
        /// for the text to be shown, as with a direct write.
        /// </summary>
        public class TextBoxLog : TextBox
        {
            /// <summary>
            /// Because this member hides rather than overrides, only a caller holding a TextBoxLog
            /// reference gets the marshaling; a call through a plain TextBox reference runs the
            /// base method on the caller's thread.
            /// </summary>
            public new void AppendText(string text)
            {
                if (InvokeRequired)
                    Invoke(new Action(() => base.AppendText(text)));
                else
                    base.AppendText(text);
            }

            /// <summary>
            /// Goes through the Text setter, so clearing is marshaled the same way as writing.
            /// </summary>
            public new void Clear()
            {
                Text = "";
            }

            /// <summary>
            /// Unlike AppendText this is an override, so every write to Text, through any reference
            /// type, takes the UI-thread path.
            /// </summary>
            public override string Text
            {
                get { return base.Text; }
                set
                {
                    if (InvokeRequired)
                        Invoke(new Action(() => base.Text = value));
                    else
                        base.Text = value;
                }
            }
        }

        // Campos de Configuracao editados, com o texto de cada um.
        private static readonly string[,] camposConfiguracao = {
            { "nr_porta_servidor", "Porta do servidor" },
            { "ds_endereco_ftp_local", "Endereço do FTP (rede local)" },
            { "ds_endereco_ftp_externo", "Endereço do FTP (externo)" },
            { "nr_porta_ftp", "Porta do FTP" },
            { "nm_usuario_ftp", "Usuário do FTP" },
            { "ds_senha_ftp", "Senha do FTP" },
            { "ds_root_folder_ftp", "Pasta raiz no FTP" },
            { "ds_root_folder_ftp_local", "Pasta local do FTP" },
            { "ds_servidor_banco", "Servidor do Market Gestor" },
            { "nm_banco", "Banco de dados" },
            { "nr_porta_banco", "Porta do banco de dados" },
            { "nm_usuario_banco", "Usuário do banco de dados" },
            { "ds_senha_banco", "Senha do banco de dados" }
        };

        /// <summary>
        /// Set by the constructor, so it refers to the most recently created window.
        /// </summary>
        public static frmMain Instance { get; private set; }

        // Set by FinalizeServer: the next Close really closes the window.
        private bool finalizando = false;
        /// <summary>
        /// Maps each Configuracao property named in camposConfiguracao to its editor; load and save
        /// walk this map, so a field is handled only if it is in the table.
        /// </summary>
        private Dictionary<PropertyInfo, System.Windows.Forms.Control> editoresConfiguracao = new Dictionary<PropertyInfo, System.Windows.Forms.Control>();
        private List<Usuario> usuarios = new List<Usuario>();
        /// <summary>
        /// Users edited, created or marked for deletion since the last load; the Contains checks
        /// keep each one in the list only once.
        /// </summary>
        private List<Usuario> usuariosAlterados = new List<Usuario>();
        private Usuario usuarioAtual = null;
        /// <summary>
        /// True while code writes the list or the fields, so the change handlers ignore those
        /// writes.
        /// </summary>
        private bool carregandoUsuario = false;

        public frmMain()
        {
            InitializeComponent();
            Instance = this;
            // Row i gets the label in column 0 and the editor in column 1. Every name in the table
            // must be a public property of Configuracao: GetProperty returns null otherwise, and
            // p.PropertyType throws.
            for (int i = 0; i < camposConfiguracao.GetLength(0); i++)
            {
                PropertyInfo p = typeof(Configuracao).GetProperty(camposConfiguracao[i, 0]);
                System.Windows.Forms.Control editor;
                // Int fields get a NumericUpDown limited to 0–65535; the others get a TextBox,
                // masked when the name starts with ds_senha, as with ds_senha_ftp and
                // ds_senha_banco.
                if (p.PropertyType == typeof(int))
                    editor = new NumericUpDown() { Maximum = 65535 };
                else
                    editor = new TextBox() { Dock = DockStyle.Fill, UseSystemPasswordChar = p.Name.StartsWith("ds_senha") };
                tlpConfiguracao.Controls.Add(new Label() { Text = camposConfiguracao[i, 1], AutoSize = true }, 0, i);
                tlpConfiguracao.Controls.Add(editor, 1, i);
                editoresConfiguracao.Add(p, editor);
            }
        }

        /// <summary>
        /// Configuration and users are shown before the service starts, and IniciarServico leaves
        /// the controls disabled until the public HabilitarControles is called.
        /// </summary>
        private void frmMain_Load(object sender, EventArgs e)
        {
            CarregarConfiguracao();
            CarregarUsuarios();
            AutoUpdateService.VerificarCompatibilidadeServidor(true);
            AutoUpdateService.IniciarProcesseMonitoramentoNovaVersao();
            IniciarServico();
        }

        #region Serviço

        /// <summary>
        /// Disabling comes first, so the buttons and tabs can't be used while InicializarServicos
        /// runs.
        /// </summary>
        private void IniciarServico()
        {
            HabilitarControles(false);
            ServiceManager.InicializarServicos(true);
        }

        /// <summary>
        /// Only enabling is public; disabling stays inside this window.
        /// </summary>
        public void HabilitarControles()
        {
            HabilitarControles(true);
        }

        private void HabilitarControles(bool habilitar)
        {
            // This may be called from a server thread. BeginInvoke queues the call and returns
            // without waiting for the UI thread.
            if (InvokeRequired)
            {
                BeginInvoke(new Action(() => HabilitarControles(habilitar)));
                return;
            }
            btnIniciar.Enabled = habilitar;
            btnParar.Enabled = habilitar;
            tpConfiguracao.Enabled = habilitar;
            tpUsuarios.Enabled = habilitar;
        }

        private void btnIniciar_Click(object sender, EventArgs e)
        {
            // A running service is stopped first, so the new one can take the port.
            ServiceManager.FinalizarServicos();
            IniciarServico();
        }

        /// <summary>
        /// Stopping leaves the controls enabled, so the service can be started again at once.
        /// </summary>
        private void btnParar_Click(object sender, EventArgs e)
        {
            ServiceManager.FinalizarServicos();
            LogManager.LogLine("Serviço de vendas externas parado");
        }

        /// <summary>
        /// Stops the services and the new version monitor, and lets the window close.
        /// </summary>
        public void FinalizeServer()
        {
            // Invoke waits, so finalizando is already set when a caller on another thread goes on
            // to close the window.
            if (InvokeRequired)
            {
                Invoke(new Action(FinalizeServer));
                return;
            }
            // This is set before the services stop, so any Close that arrives during the shutdown
            // is let through by FormClosing.
            finalizando = true;
            ServiceManager.FinalizarServicos();
            AutoUpdateService.PararProcessoMonitoramentoNovaVersao();
        }

        /// <summary>
        /// Called by ServiceManager from its thread once the service is up: the window goes to
        /// the tray unless FinalizeServer ran.
        /// </summary>
        public new void Close()
        {
            // base.Close raises FormClosing, which hides the window or lets it close depending on
            // finalizando.
            if (InvokeRequired)
            {
                BeginInvoke(new Action(Close));
                return;
            }
            base.Close();
        }

        private void frmMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Only a user close before finalizing is cancelled. Other reasons, such as a Windows
            // shutdown, close the window for real.
            if (!finalizando && e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
            }
            else
            {
                // The window is really closing here, so the tray icon is removed with it.
                notifyIcon.Visible = false;
            }
        }

        private void miAbrir_Click(object sender, EventArgs e)
        {
            // Show alone would leave a minimized window minimized, and Activate brings it to the
            // front.
            Show();
            WindowState = FormWindowState.Normal;
            Activate();
        }

        private void miSair_Click(object sender, EventArgs e)
        {
            // This order is required. With Close first, finalizando would still be false and the
            // window would only hide.
            FinalizeServer();
            Close();
        }

        #endregion

        #region Configuração

        /// <summary>
        /// The clamp keeps NumericUpDown from throwing on an out-of-range value: a stored 70000
        /// shows as 65535, and -1 shows as 0.
        /// </summary>
        private void CarregarConfiguracao()
        {
            Configuracao c = Manager.Configuracao;
            foreach (KeyValuePair<PropertyInfo, System.Windows.Forms.Control> p in editoresConfiguracao)
            {
                if (p.Value is NumericUpDown)
                    ((NumericUpDown)p.Value).Value = Math.Max(0, Math.Min(65535, (int)p.Key.GetValue(c, null)));
                else
                    p.Value.Text = (string)p.Key.GetValue(c, null);
            }
        }

        private void btnSalvarConfiguracao_Click(object sender, EventArgs e)
        {
            // A fresh object is filled only from the editors, so every field not in the table is
            // saved with whatever value a new Configuracao holds.
            Configuracao c = new Configuracao();
            foreach (KeyValuePair<PropertyInfo, System.Windows.Forms.Control> p in editoresConfiguracao)
            {
                if (p.Value is NumericUpDown)
                    p.Key.SetValue(c, (int)((NumericUpDown)p.Value).Value, null);
                else
                    p.Key.SetValue(c, p.Value.Text.Trim(), null);
            }
            c.Persist();
            // The editors are then refilled through Manager.Configuracao, so they show the stored
            // form of what was typed, for example without surrounding spaces.
            Manager.ClearCashConfiguracao();
            CarregarConfiguracao();
            LogManager.LogLine("Configurações salvas");
        }

        #endregion

        #region Usuários

        /// <summary>
        /// Reloading drops every unsaved edit and the current selection.
        /// </summary>
        private void CarregarUsuarios()
        {
            usuarios = Usuario.Load();
            usuariosAlterados.Clear();
            usuarioAtual = null;
            AtualizarListaUsuarios();
            MostrarUsuario();
        }

        /// <summary>
        /// The flag matters because Items.Clear and the SelectedItem assignment raise
        /// SelectedIndexChanged. Without it, the handler would set usuarioAtual to null when the
        /// list empties.
        /// </summary>
        private void AtualizarListaUsuarios()
        {
            carregandoUsuario = true;
            try
            {
                lbUsuarios.BeginUpdate();
                lbUsuarios.Items.Clear();
                lbUsuarios.Items.AddRange(usuarios.ToArray());
                // A null usuarioAtual leaves nothing selected.
                lbUsuarios.SelectedItem = usuarioAtual;
                lbUsuarios.EndUpdate();
            }
            finally
            {
                carregandoUsuario = false;
            }
        }

        /// <summary>
        /// With no user selected, the fields show a blank Usuario and the editing panel is
        /// disabled.
        /// </summary>
        private void MostrarUsuario()
        {
            carregandoUsuario = true;
            try
            {
                Usuario u = usuarioAtual ?? new Usuario();
                tbNmUsuario.Text = u.nm_usuario;
                tbDsSenha.Text = u.ds_senha;
                // Negative codes are shown as 0 because NumericUpDown rejects values below its
                // minimum.
                nudCdVendedor.Value = Math.Max(0, u.cd_vendedor);
                cbTodosClientes.Checked = u.is_todos_clientes;
                cbPautaSupervisor.Checked = u.is_habilita_pauta_supervisor;
                // Persist finds the user by name, so only a new user's name can be edited.
                tbNmUsuario.Enabled = usuarioAtual != null && usuarioAtual.Novo;
                // A user marked for deletion stays visible but read-only until the save.
                tlpUsuario.Enabled = usuarioAtual != null && !usuarioAtual.Excluir;
            }
            finally
            {
                carregandoUsuario = false;
            }
        }

        private void lbUsuarios_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (carregandoUsuario) return;
            usuarioAtual = (Usuario)lbUsuarios.SelectedItem;
            MostrarUsuario();
        }

        /// <summary>
        /// Any change copies all five fields back, with the name trimmed, and registers the user
        /// once.
        /// </summary>
        private void CampoUsuario_Changed(object sender, EventArgs e)
        {
            if (carregandoUsuario || usuarioAtual == null) return;
            usuarioAtual.nm_usuario = tbNmUsuario.Text.Trim();
            usuarioAtual.ds_senha = tbDsSenha.Text;
            usuarioAtual.cd_vendedor = (int)nudCdVendedor.Value;
            usuarioAtual.is_todos_clientes = cbTodosClientes.Checked;
            usuarioAtual.is_habilita_pauta_supervisor = cbPautaSupervisor.Checked;
            if (!usuariosAlterados.Contains(usuarioAtual))
                usuariosAlterados.Add(usuarioAtual);
        }

        /// <summary>
        /// The list is refreshed when the name field loses focus, not on every keystroke, so a new
        /// name shows in the list from then on.
        /// </summary>
        private void tbNmUsuario_Leave(object sender, EventArgs e)
        {
            AtualizarListaUsuarios();
        }

        /// <summary>
        /// Novo enables the name field in MostrarUsuario. A fresh object can't already be in
        /// usuariosAlterados, so it is added without a check.
        /// </summary>
        private void btnNovo_Click(object sender, EventArgs e)
        {
            usuarioAtual = new Usuario() { Novo = true };
            usuarios.Add(usuarioAtual);
            usuariosAlterados.Add(usuarioAtual);
            AtualizarListaUsuarios();
            MostrarUsuario();
            tbNmUsuario.Focus();
        }

        /// <summary>
        /// This only marks the user; the row is removed when the save persists it, and cancelling
        /// means reloading before the save.
        /// </summary>
        private void btnExcluir_Click(object sender, EventArgs e)
        {
            if (usuarioAtual == null) return;
            usuarioAtual.Excluir = true;
            if (!usuariosAlterados.Contains(usuarioAtual))
                usuariosAlterados.Add(usuarioAtual);
            AtualizarListaUsuarios();
            MostrarUsuario();
        }

        private void btnSalvarUsuarios_Click(object sender, EventArgs e)
        {
            // Every user whose name is empty is skipped, whether new or loaded.
            foreach (Usuario u in usuariosAlterados)
            {
                // A new user left without a name is dropped.
                if (u.nm_usuario == "") continue;
                // Persist handles insert, change and delete alike, going by the user's Novo and
                // Excluir flags, as the tests exercise.
                u.Persist();
            }
            // The count includes skipped users: three changed with one unnamed logs 3.
            LogManager.LogLine("Usuários salvos: " + usuariosAlterados.Count);
            // Reloading shows the stored state and clears usuariosAlterados and the selection.
            CarregarUsuarios();
        }

        #endregion
    }
}
