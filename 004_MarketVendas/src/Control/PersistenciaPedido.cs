/*
 * Invoices one order sent from a mobile device into the Gestor PostgreSQL database. FaturarPedido
 * builds an instance and runs the parameterless Faturar, which reads the order and its parameters
 * from the device's SQLite file, checks it and opens one transaction on the Gestor connection. The
 * overload then calls database functions in a fixed order: header, items, returns, installments,
 * then payment plan, all keyed by the code the header returns. It recurses once for bonus items.
 * Progress goes back over the socket when one is given, and the transaction commits only after the
 * device confirms; any exception rolls it back.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Market.Lib.Functions;
using Market.Lib.Persistence.Database;
using Market.Lib.Persistence.Database.Engine;
using Market.Lib.Persistence.Database.SGDB;
using Market.Lib.Persistence.Database.SGDB.Postgre;
using Market.Lib.Persistence.Database.SGDB.SQLite;
using Market.Lib.Socket;
using Market.Vendas.Model;
using Market.Vendas.Model.Entity;
using Market.Vendas.Model.Gestor;
using Market.Vendas.Model.Mobile;

namespace Market.Vendas.Control{
    /// <summary>
    /// Holds the inputs of one invoicing run; the public connection fields are set by Faturar and
    /// usable only while it runs.
    /// </summary>
    public class PersistenciaPedido{
        string pedidoDatabasePath;
        int cd_pedido;
        Usuario usuario;
        UserActionManager userManager;
        ServerTcpLink socket;
        public PostgreConnection connGestor;
        public SQLiteConnection connPedido;

        /// <summary>
        /// Only stores its arguments; no connection is opened until Faturar runs. socket may be
        /// null, in which case every progress message and the device confirmation are skipped.
        /// </summary>
        public PersistenciaPedido(string pedidoDatabasePath, int cd_pedido, Usuario usuario,UserActionManager userManager, ServerTcpLink socket) {
            this.pedidoDatabasePath = pedidoDatabasePath;
            this.cd_pedido = cd_pedido;
            this.usuario = usuario;
            this.userManager = userManager;
            this.socket = socket;
        }

        /// <summary>
        /// Returns the Gestor code of the invoiced order, or throws with a message saying why the
        /// order was rejected; when it throws, the Gestor transaction has been rolled back.
        /// </summary>
        public static int FaturarPedido(string pedidoDatabasePath, int cd_pedido, Usuario usuario,UserActionManager userManager, ServerTcpLink socket) {
            PersistenciaPedido persistencia = new PersistenciaPedido(pedidoDatabasePath, cd_pedido, usuario, userManager, socket);
            return persistencia.Faturar();
        }

        /// <summary>
        /// Owns both connections for the run: the Gestor connection is disconnected in the finally
        /// block and disposed by the outer using, whatever happens inside.
        /// </summary>
        int Faturar() {
            int cd_pedido_gestor = 0;
            // Loads mobile parameters first, because the item step later reads
            // ParametroMovel.Tp_acao_faturar_pedido_sem_saldo.
            ParametroMovel.Load(null);
            using(connGestor = Manager.GetGestorConnectionDao()) {
                try {
                // The same SQLite connection is stored in connPedido and held in a local for the
                // using, so it is disposed once the order has been processed.
                using(SQLiteConnection connPedidoTmp = connPedido = new SQLiteConnection(ConnectionStrings.GetSQLite(pedidoDatabasePath))) {
            
                    
                    Pedido pedido = new Pedido();
                    pedido.Cd_pedido = cd_pedido;
                    List<ParametroPedido> lstParametro = DatabaseLoader.LoadAll<ParametroPedido>(connPedidoTmp);
                    // Only the first parameter row is used; with none, parametro is null and the
                    // header gets an empty ds_palm.
                    ParametroPedido parametro = lstParametro.IsEmpty() ? null : lstParametro[0];

                    // Fills pedido from the device file by its Cd_pedido; false means the order is
                    // not in the file, and the else branch throws.
                    if(DatabaseLoader.Load(pedido, true, connPedidoTmp)) {
                    
                        #region Faturar Pedido
                        if(socket != null) socket.WriteLine("Faturando pedido: " + cd_pedido + " => " + pedido.Nm_cliente + " - " + pedido.Vl_pedido.ToString("R$ ##,##0.00"), Const.CMD_CODE_FAT_STATUS);


                        // Every Gestor write below happens inside this transaction, so a failed
                        // check, a failed function call or a missing device confirmation undoes
                        // the whole order.
                        using(IDbTransaction tran = connGestor.BeginTransation()) {
                            try {
                                // These checks run before any insert; each throws into the catch
                                // below, which rolls back a transaction that has written nothing
                                // yet.
                                if(!pedido.Is_finalizado) {
                                    throw new Exception("O pedido " + cd_pedido + " não foi finalizado no dispositivo móvel!");
                                }

                                if(pedido.Cd_plano_pgto == 0) {
                                    throw new Exception("Plano de pagamento não informado para o pedido " + cd_pedido + "!");    
                                }

                                if(pedido.Vl_pedido <= 0) {
                                    throw new Exception("Pedido " + cd_pedido + " está com valor total igual a 0!");
                                }

                                if(pedido.Produtos.IsEmpty()) {
                                    throw new Exception("Nenhum item encontrado para o pedido " + cd_pedido);    
                                }

                                // An order without installments gets a single one marked as
                                // entrada for the full value, due now. Example: Vl_pedido 150.00
                                // with no Parcelas gives installment 1 of 150.00.
                                if(pedido.Parcelas.IsEmpty()) {
                                    pedido.Parcelas = new List<PedidoParcela>();
                                    pedido.Parcelas.Add(new PedidoParcela() { IsEntrada = "S", Nr_Parcela = 1, Pedido = pedido, Valor = pedido.Vl_pedido, Vcto = DateTime.Now, });
                                }

                                cd_pedido_gestor = Faturar(pedido, parametro, false, 0);

                                if(socket != null) {
                                    // MovelInfo comes from the socket session; when it is absent,
                                    // the confirmation exchange below is skipped.
                                    MovelInfo movelInfo = (MovelInfo)socket.Session.Find("movel_info");

                                    // Tells the device the order was written, although it is not
                                    // committed yet.
                                    socket.WriteLine(pedido.Cd_pedido + " Pedido confirmado", Const.CMD_CODE_FAT_PEDIDO_GRAVADO);

                                    // Only devices with VersionCode above 40 take part in the
                                    // confirmation; older ones are committed without waiting.
                                    // Example: version 45 sends its reply and gets no server OK,
                                    // while version 52 or later also receives
                                    // CMD_CODE_FAT_PEDIDO_FINALIZADO_SERVIDOR after replying,
                                    // before the reply is checked.
                                    if(movelInfo != null && movelInfo.VersionCode > 40) {
                                        // Waits for the device's reply with 60 passed as the
                                        // limit; a null reply or any value other than
                                        // CMD_CODE_FAT_PEDIDO_FINALIZADO_MOVEL throws below and
                                        // rolls back.
                                        string ret = socket.GetValue(60);
                                        if(movelInfo.VersionCode >= 52) {
                                            socket.WriteLine("OK", Const.CMD_CODE_FAT_PEDIDO_FINALIZADO_SERVIDOR);
                                        }
                                        if(ret == null || !ret.Equals(Const.CMD_CODE_FAT_PEDIDO_FINALIZADO_MOVEL)) {
                                            throw new Exception("Erro ao receber confimação de pedido faturado do dispositivo móvel. ret: " + (ret ?? "null"));
                                        }
                                    }
                                }


                                // Commit is the last step, so the order stays uncommitted until
                                // the device has confirmed.
                                connGestor.Commit(tran);
                            }
                            catch(Exception e) {
                                // Rollback runs before any notice is sent, so the device hears of
                                // the failure only after the Gestor data has been undone.
                                connGestor.Rollback(tran);

                                // The error code is sent only while the socket is still connected;
                                // the exception is rethrown either way, so the caller of
                                // FaturarPedido sees the message.
                                if(socket != null && socket.Connected) {
                                    socket.WriteLine(pedido.Cd_pedido + " Erro ao faturar pedido", Const.CMD_CODE_FAT_PEDIDO_ERROR);
                                }
                                throw e;
                            }
                        }
                        #endregion
                        
                    }
                    else {
                        throw new Exception("Pedido número " + cd_pedido + " não encontrado no arquivo passado pelo vendedor");    
                    }
                }
                }
                finally {
                    // Disconnect runs even when reading the device file or the transaction fails.
                    connGestor.Disconnect();
                }
			}//Fim do "using"
			return cd_pedido_gestor;
        }

        /// <summary>
        /// Writes one order to Gestor with a single Query object whose SQL and parameters are
        /// replaced before each call, and returns the header code. With isBonificacao false it
        /// handles Venda items, returns and installments. With true it handles only Bonificacao
        /// items, uses Vl_bonificacao_utilizada as the total and links the header to
        /// cd_pedido_gestor_origem_bonificacao.
        /// </summary>
        int Faturar(Pedido pedido, ParametroPedido parametro, bool isBonificacao, int cd_pedido_gestor_origem_bonificacao) {
            // Each parameter is cast to a database domain type; the header function answers with
            // r_codigo, which is negative on rejection, along with r_msg and r_bloqueio_cliente.
            const string sql_insert_orcamento_pauta_cabecalho = " select *  from orcamento.fn_grava_orcamento_pauta_cabecalho(" +
                                                                                                            "    cast(:cd_cliente as dm_codigo)," +
                                                                                                            "    cast(:cd_vendedor as dm_codigo)," +
                                                                                                            "    cast(:cd_plano_pgto as dm_codigo)," +
                                                                                                            "    cast(:tp_documento as dm_varchar3)," +
                                                                                                            "    cast(:ds_obs as dm_obs2)," +
                                                                                                            "    cast(:vl_total_venda as dm_valor)," +
                                                                                                            "    cast(:is_bonificado as dm_boolean)," +
                                                                                                            "    cast(:ds_palm as dm_varchar50)," +
                                                                                                            "    cast(:cd_orcamento_bonificacao as dm_codigo)," +
                                                                                                            "    cast(:vl_desconto_devolvidos as dm_valor)," +
                                                                                                            "    cast(:ds_acrescimo_prazo_pgto as dm_varchar40)," +
                                                                                                            "    cast(:pr_acrescimo_prazo_pgto as dm_percentual6)," +
                                                                                                            "    cast(:cd_pauta as dm_codigo))";

            const string sql_insert_orcamento_pauta_itens = " select * from orcamento.fn_grava_orcamento_pauta_itens(" +
                                                                                                        "   cast(:cd_orcamento as dm_codigo),"+
                                                                                                        "   cast(:nr_produto as dm_int),"+
                                                                                                        "   cast(:qt_item as dm_valor3),"+
                                                                                                        "   cast(:vl_venda_original as dm_valor),"+
                                                                                                        "   cast(:vl_venda_original_com_acrescimo as dm_valor),"+
                                                                                                        "   cast(:vl_venda_final as dm_valor),"+
                                                                                                        "   cast(:vl_bonificado as dm_valor))";
            // The return function answers with cd_retorno and ds_retorno, not r_codigo as the
            // header and item functions do.
            const string sqlDevolucao = " select * from orcamento.fn_grava_orcamento_pauta_devolucao(" +
                                                                                                                "   cast(:cd_orcamento as dm_codigo)," +
                                                                                                                "   cast(:nr_produto as dm_int)," +
                                                                                                                "   cast(:qt_item as dm_qt_venda)," +
                                                                                                                "   cast(:vl_venda_original as dm_valor)," +
                                                                                                                "   cast(:vl_venda_final as dm_valor))";

            // The installment function returns one text column, retorno, which is blank on success
            // and holds the error message otherwise.
            const string sql_insert_orcamento_pauta_parcelamento = " select * from orcamento.fn_grava_orcamento_parcelamento ( " +
                                                                                                                        "   cast(:cd_orcamento as dm_codigo), "+
                                                                                                                        "    cast(:nr_orcamento_parcela as dm_int), " +
                                                                                                                        "    cast(:is_entrada as dm_boolean), " +
                                                                                                                        "    cast(:vl_valor as dm_valor), " +
                                                                                                                        "    cast(:dt_vcto as dm_data)) as retorno ";
            // Only the order code is a parameter; the other three arguments are fixed literals.
            // Its result is not read, so only an exception counts as failure.
            const string sqlPlanoPagto = " select * from orcamento.sp_grava_plano_pagto(" +
                                                                                                "   cast(:cd_orcamento as dm_codigo)," +
                                                                                                "   cast(false as dm_booleano), " +
                                                                                                "    cast('S' as public.dm_boolean), " +
                                                                                                "    cast(false as dm_booleano))" +
                                                                                                "";

            int cd_pedido_gestor = 0;
            // Shared by every step and closed after each read; the finally block closes it if an
            // exception left it open.
            IDataReader dr = null;
            try {
                #region Query Cabecalho
                Query qy = new Query(connGestor, sql_insert_orcamento_pauta_cabecalho);
                qy.Params.Clear();
                qy.Params.Add("cd_cliente", DbType.Int32, pedido.Cd_cliente);
                // The vendor code is passed only when the user has is_todos_clientes set;
                // otherwise 0 is sent.
                qy.Params.Add("cd_vendedor", DbType.Int32, usuario.is_todos_clientes ? usuario.cd_vendedor : 0);
                qy.Params.Add("cd_plano_pgto", DbType.Int32, pedido.Cd_plano_pgto);
                qy.Params.Add("tp_documento", DbType.String, "");
                qy.Params.Add("ds_obs", DbType.String, pedido.Ds_obs);
                // Bonus header: the total is the bonus used, the returns discount is 0 and
                // is_bonificado is "S". Sale header: the order total and its returns discount.
                qy.Params.Add("vl_total_venda", DbType.Double, isBonificacao ? pedido.Vl_bonificacao_utilizada : pedido.Vl_pedido);
                qy.Params.Add("is_bonificado", DbType.String, isBonificacao ? "S" : "N");
                qy.Params.Add("ds_palm", DbType.String, parametro == null ? "" : parametro.Ds_chave_unica_movel);
                qy.Params.Add("cd_orcamento_bonificacao", DbType.Int32, isBonificacao ? cd_pedido_gestor_origem_bonificacao : 0);
                qy.Params.Add("vl_desconto_devolvidos", DbType.Double, isBonificacao ? 0 : pedido.Vl_devolucao);
                qy.Params.Add("ds_acrescimo_prazo_pgto", DbType.String, pedido.Ds_preco_acrescimo);
                qy.Params.Add("pr_acrescimo_prazo_pgto", DbType.Double, pedido.Pr_preco_acrescimo);
                qy.Params.Add("cd_pauta", DbType.Int32, pedido.Cd_pauta);

                try {
                    dr = qy.Open();
                }
                catch(Exception e) {
                    throw new Exception("Erro inexperado ao inserir cabeçalho do pedido " + cd_pedido + ".\n\rMensagem original: " + e.Message);
                }

                // A negative r_codigo rejects the order and throws with the function's message;
                // otherwise it becomes the Gestor code. Example: r_codigo 8123 makes 8123 the
                // cd_orcamento for every later call. With no row, the code stays 0.
                if(dr.Read()) {
                    int r_codigo = DataReaderHelper.GetInt(dr, "r_codigo", true);
                    if(r_codigo < 0) {
                        string bloq = DataReaderHelper.GetString(dr, "r_bloqueio_cliente");
                        throw new Exception("Erro ao inserir cabeçalho do orçamento " + cd_pedido + ".\n\rCódigo do erro: " + r_codigo + "\n\rMensagem: " + DataReaderHelper.GetString(dr, "r_msg") + (bloq.IsEmpty() ? "" : "\n\rBloqueio: " + bloq));
                    }
                    cd_pedido_gestor = DataReaderHelper.GetInt(dr, "r_codigo", true);
                }
                else {
                    cd_pedido_gestor = 0;
                }
                dr.Close();

                #endregion
                #region Query Itens
                // Picks the items for this pass: Venda on the sale pass, Bonificacao on the bonus
                // pass; Devolucao items are written in the later block.
                List<PedidoItem> itens = pedido.Produtos.FindAll(delegate(PedidoItem i) { return i.Tp_item == (isBonificacao ? PedidoItemTipo.Bonificacao : PedidoItemTipo.Venda); });
                int item_sequence = 1;
                // Last percentage sent to the device, used to limit how often progress is
                // reported.
                double percentual = 0;

                foreach(PedidoItem item in itens) {
                    // A dropped client stops the run by throwing, which rolls the whole order back
                    // through the catch in Faturar.
                    if(socket != null && !socket.Connected) {
                        throw new Exception("Conexão com o cliente foi perdida!");
                    }

                    qy.SQL = sql_insert_orcamento_pauta_itens;
                    qy.Params.Clear();
                    qy.Params.Add("cd_orcamento", DbType.Int32, cd_pedido_gestor);
                    qy.Params.Add("nr_produto", DbType.Int32, item.Nr_produto);
                    qy.Params.Add("qt_item", DbType.Double, item.Qt_item);
                    qy.Params.Add("vl_venda_original", DbType.Double, item.Vl_original);
                    qy.Params.Add("vl_venda_original_com_acrescimo", DbType.Double, item.Vl_original_com_acrescimo);
                    qy.Params.Add("vl_venda_final", DbType.Double, item.Vl_item);
                    qy.Params.Add("vl_bonificado", DbType.Double, isBonificacao ? item.Vl_bonificado : 0);
                    try {
                        dr = qy.Open();
                    }
                    catch(Exception e) {
                        throw new Exception("Erro inexperado ao inserir item do pedido " + cd_pedido + ".\n\rItem: " + item.Nr_produto + " - " + item.Nm_produto + " - " + item.Vl_total + "\n\rMensagem original: " + e.Message);
                    }

                    // A negative r_codigo builds an error carrying the item, r_msg and
                    // r_qt_baixada from the function.
                    if(dr.Read()) {
                        int r_codigo = DataReaderHelper.GetInt(dr, "r_codigo", true);
                        if(r_codigo < 0) {
                            Exception ex = new Exception("Erro ao inserir item do pedido: " + cd_pedido + "(Código gerado para o Gestor: " + cd_pedido_gestor + ")\n\r" +
                              "Item: " + item.Nr_produto + " - " + item.Nm_produto + " - Qtd: " + item.Qt_item + " - Tot.:" + item.Vl_total + "\n\r" +
                              "\n\rCódigo do erro: " + r_codigo + "\n\rMensagem: " + DataReaderHelper.GetString(dr, "r_msg") + "\n\rQtd baixada: " + DataReaderHelper.GetValue(dr, "r_qt_baixada"));

                            // For -5 the outcome depends on Tp_acao_faturar_pedido_sem_saldo. With
                            // RetornarParaDispositivo, the device gets
                            // CMD_CODE_ERROR_SALDO_INSUFICIENTE and the exception is still thrown.
                            // With any other setting, the error is dropped and the loop goes on to
                            // the next item. Any other negative code always throws.
                            if(r_codigo == -5) {
                                if(ParametroMovel.Tp_acao_faturar_pedido_sem_saldo == AcaoFaturarPedidoSemSaldo.RetornarParaDispositivo) {
                                    if(socket != null) {
                                        socket.WriteError("Saldo insuficiente para o item: " + item.Nr_produto + " - " + item.Nm_produto + " - Pedido " + cd_pedido, null, Const.CMD_CODE_ERROR_SALDO_INSUFICIENTE);
                                    }
                                }
                                else {
                                    ex = null;
                                }
                            }

                            if(ex != null) throw ex;
                        }
                    }

                    dr.Close();

                    if(socket != null) {
                        // Integer division happens before the conversion to double, so the value
                        // is a whole percentage. Example: with 200 items, item 1 gives 0, item 6
                        // gives 3 and item 200 gives 100.
                        double percentualTmp = ((item_sequence * 100) / itens.Count);

                        // Sends progress for the first and last item, and whenever it has grown by
                        // at least 2.5 points since the last message; with whole percentages that
                        // means 3 or more. Example: with 200 items, messages go out at 0, 3, 6 and
                        // so on up to 100.
                        if(item_sequence == 1 || item_sequence == itens.Count || percentualTmp - percentual >= 2.5) {
                            socket.WriteLine(Convert.ToInt32(percentualTmp).ToString(), "411");
                            percentual = percentualTmp;
                        }
                    }

                    item_sequence++;
                }
                #endregion
                #region Query Devolução
                // Returns are written only on the sale pass; each Devolucao item sends
                // Vl_item_minimo as the original value and Vl_item as the final one.
                if(!isBonificacao) {
                    itens = pedido.Produtos.FindAll(delegate(PedidoItem i) {
                        return i.Tp_item == PedidoItemTipo.Devolucao;
                    });

                    // The delegate assigns the captured dr, so a reader left open by an exception
                    // inside it is still closed by the outer finally.
                    itens.ForEach(delegate(PedidoItem i) {
                        qy.SQL = sqlDevolucao;
                        qy.Params.Clear();
                        qy.Params.Add("cd_orcamento", DbType.Int32, cd_pedido_gestor);
                        qy.Params.Add("nr_produto", DbType.Int32, i.Nr_produto);
                        qy.Params.Add("qt_item", DbType.Double, i.Qt_item);
                        qy.Params.Add("vl_venda_original", DbType.Double, i.Vl_item_minimo);
                        qy.Params.Add("vl_venda_final", DbType.Double, i.Vl_item);

                        try {
                            dr = qy.Open();
                        }
                        catch(Exception e) {
                            throw new Exception("Erro inexperado ao inserir devolução do pedido " + cd_pedido + ".\n\rItem: " + i.Nr_produto + " - " + i.Nm_produto + " - " + i.Vl_total + "\n\rMensagem original: " + e.Message);
                        }
                        if(dr.Read()) {
                            int codigo = DataReaderHelper.GetInt(dr, "cd_retorno", true);
                            if(codigo < 0) {
                                throw new Exception("Erro ao inserir devolução do pedido: " + cd_pedido +
                                    "(Código gerado para o Gestor: " + cd_pedido_gestor + ")\n\r" +
                                    "Item: " + i.Nr_produto + " - " + i.Nm_produto + " - Qtd: " + i.Qt_item + " - Tot.:" + i.Vl_total +
                                    "\n\r" +
                                    "\n\rCódigo do erro: " + codigo +
                                    "\n\rMensagem: " + DataReaderHelper.GetString(dr, "ds_retorno"));
                            }
                        }
                        dr.Close();
                    });
                }
                #endregion
                #region Query Parcelas
                // Installments are also sale-only; any retorno that is not blank after trimming
                // aborts the order.
                if(!isBonificacao) {
                    foreach(PedidoParcela p in pedido.Parcelas) {
                        if(socket != null && !socket.Connected) {
                            throw new Exception("Conexão com o cliente foi perdida!");
                        }
                        qy.SQL = sql_insert_orcamento_pauta_parcelamento;
                        qy.Params.Clear();
                        qy.Params.Add("cd_orcamento", DbType.Int32, cd_pedido_gestor);
                        qy.Params.Add("nr_orcamento_parcela", DbType.Int32, p.Nr_Parcela);
                        qy.Params.Add("is_entrada", DbType.String, p.IsEntrada);
                        qy.Params.Add("vl_valor", DbType.Double, p.Valor);
                        qy.Params.Add("dt_vcto", DbType.Date, p.Vcto);

                        try {
                            dr = qy.Open();
                        }
                        catch(Exception e) {
                            throw new Exception("Erro inexperado ao inserir parcela do pedido " + cd_pedido + ".\n\rNr: " + p.Nr_Parcela + " - " + p.Valor + " - " + p.Vcto + "\n\rMensagem original: " + e.Message);
                        }
                        if(dr.Read()) {
                            string retorno = DataReaderHelper.GetString(dr, "retorno").Trim();
                            if(!retorno.Equals("")) {
                                throw new Exception("Erro ao inserir parcela do pedido: " + cd_pedido + "(Código gerado para o Gestor: " + cd_pedido_gestor + ")\n\r" +
                                    "Nr: " + p.Nr_Parcela + " - " + p.Valor + " - " + p.Vcto +
                                    "\n\rMensagem: " + retorno);
                            }
                        }
                        dr.Close();
                    }
                }
                #endregion
                
                // Runs on both passes after the other inserts, once the header, items and
                // installments for that pass exist.
                qy.SQL = sqlPlanoPagto;
                qy.Params.Clear();
                qy.Params.Add("cd_orcamento", DbType.Int32, cd_pedido_gestor);
                try {
                    dr = qy.Open();
                }
                catch(Exception e) {
                    throw new Exception("Erro inexperado ao finalizar pedido " + cd_pedido + ".\n\rMensagem original: " + e.Message);    
                }
                dr.Close();

                // After the sale is written, a positive Vl_bonificacao_utilizada triggers one
                // bonus pass. Inside it isBonificacao is true, so it cannot recurse again. Its
                // code is discarded, and the sale code stays the result.
                if(!isBonificacao && pedido.Vl_bonificacao_utilizada > 0) {
                    Faturar(pedido, parametro, true, cd_pedido_gestor);
                }

                if(socket != null) {
                    // Signals the end of this pass with code 411, the same code used for progress;
                    // an order with a bonus sends it twice.
                    socket.WriteLine("OK", "411");
                }
            }
            finally {
                // Closes a reader left open by an exception; the normal path has already closed
                // it.
                if(dr != null && !dr.IsClosed){
                    dr.Close();
                }
            }
            return cd_pedido_gestor;
        }
    }
}
