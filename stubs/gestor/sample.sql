-- STAND-IN sample data for the stand-in back-office ("Gestor") database of another program (see schema.sql).
-- Seller 10 (supervisor 1, store 1); clients 100 (VIP, own price list 4), 101 (blocked), 102 (destination type 2),
-- 104 (inactive) of seller 10 and 103 of seller 11. Orders 500 (invoiced 'K', this month) and 501 (invoiced, pending 'F').

insert into cadastro.tb_loja values (1, 'LOJA MATRIZ');
insert into cadastro.tb_cidade values (1, 'CAMPINAS', 'SP'), (2, 'SUMARE', 'SP');
insert into cadastro.tb_bairro values (1, 'CENTRO'), (2, 'JARDIM AURELIA');
insert into cadastro.tb_logradouro values (1, 'RUA DAS FLORES'), (2, 'AVENIDA BRASIL');
insert into cadastro.tb_logradouro_tipo values (1), (2);

insert into cadastro.tb_base values
  (1, 'SUPERVISOR SUL', null, '11111111111', null, 1, 1, 1, 'S', null, 1),
  (10, 'VENDEDOR TESTE', null, '22222222222', null, 1, 1, 1, 'S', null, 1),
  (11, 'VENDEDOR OUTRO', null, '33333333333', null, 1, 1, 1, 'S', null, 1),
  (100, 'MERCADO BOM PRECO LTDA', 'MERCADO BOM PRECO', '12345678000190', 'LOJA 1', 1, 1, 1, 'S', current_date + 365, 1),
  (101, 'PADARIA PAO QUENTE LTDA', 'PADARIA PAO QUENTE', '23456789000101', null, 1, 2, 2, 'S', null, 1),
  (102, 'ATACADO DO ZE LTDA', 'ATACADO DO ZE', '34567890000112', null, 2, 2, 2, 'S', null, 2),
  (103, 'BAR DA ESQUINA', 'BAR DA ESQUINA', '45678901000123', null, 1, 1, 1, 'S', null, 1),
  (104, 'LOJA FECHADA ME', 'LOJA FECHADA', '56789012000134', null, 1, 1, 1, 'N', null, 1);
insert into cadastro.tb_supervisor values (1, 1, 2, 3);
insert into cadastro.tb_vendedor values (10, 1, 1, 150, 50), (11, 1, 1, 0, 0);
insert into cadastro.tb_cliente values (100, 10, 4, 'S', 5000), (101, 10, null, 'N', 1000), (102, 10, null, 'N', 2000),
  (103, 11, null, 'N', 1000), (104, 10, null, 'N', 0);
insert into cadastro.tb_base_contato values (100, 1, 'S', '(19) 3333-4444'), (100, 2, 'S', 'compras@bompreco.com.br'),
  (101, 1, 'S', '(19) 3222-1111');
insert into cadastro.tb_cliente_tipo_bloqueio values (1, 'INADIMPLENCIA'), (2, 'CADASTRO INCOMPLETO');
insert into cadastro.tb_cliente_bloqueio (cd_base_cliente, cd_cliente_tipo_bloqueio, dt_desbloqueio) values
  (101, 1, null), (100, 2, now() - interval '30 days');

insert into cadastro.tb_plano_pgto values
  (1, 1, 'A VISTA', 'S', 'N', 'N', 'S', 'S', 1, 0, 0, 0),
  (2, 2, 'BOLETO 30 DIAS', 'N', 'S', 'N', 'S', 'S', 1, 0, 30, 30),
  (3, 3, 'CHEQUE 30/60', 'N', 'N', 'S', 'S', 'S', 2, 0, 30, 30),
  (4, 4, 'PLANO ANTIGO', 'N', 'N', 'N', 'N', 'S', 1, 0, 0, 0);
insert into cadastro.tb_cliente_plano_pgto values (100, 1), (100, 2), (100, 3), (101, 1), (102, 1), (102, 2), (103, 1);
insert into cadastro.tb_taxa values (1, now() - interval '1 year', 1.99), (1, now() - interval '1 day', 2.49);
insert into cadastro.tb_vendedor_rota_dia values (10, 100, 2), (10, 102, 3), (11, 103, 2);

insert into cadastro.tb_titulo_tipo values (1, 'DUPLICATA'), (2, 'CHEQUE');
insert into receber.tb_receber values
  ('1001', 1, 100, 1, 'BANCO', current_date - 20, current_date + 10, 500, 500),
  ('2002', 1, 100, 2, 'CHEQUE PRE', current_date - 20, current_date + 40, 200, 200),
  ('1000', 1, 100, 1, 'BANCO', current_date - 60, current_date - 30, 300, 0),
  ('3003', 1, 101, 1, 'BANCO', current_date - 90, current_date - 45, 300, 300);

insert into produto.tb_depto_secao values (1, 'MERCEARIA'), (2, 'LIMPEZA');
insert into produto.tb_produto values
  (1, 1001, 'ARROZ TIPO 1 5KG', '7891000100103', false, 'U', 1, 6, 'FD', 1, 'UN', 1, 3, 'S'),
  (2, 1002, 'FEIJAO CARIOCA 1KG', '7891000200209', false, 'U', 1, 10, 'FD', 1, 'UN', 1, 2, 'S'),
  (3, 1003, 'OLEO DE SOJA 900ML', '7891000300305', true, 'U', 1, 20, 'CX', 1, 'UN', 1, 2, 'S'),
  (4, 1004, 'DETERGENTE 500ML', null, false, 'U', 2, 24, 'CX', 1, 'UN', 1, 1, 'N');
