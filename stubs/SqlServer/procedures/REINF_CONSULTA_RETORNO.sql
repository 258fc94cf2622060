-- Part of the SQL Server stand-in: stores the result of a Reinf batch query (its events as XML);
-- once the batch is processed the row leaves the pending queries.
-- PARAMETERS: @REINF_CONTEUDO, @PROTOCOLO, @MENSAGEM, @STATUS, @MENSAGEM_ERRO, @EVENTOS
UPDATE REINF_CONTEUDO
SET PROTOCOLO = @PROTOCOLO, MENSAGEM = @MENSAGEM, STATUS = @STATUS, MENSAGEM_ERRO = NULLIF(@MENSAGEM_ERRO, ''), EVENTOS = @EVENTOS,
    CONSULTA_PENDENTE = CASE WHEN @STATUS = 'Processado' THEN 'N' ELSE 'S' END
WHERE ID = @REINF_CONTEUDO;
SELECT ID, LOTE AS Lote, Empresa_Usuaria, Tipo_Ambiente, Inscricao_Federal_Transmissor, Certificado, Inscricao_Federal_Certificado
FROM REINF_CONTEUDO
WHERE ID = @REINF_CONTEUDO;