-- 8x8 red PNG
insert into produto.tb_produto_foto values (1001, decode('89504e470d0a1a0a0000000d49484452000000080000000808020000004b6d29dc000000114944415478da633821278715310c2d090090bf4101cf70a13c0000000049454e44ae426082', 'hex'));
insert into saldo.tb_saldo values (1, 1001, 100), (1, 1002, 50), (1, 1003, 2), (1, 1004, 0);

insert into sistema.tb_grade_classificacao values (1, 'CURVA A', '#00FF00'), (2, 'CURVA B', '#FFFF00');
insert into orcamento.tb_pauta values (1, 'PAUTA VAREJO', 1, null), (2, 'PAUTA ATACADO', 2, null), (3, 'PAUTA ESPECIAL', 3, null),
  (4, 'PAUTA BOM PRECO', 1, null), (5, 'PAUTA DESATIVADA', 1, now() - interval '1 day');
insert into orcamento.tb_pauta_item values
  (1, 1, 25.90, 20.00, 3, 1, 5, 18, 'T', 22.00, 12, 0.50, 18.00),
  (1, 2, 8.50, 7.00, 0, 1, 5, 18, 'T', 7.20, 10, 0.20, 6.00),
  (1, 3, 12.00, 10.00, 2, 2, 0, 12, 'T', 10.50, 8, 0.30, 9.00),
  (1, 4, 4.50, 3.50, 1, 2, 10, 18, 'T', 3.80, 15, 0.10, 2.50),
  (2, 1, 24.50, 19.00, 2, 1, 3, 18, 'T', 22.00, 9, 0.50, 18.00),
  (2, 2, 8.00, 6.50, 2, 1, 3, 18, 'T', 7.20, 8, 0.20, 6.00),
  (3, 1, 23.90, 19.00, 1, 1, 2, 18, 'T', 22.00, 7, 0.50, 18.00),
  (4, 1, 24.90, 19.50, 2, 1, 5, 18, 'T', 22.00, 10, 0.50, 18.00),
  (4, 3, 11.50, 9.50, 2, 2, 0, 12, 'T', 10.50, 7, 0.30, 9.00),
  (5, 2, 7.00, 6.00, 1, 1, 0, 18, 'T', 7.20, 1, 0.20, 6.00);
insert into orcamento.tb_pauta_prazo values ('A VISTA', 0), ('30 DIAS', 2.5), ('30/60 DIAS', 4.123456);
insert into produto.vw_campanha_panfleto_pauta values (1002, current_date - 1, current_date + 7, 1, 7.99),
  (1001, current_date - 30, current_date - 10, 1, 21.90);

insert into sistema.tb_sys_controle_versao (nr_versao_banco) values (6150), (6196), (6200);
insert into sistema.tb_parametro values
  ('MOVEL_NR_VERSAO_MINIMA_SERVIDOR', '60'), ('MOVEL_NM_VERSAO_MINIMA_SERVIDOR', '1.0.60'), ('BASE_EM_MANUTENCAO', ''),
  ('MOVEL_TP_VENDA_CLIENTE_BLOQUEADO', '1'), ('MOVEL_TP_ACAO_FATURAR_PEDIDO_SEM_SALDO', '2'),
  ('MOVEL_IS_DESABILITAR_PRE_CADASTRO', 'N'), ('MOVEL_PR_DESCONTO_MAXIMO', '10'), ('MOVEL_PR_ACRESCIMO_MAXIMO', '5'),
  ('MOVEL_NR_DIAS_HISTORICO_PEDIDOS', '30'), ('MOVEL_IS_PERMITIR_DEVOLUCAO', 'S'), ('MOVEL_IS_PERMITIR_BONIFICACAO', 'S'),
  ('MOVEL_IS_PERMITIR_ALTERAR_PRECO_VENDA', 'S'), ('MOVEL_IS_HABILITAR_SALDO_FLEX', 'S'), ('ATAC_PAUTA_POR_CLIENTE', 'N'),
  ('PR_ACRESCIMO_SIMPLES_NACIONAL', '3.5');

insert into orcamento.tb_orcamento (cd_orcamento, nr_loja, cd_base_cliente, cd_base_vendedor, cd_plano_pgto, cd_pauta, cd_movimento_tipo,
  tp_situacao, vl_total, pr_acrescimo_prazo_pgto, ds_acrescimo_prazo_pgto, dt_inc, dt_liberacao, dt_recebimento, dt_emissao_nota_fiscal)
  select 500, 1, 100, 10, 2, 1, 33, 'K', 78.50, 2.5, '30 DIAS', m, m, m, m from (select date_trunc('month', now()) + interval '12 hours' as m) x
  union all select 501, 1, 100, 10, 1, 1, 33, 'F', 12.00, 0, 'A VISTA', now(), now(), null, null
  union all select 502, 1, 103, 11, 1, 1, 33, 'F', 8.90, 0, 'A VISTA', now(), now(), null, null;
insert into orcamento.tb_orcamento_item (cd_orcamento, nr_item, nr_produto, qt_item, vl_venda_original, vl_venda_original_com_acrescimo,
  vl_venda_final) values (500, 1, 1001, 2, 25.90, 25.90, 25.90), (500, 2, 1002, 3, 8.50, 8.50, 8.90), (501, 1, 1003, 1, 12.00, 12.00, 12.00),
  (502, 1, 1002, 1, 8.90, 8.90, 8.90);
insert into orcamento.tb_orcamento_parcela values (500, 1, 'N', 78.50, current_date + 30), (501, 1, 'S', 12.00, current_date);
